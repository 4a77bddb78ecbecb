// Part of the Unity engine's stand-in: the Java bridge, dispatching to stand-ins registered with EngineHost.RegisterJavaClass.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		readonly object target;
		internal AndroidJavaObject(object target) { this.target = target; }

		public void Call(string methodName, params object[] args) => Dispatch(methodName, args);
		public T Call<T>(string methodName, params object[] args) => Convert<T>(Dispatch(methodName, args));
		public void CallStatic(string methodName, params object[] args) => Dispatch(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args) => Convert<T>(Dispatch(methodName, args));
		/// <summary>
		/// Dispose does nothing here, while Unity's releases the Java reference.
		/// </summary>
		public void Dispose() { }

		object Dispatch(string name, object[] args)
		{
			args = args ?? new object[0];
			var m = target.GetType().GetMethods().FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length)
				?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + name);
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}

		static T Convert<T>(object r)
		{
			if (r is T t) return t;
			if (r == null) return default(T);
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r);
			return (T)System.Convert.ChangeType(r, typeof(T));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(EngineHost.JavaClass(className)) { }
	}
}
