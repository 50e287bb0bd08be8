// Stand-in for the engine's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaRunnable):
// each Java class the game names is a small C# class below, found by its Java name; calls, statics and
// constructors reach its members by name. The telco plug-in's device answers come from the settings
// GAME_CARRIER, GAME_NETWORK and GAME_ROOTED.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		static readonly Dictionary<string, Type> classes = new Dictionary<string, Type>
		{
			{ "com.unity3d.player.UnityPlayer", typeof(Android.UnityPlayer) },
			{ "android.content.Intent", typeof(Android.Intent) },
			{ "android.net.Uri", typeof(Android.Uri) },
			{ "java.io.File", typeof(Android.File) },
			{ "com.melrevex.telcomanager.MainActivity", typeof(Android.TelcoManager) },
			{ "com.melrevex.telcomanager.RootDetection", typeof(Android.RootDetection) },
		};
		internal readonly Type type;
		internal readonly object instance;

		internal AndroidJavaObject(Type type, object instance) { this.type = type; this.instance = instance; }
		public AndroidJavaObject(string className, params object[] args)
		{
			type = Lookup(className);
			instance = Activator.CreateInstance(type, args.Select(Unwrap).ToArray());
		}
		internal static Type Lookup(string className)
		{
			if (!classes.TryGetValue(className, out Type t)) throw new Exception("java.lang.ClassNotFoundException: " + className);
			return t;
		}
		static object Unwrap(object a) { return a is AndroidJavaObject o ? o.instance : a; }
		static object Wrap(object r) { return r == null || r is string || r.GetType().IsPrimitive ? r : new AndroidJavaObject(r.GetType(), r); }

		protected static object Invoke(Type type, object target, string method, object[] args)
		{
			object[] plain = args.Select(Unwrap).ToArray();
			MethodInfo m = type.GetMethods().Where(x => x.Name == method && x.IsStatic == (target == null) && x.GetParameters().Length == plain.Length)
				.OrderByDescending(x => x.GetParameters().Zip(plain, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(fits => fits)).FirstOrDefault(); // the overload the arguments fit
			// A missing method throws a plain Exception in this stub, unlike Unity, which raises
			// an AndroidJavaException.
			if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + method);
			return Wrap(m.Invoke(target, plain));
		}
		protected static T Get<T>(Type type, string field)
		{
			PropertyInfo p = type.GetProperty(field, BindingFlags.Public | BindingFlags.Static);
			object v = p != null ? p.GetValue(null) : type.GetField(field, BindingFlags.Public | BindingFlags.Static).GetValue(null);
			return (T)Wrap(v);
		}

		public void Call(string methodName, params object[] args) { Invoke(type, instance, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return (T)Invoke(type, instance, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(type, null, methodName, args); }
		public void CallStatic(string methodName, params object[] args) { Invoke(type, null, methodName, args); }
		public T GetStatic<T>(string fieldName) { return Get<T>(type, fieldName); }
		/// <summary>
		/// Disposing releases nothing in this stub; Unity's Dispose frees the Java reference held
		/// for the object.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(Lookup(className), null) { }
	}
}

namespace UnityEngine.Android
{
	public class UnityPlayer
	{
		public static Activity currentActivity { get; } = new Activity();
	}

	public class Activity
	{
		/// <summary>
		/// The runnable runs at once on the calling thread here, unlike Android, which queues it to
		/// the UI thread unless the caller is already on it.
		/// </summary>
		public void runOnUiThread(AndroidJavaRunnable runnable) { runnable(); }
		/// <summary>
		/// Nothing is launched in this stub and the intent is only printed, unlike Android, which
		/// starts the activity the intent leads to.
		/// </summary>
		public void startActivity(Intent intent) { Console.WriteLine("[Android] startActivity " + intent); }
	}

	public class Intent
	{
		public const string ACTION_SEND = "android.intent.action.SEND";
		public const string ACTION_VIEW = "android.intent.action.VIEW";
		public const string EXTRA_SUBJECT = "android.intent.extra.SUBJECT";
		public const string EXTRA_TEXT = "android.intent.extra.TEXT";
		public const string EXTRA_TITLE = "android.intent.extra.TITLE";
		public const string EXTRA_STREAM = "android.intent.extra.STREAM";
		string action, type, chooserTitle;
		Intent target;
		readonly List<KeyValuePair<string, object>> extras = new List<KeyValuePair<string, object>>();

		public Intent setAction(string a) { action = a; return this; }
		public Intent setType(string t) { type = t; return this; }
		/// <summary>
		/// A repeated key adds a second entry in this stub, unlike Android, where putExtra replaces
		/// the earlier value for that key.
		/// </summary>
		public Intent putExtra(string key, string value) { extras.Add(new KeyValuePair<string, object>(key, value)); return this; }
		public Intent putExtra(string key, Uri value) { extras.Add(new KeyValuePair<string, object>(key, value)); return this; }
		public static Intent createChooser(Intent target, string title) { return new Intent { target = target, chooserTitle = title }; }
		public override string ToString()
		{
			if (target != null) return "chooser \"" + chooserTitle + "\" for " + target;
			var s = new StringBuilder(action + " " + type);
			foreach (var e in extras) s.Append(" " + e.Key.Substring(e.Key.LastIndexOf('.') + 1) + "=\"" + e.Value + "\"");
			return s.ToString();
		}
	}

	public class Uri
	{
		readonly string path;
		Uri(string path) { this.path = path; }
		public static Uri fromFile(File file) { return new Uri("file://" + file.path); }
		public static Uri parse(string s) { return new Uri(s); }
		public override string ToString() { return path; }
	}

	public class File
	{
		internal readonly string path;
		public File(string path) { this.path = path; }
		public bool exists() { return System.IO.File.Exists(path) || System.IO.Directory.Exists(path); }
	}

	/// <summary>The telco plug-in: device facts from the settings, and posts whose reply goes to the DataVault object's onResponse.</summary>
	public class TelcoManager
	{
		static readonly TelcoManager single = new TelcoManager();
		int request;
		public static TelcoManager instance() { return single; }
		public void setContext(Activity context) { }
		public string AccessCarrierName() { return Environment.GetEnvironmentVariable("GAME_CARRIER") ?? "Lorrolia"; }
		public string getDeviceInfo() { return SystemInfo.deviceModel + "|" + SystemInfo.operatingSystem + "|" + AccessCarrierName(); }
		public bool isConnectedWifi(Activity context) { return Environment.GetEnvironmentVariable("GAME_NETWORK") == "wifi"; }
		public bool isConnectedMobile(Activity context) { return Environment.GetEnvironmentVariable("GAME_NETWORK") != "wifi"; }
		public void DoPost(string url, string body) { Post(url, body, null); }
		public void DoPost(string url, string body, string headerName, string headerValue)
		{
			Post(url, body, new Dictionary<string, string> { { headerName, headerValue } });
		}
		/// <summary>Drops the reply still pending, if any.</summary>
		public void DoTimeout() { request++; }

		void Post(string url, string body, Dictionary<string, string> headers)
		{
			int mine = ++request;
			WebRouting.Send(url, Encoding.UTF8.GetBytes(body), headers).ContinueWith(t => Engine.Post(() =>
			{
				if (mine != request) return;
				WebRouting.Reply reply = t.Result;
				GameObject vault = GameObject.Find("DataVault");
				if (vault != null) vault.SendMessage("onResponse", reply.error != null && reply.body.Length == 0 ? "" : reply.text);
			}));
		}
	}

	public class RootDetection
	{
		static readonly RootDetection single = new RootDetection();
		public static RootDetection instance() { return single; }
		public void setContext(Activity context) { }
		public bool isDeviceRooted() { return Environment.GetEnvironmentVariable("GAME_ROOTED") == "1"; }
		public string getDeviceInfo() { return TelcoManager.instance().getDeviceInfo(); }
	}
}
