// Stand-in for the Unity engine: AndroidJavaObject and AndroidJavaClass with no Java VM (calls do nothing and give blank results)
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		// A Java object answer is a blank object; other answers are the type's default.
		protected static T Blank<T>(string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(member);
			return default(T);
		}

		public T Call<T>(string methodName, params object[] args) { return Blank<T>(methodName); }

		public void CallStatic(string methodName, params object[] args) { }

		public T CallStatic<T>(string methodName, params object[] args) { return Blank<T>(methodName); }

		public T GetStatic<T>(string fieldName) { return Blank<T>(fieldName); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
