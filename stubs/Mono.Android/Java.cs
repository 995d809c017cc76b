// Stand-in for the Android platform (Mono for Android): Java.Lang, Android.Runtime, Android.Util
// and Android.OS, with only the members the app calls.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
	public class Object
	{
		public Object ()
		{
		}

		public Object (IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
		}
	}

	public class IllegalArgumentException : System.Exception
	{
		public IllegalArgumentException (string message) : base (message)
		{
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

	public static class ResourceIdManager
	{
		public static void UpdateIdValues ()
		{
		}
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
		string GetAttributeValue (string namespaceURI, string name);
	}
}

namespace Android.OS
{
	public interface IBinder
	{
	}

	public class Bundle : Java.Lang.Object
	{
		internal Dictionary<string, object> Values = new Dictionary<string, object> ();

		/// <summary>
		/// A value of another type under the key throws InvalidCastException in this stub, unlike
		/// Android, whose getters return the default for it.
		/// </summary>
		T Get<T> (string key)
		{
			object value;
			return Values.TryGetValue (key, out value) ? (T)value : default (T);
		}

		public string GetString (string key) { return Get<string> (key); }
		public int GetInt (string key) { return Get<int> (key); }
		public double GetDouble (string key) { return Get<double> (key); }
		public void PutString (string key, string value) { Values [key] = value; }
		public void PutInt (string key, int value) { Values [key] = value; }
		public void PutDouble (string key, double value) { Values [key] = value; }
	}

	public class Handler : Java.Lang.Object
	{
		public bool PostDelayed (Action action, long delayMillis)
		{
			Device.Current.Post (action, delayMillis);
			return true;
		}
	}
}
