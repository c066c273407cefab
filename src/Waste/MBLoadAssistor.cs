namespace Waste
{
	/// <summary>
	/// How a table is to be loaded from buffers already in memory (RawTable.LoadConfig).
	/// </summary>
	public static class MBLoadAssistor
	{
		public class RawConfig
		{
			public RawField[] fields;
		}

		public class RawField
		{
			public string name;
		}
	}
}
