using System.Collections.Generic;

/// <summary>
/// Sounds by id (RollSound's): each play gets a handle; looping ones are kept, with their pitch, until stopped.
/// </summary>
public static class AudioSourceMgr
{
	public struct Sound
	{
		public int id;

		public float pitch;
	}

	public static Dictionary<uint, Sound> mLooping = new Dictionary<uint, Sound>();

	static uint mNextHandle;

	public static uint PlaySound(int id, bool loop = false, float pitch = 1f, float volume = -1f, float delay = 0f)
	{
		uint handle = ++mNextHandle;
		if (loop)
		{
			mLooping[handle] = new Sound { id = id, pitch = pitch };
		}
		return handle;
	}

	public static void StopSound(uint soundId)
	{
		mLooping.Remove(soundId);
	}

	public static void Clear()
	{
		mLooping.Clear();
	}
}
