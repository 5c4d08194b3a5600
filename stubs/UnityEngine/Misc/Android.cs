// Stand-in for Unity's engine: the Java bridge of Android players. There is no Android here: calls return default values.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return default(T);
		}

		public void Call(string methodName, params object[] args)
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
