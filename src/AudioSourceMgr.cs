/// <summary>
/// Sounds by id (RollSound's): each play gets a handle. Nothing is played, so there is nothing to stop.
/// </summary>
public static class AudioSourceMgr
{
	static uint mNextHandle;

	public static uint PlaySound(int id, bool loop = false, float pitch = 1f, float volume = -1f, float delay = 0f)
	{
		return ++mNextHandle;
	}

	public static void StopSound(uint soundId)
	{
	}

	public static void Clear()
	{
	}
}
