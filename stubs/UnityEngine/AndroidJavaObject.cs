// Stand-in for Unity's engine: AndroidJavaObject and AndroidJavaClass; there is no device, each call is logged to the console.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
			Log("<init>", args);
		}

		AndroidJavaObject(string className, bool quiet) { m_ClassName = className; }

		void Log(string member, object[] args)
			=> Console.WriteLine(args == null ? "AndroidJava {0}.{1}" : "AndroidJava {0}.{1}({2})", m_ClassName, member, args == null ? null : string.Join(", ", args));

		public void Call(string methodName, params object[] args) => Log(methodName, args);
		public FieldType GetStatic<FieldType>(string fieldName) { Log(fieldName, null); return Result<FieldType>(fieldName); }

		// an object result stands for the Java object named by the member; plain values answer their default
		T Result<T>(string member)
			=> typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_ClassName + "." + member, true) : default(T);
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
