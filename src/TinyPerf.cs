using System;
using System.Diagnostics;

/// <summary>
/// Times a using scope and logs its name and milliseconds: always, or only when it took 10 ms or more.
/// </summary>
public class TinyPerf : IDisposable
{
	string mName;

	bool mAlways;

	Stopwatch mWatch = Stopwatch.StartNew();

	public TinyPerf(string name) : this(name, false)
	{
	}

	public TinyPerf(string name, bool always)
	{
		mName = name;
		mAlways = always;
	}

	public void Dispose()
	{
		long ms = mWatch.ElapsedMilliseconds;
		if (mAlways || ms >= 10)
		{
			FWDebugUtil.LogNote("[TinyPerf] {0} : {1}ms", mName, ms);
		}
	}
}
