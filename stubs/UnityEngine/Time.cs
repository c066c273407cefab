// Stand-in for Unity's engine: Time, advanced by EngineHost.RunFrame with the host's fixed time step.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time;
		internal static int s_Frame;

		public static float deltaTime { get; private set; }

		internal static void Advance(float dt)
		{
			deltaTime = dt;
			s_Time += dt;
			s_Frame++;
		}

		internal static void Reset()
		{
			s_Time = 0;
			s_Frame = 0;
			deltaTime = 0f;
		}
	}
}
