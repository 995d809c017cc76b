// Stand-in for the Android device that runs the app (see README): installs the app's dll and
// manifest, runs its activities on one UI thread with a message queue, serves its resources and
// services, and reads console commands, printing the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Canvas = Android.Graphics.Canvas;
using Android.Hardware;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android
{
	public class Device
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static Device Current;

		class Message
		{
			public DateTime Due;
			public Action Run;
		}

		class ConsoleException : Exception
		{
			public ConsoleException (string message) : base (message)
			{
			}
		}

		class OptionsMenu : IMenu
		{
			public List<string> Items = new List<string> ();

			public void Clear ()
			{
				Items.Clear ();
			}
		}

		readonly List<Message> queue = new List<Message> ();
		readonly List<string> notices = new List<string> ();
		readonly List<string> permissions;
		readonly Dictionary<string, string> strings;
		readonly Type resource;
		Thread ui;
		bool running, landscape;
		DateTime lastPost;

		public readonly string AppDir;
		public readonly Assembly App;
		public readonly bool Debuggable;
		public bool Network = true;
		internal readonly List<Activity> Stack = new List<Activity> ();
		internal readonly LocationManager Locations = new LocationManager ();
		internal readonly SensorManager Sensors = new SensorManager ();
		internal readonly Dictionary<string, object> Services;
		internal AlertDialog Dialog;

		// The Android runtime finds the assemblies packed in the APK by file name as well. Work
		// the app queues starts at once, so a command settles once the work is done.
		static Device ()
		{
			ThreadPool.SetMinThreads (16, 16);
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => {
				string name = e.Name.Split (',') [0];
				string path = Path.Combine (RuntimeEnvironment.GetRuntimeDirectory (), name.EndsWith (".dll") ? name : name + ".dll");
				return File.Exists (path) ? Assembly.LoadFrom (path) : null;
			};
		}

		public Device (string appDll)
		{
			Current = this;
			AppDir = Path.GetDirectoryName (Path.GetFullPath (appDll));
			App = Assembly.LoadFrom (appDll);
			XElement manifest = XDocument.Load (Path.Combine (AppDir, "Properties", "AndroidManifest.xml")).Root;
			Debuggable = (string)manifest.Element ("application").Attribute (XName.Get ("debuggable", AndroidNs)) == "true";
			permissions = manifest.Elements ("uses-permission").Select (p => (string)p.Attribute (XName.Get ("name", AndroidNs))).ToList ();
			resource = App.GetTypes ().First (t => t.Name == "Resource" && !t.IsNested);
			strings = XDocument.Load (Path.Combine (AppDir, "Resources", "values", "Strings.xml")).Root.Elements ("string")
				.ToDictionary (s => (string)s.Attribute ("name"), s => s.Value);
			Services = new Dictionary<string, object> { { "sensor", Sensors }, { "location", Locations },
				{ "connectivity", new ConnectivityManager () }, { "input_method", new InputMethodManager () } };
			ui = new Thread (Loop) { IsBackground = true };
			ui.Start ();
		}

		public static void Main (string[] args)
		{
			var device = new Device (args.Length > 0 ? args [0] : Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "pvsolappandroid.dll"));
			Console.Write (device.Launch ());
			for (string line; (line = Console.ReadLine ()) != null && line.Trim () != "quit";)
				if (line.Trim () != "")
					Console.Write ("> " + line.Trim () + "\n" + device.Run (line.Trim ()));
		}

		internal Activity Top {
			get { return Stack.LastOrDefault (); }
		}

		internal bool OnUiThread {
			get { return Thread.CurrentThread == ui; }
		}

		// Starts the app in a new process: its static fields start afresh.
		public string Launch ()
		{
			foreach (Type t in App.GetTypes ().Where (t => !t.ContainsGenericParameters)) {
				foreach (FieldInfo f in t.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where (f => !f.IsLiteral && !f.IsInitOnly))
					f.SetValue (null, f.FieldType.IsValueType ? Activator.CreateInstance (f.FieldType) : null);
				if (t.TypeInitializer != null)
					t.TypeInitializer.Invoke (null, null);
			}
			Type main = App.GetTypes ().First (t => Info (t) != null && Info (t).MainLauncher);
			return Run (() => Start (new Intent (null, main)));
		}

		// One console command; returns the screen once the app has settled.
		public string Run (string command)
		{
			string[] a = command.Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (a [0] == "wait")
				Thread.Sleep ((int)Num (a, 1));
			return Run (() => Command (a));
		}

		string Run (Action action)
		{
			int busy = PoolBusy ();
			Invoke (() => {
				try {
					action ();
				} catch (ConsoleException e) {
					Notice ("? " + e.Message);
				}
				return 0;
			});
			for (DateTime end = DateTime.Now.AddSeconds (10); DateTime.Now < end; Thread.Sleep (20))
				lock (queue)
					if (!running && Due () == null && PoolBusy () <= busy && DateTime.Now - lastPost > TimeSpan.FromMilliseconds (150))
						break;
			return Invoke (Screen);
		}

		static int PoolBusy ()
		{
			int free, freeIo, max, maxIo;
			ThreadPool.GetAvailableThreads (out free, out freeIo);
			ThreadPool.GetMaxThreads (out max, out maxIo);
			return max - free;
		}

		T Invoke<T> (Func<T> f)
		{
			T result = default (T);
			var done = new ManualResetEvent (false);
			Post (() => {
				try {
					result = f ();
				} finally {
					done.Set ();
				}
			});
			done.WaitOne ();
			return result;
		}

		public void Post (Action action, long delayMillis = 0)
		{
			lock (queue) {
				queue.Add (new Message { Due = DateTime.Now.AddMilliseconds (delayMillis), Run = action });
				lastPost = DateTime.Now;
				Monitor.PulseAll (queue);
			}
		}

		Message Due ()
		{
			DateTime now = DateTime.Now;
			return queue.Where (m => m.Due <= now).OrderBy (m => m.Due).FirstOrDefault ();
		}

		void Loop ()
		{
			while (true) {
				Message m;
				lock (queue) {
					while ((m = Due ()) == null) {
						DateTime next = queue.Select (q => q.Due).DefaultIfEmpty (DateTime.MaxValue).Min ();
						Monitor.Wait (queue, next == DateTime.MaxValue ? Timeout.Infinite : Math.Max (1, (int)(next - DateTime.Now).TotalMilliseconds + 1));
					}
					queue.Remove (m);
					running = true;
				}
				try {
					m.Run ();
				} catch (Exception e) {
					// An uncaught exception on the UI thread stops the app, as on Android.
					Notice ("crash: " + (e is TargetInvocationException ? e.InnerException : e));
					Stack.Clear ();
					Dialog = null;
				}
				lock (queue)
					running = false;
			}
		}

		internal void Notice (string text)
		{
			lock (notices)
				notices.Add (text);
		}

		static ActivityAttribute Info (Type t)
		{
			return t.GetCustomAttribute<ActivityAttribute> ();
		}

		internal void Start (Intent intent)
		{
			// An intent with no component is only recorded as a notice, whereas Android resolves
			// it to an activity that handles it or throws ActivityNotFoundException.
			if (intent.Component == null) {
				Notice ("intent " + intent);
				return;
			}
			Activity top = Top;
			int existing = Stack.FindIndex (a => a.GetType () == intent.Component);
			// The intent is dropped here, whereas Android hands it to the existing activity's
			// OnNewIntent.
			if (top != null && top.GetType () == intent.Component && Info (top.GetType ()).LaunchMode == LaunchMode.SingleTop)
				return;
			top?.Pause ();
			// The existing activity is kept and resumed and the ones above it are only stopped,
			// whereas Android, for the default launch mode without SingleTop, finishes and
			// recreates that activity and destroys the ones above it.
			if (existing >= 0 && (intent.Flags & ActivityFlags.ClearTop) != 0) {
				List<Activity> above = Stack.Skip (existing + 1).ToList ();
				Stack.RemoveRange (existing + 1, above.Count);
				Top.Resume ();
				above.ForEach (a => a.Stop ());
				return;
			}
			var activity = (Activity)Activator.CreateInstance (intent.Component);
			activity.Intent = intent;
			Stack.Add (activity);
			activity.Create (null);
			if (top != null) {
				top.Stop ();
				if (Info (top.GetType ()).NoHistory)
					Stack.Remove (top);
			}
		}

		void Back ()
		{
			Activity top = Top;
			if (Dialog != null || top == null) {
				Dialog = null;
				return;
			}
			top.Pause ();
			Stack.Remove (top);
			Top?.Resume ();
			top.Stop ();
		}

		// The activity is built anew with its saved state and the object it retains.
		void Rotate ()
		{
			Activity old = Top;
			if (old != null && old.RequestedOrientation == ScreenOrientation.Nosensor) {
				Notice ("rotate: refused, " + old.GetType ().Name + " locks the orientation");
				return;
			}
			landscape = !landscape;
			if (old == null)
				return;
			var state = new Bundle ();
			old.Pause ();
			old.SaveInstanceState (state);
			old.Stop ();
			var activity = (Activity)Activator.CreateInstance (old.GetType ());
			activity.Intent = old.Intent;
			activity.LastNonConfigurationInstance = old.OnRetainNonConfigurationInstance ();
			Stack [Stack.Count - 1] = activity;
			Dialog = null;
			activity.Create (state);
		}

		void Command (string[] a)
		{
			View view;
			switch (a [0]) {
			case "tap":
				Find<View> (a).PerformClick ();
				break;
			case "text":
				Find<TextView> (a).Text = string.Join (" ", a.Skip (2));
				break;
			case "key":
				Find<TextView> (a).DispatchKey (Keycode.Enter);
				break;
			case "select":
				Find<AdapterView> (a).SetSelection ((int)Num (a, 2));
				break;
			case "item":
				AlertDialog dialog = Dialog;
				if (dialog == null)
					throw new ConsoleException ("no dialog is open");
				Dialog = null;
				dialog.Handler (dialog, new DialogClickEventArgs { Which = (int)Num (a, 1) });
				break;
			case "touch":
			case "swipe":
				view = a.Length % 2 == 0 ? Find<View> (a) : null;
				Touch (view, MotionEventActions.Down, Num (a, 2 - a.Length % 2), Num (a, 3 - a.Length % 2));
				Touch (view, MotionEventActions.Up, Num (a, a.Length - 2), Num (a, a.Length - 1));
				break;
			case "sensor":
				foreach (ISensorEventListener l in Sensors.Listeners.ToList ())
					l.OnSensorChanged (new SensorEvent { Values = new[] { Num (a, 1), Num (a, 2), Num (a, 3) } });
				break;
			case "gps":
				Gps (a);
				break;
			case "network":
				Network = a.Length > 1 && a [1] == "on";
				break;
			case "rotate":
				Rotate ();
				break;
			case "back":
				Back ();
				break;
			case "menu":
				var menu = new OptionsMenu ();
				bool shown = Top.OnCreateOptionsMenu (menu) && Top.OnPrepareOptionsMenu (menu) && menu.Items.Count > 0;
				Notice (shown ? "menu: " + string.Join (" | ", menu.Items) : "menu: no options menu opens");
				break;
			case "draw":
				var canvas = new Canvas ();
				Find<View> (a).Draw (canvas);
				canvas.Drawn.ForEach (Notice);
				break;
			case "wait":
			case "screen":
				break;
			default:
				throw new ConsoleException ("unknown command " + a [0]);
			}
		}

		// A command's number, or a console error that leaves the app alone.
		static float Num (string[] a, int i)
		{
			float n;
			if (i >= a.Length || !float.TryParse (a [i], NumberStyles.Float, Inv, out n))
				throw new ConsoleException ("a number is missing: " + string.Join (" ", a));
			return n;
		}

		void Touch (View view, MotionEventActions action, float x, float y)
		{
			var e = new MotionEvent (action, x, y);
			// With no named view, the event goes straight to the activity, whereas Android first
			// offers it to the views under the touch point.
			if (view == null || !view.DispatchTouchEvent (e))
				Top.OnTouchEvent (e);
		}

		void Gps (string[] a)
		{
			List<ILocationListener> listeners = Locations.Listeners.ToList ();
			if (a.Length > 1 && a [1] == "off") {
				Locations.Enabled = false;
				listeners.ForEach (l => l.OnProviderDisabled ("gps"));
				return;
			}
			Locations.Fix = new Location { Latitude = Num (a, 1), Longitude = Num (a, 2), Accuracy = 10 };
			if (!Locations.Enabled) {
				Locations.Enabled = true;
				listeners.ForEach (l => l.OnProviderEnabled ("gps"));
			}
			listeners.ForEach (l => l.OnLocationChanged (Locations.Fix));
		}

		// A view by id, or an image button by its drawable, as long as the user can see it.
		T Find<T> (string[] a) where T : View
		{
			string name = a.Length > 1 ? a [1] : "";
			View view = null;
			if (Top != null && name.StartsWith ("@drawable/"))
				view = Tree (Top.Content).OfType<ImageView> ().FirstOrDefault (i => i.Shown && "@drawable/" + i.ImageName == name);
			else if (Top != null && resource.GetNestedType ("Id").GetField (name) != null)
				view = Top.FindViewById (ResId ("Id", name));
			if (!(view is T) || !view.Shown)
				throw new ConsoleException ("no visible " + typeof (T).Name + " " + name);
			return (T)view;
		}

		internal static IEnumerable<View> Tree (View v)
		{
			if (v == null)
				yield break;
			yield return v;
			if (v is ViewGroup)
				foreach (View child in ((ViewGroup)v).Children.ToList ())
					foreach (View d in Tree (child))
						yield return d;
		}

		string Screen ()
		{
			var sb = new StringBuilder ("== ");
			Activity top = Top;
			if (top == null)
				sb.AppendLine ("the app is not running");
			else
				sb.AppendLine (top.GetType ().Name + " \"" + Value (Info (top.GetType ()).Label) + "\"" + (landscape ? " landscape" : ""));
			Print (sb, top == null ? null : top.Content, 0);
			if (Dialog != null)
				sb.AppendLine (Dialog.ToString ());
			lock (notices) {
				notices.ForEach (n => sb.AppendLine (n));
				notices.Clear ();
			}
			return sb.ToString ();
		}

		void Print (StringBuilder sb, View v, int depth)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
				return;
			string details = v.Describe ();
			if (v.Id != 0 || details != "")
				sb.Append (' ', 2 * depth++).Append (v.Id != 0 ? ResName ("Id", v.Id) + " " : "").Append (v.GetType ().Name).AppendLine (details);
			if (v is ViewGroup)
				foreach (View child in ((ViewGroup)v).Children.Where (((ViewGroup)v).Shows))
					Print (sb, child, depth);
		}

		// Resources: the app's Resource class names each id; its files lie in Resources/.
		internal int ResId (string type, string name)
		{
			FieldInfo f = resource.GetNestedType (type).GetField (name);
			if (f == null)
				throw new Resources.NotFoundException (type + " " + name);
			return (int)f.GetValue (null);
		}

		string ResName (string type, int id)
		{
			FieldInfo f = resource.GetNestedType (type).GetFields ().FirstOrDefault (x => x.IsLiteral && (int)x.GetValue (null) == id);
			if (f == null)
				throw new Resources.NotFoundException (type + " ID #0x" + id.ToString ("x"));
			return f.Name;
		}

		string ResFile (string folder, string name)
		{
			string dir = Path.Combine (AppDir, "Resources", folder);
			string file = Directory.Exists (dir) ? Directory.GetFiles (dir, name + ".*").FirstOrDefault () : null;
			if (file == null)
				throw new Resources.NotFoundException ("File res/" + folder + "/" + name + " not found");
			return file;
		}

		internal string Drawable (int id)
		{
			return DrawableName ("@drawable/" + ResName ("Drawable", id));
		}

		internal static string DrawableName (string value)
		{
			if (value == null)
				return null;
			string name = value.Substring (value.IndexOf ('/') + 1);
			Current.ResFile ("drawable", name);
			return name;
		}

		internal string Anim (int id)
		{
			string name = ResName ("Animation", id);
			ResFile ("anim", name);
			return name;
		}

		internal XDocument Layout (int id)
		{
			return XDocument.Load (ResFile ("layout", ResName ("Layout", id)));
		}

		internal string GetString (int id)
		{
			return Value ("@string/" + ResName ("String", id));
		}

		string Value (string value)
		{
			if (value == null || !value.StartsWith ("@string/"))
				return value;
			string s;
			if (!strings.TryGetValue (value.Substring (8), out s))
				throw new Resources.NotFoundException ("String resource " + value);
			return s;
		}

		internal static string Attr (IAttributeSet attrs, string name)
		{
			return attrs == null ? null : Current.Value (attrs.GetAttributeValue (AndroidNs, name));
		}

		internal static int Dp (string size)
		{
			int n;
			// This yields the bare number, for example "12dp" gives 12, and any other unit or
			// keyword gives 0, whereas Android scales dp by the screen density.
			return size != null && int.TryParse (size.Replace ("dp", ""), out n) ? n : 0;
		}

		internal Type ViewType (string name)
		{
			Assembly stub = typeof (Device).Assembly;
			if (name.Contains ("."))
				return App.GetType (name) ?? stub.GetType (name, true);
			return new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select (ns => stub.GetType (ns + name)).First (t => t != null);
		}

		internal string Asset (string url)
		{
			string path = Path.Combine (AppDir, "Assets", url.Replace ("file:///android_asset/", ""));
			if (!File.Exists (path))
				return "Web page not available";
			return Regex.Replace (Regex.Replace (File.ReadAllText (path), "<[^>]*>", ""), @"\s*\n\s*", "\n").Trim ();
		}

		internal void Check (string permission)
		{
			if (!permissions.Contains ("android.permission." + permission))
				throw new SecurityException ("Permission denial: requires android.permission." + permission);
		}
	}
}
