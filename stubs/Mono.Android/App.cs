// Stand-in for the Android platform (Mono for Android): Android.App and Android.Content, with
// only the members the app calls, behaving as Android does for them.
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;

namespace Android
{
	public class Resource
	{
		public class Layout
		{
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ApplicationInfoFlags { Debuggable = 2 }

	public enum LaunchMode { Multiple, SingleTop }

	public enum ScreenOrientation { User = 2, Nosensor = 5 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public ApplicationInfoFlags Flags { get; internal set; }
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Exception
		{
			public NotFoundException (string message) : base (message)
			{
			}
		}

		public Drawable GetDrawable (int id)
		{
			return new Drawable { Name = Device.Current.Drawable (id) };
		}
	}
}

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

	public class DialogClickEventArgs : EventArgs
	{
		public int Which { get; internal set; }
	}

	public class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string InputMethodService = "input_method";

		public ApplicationInfo ApplicationInfo {
			get { return new ApplicationInfo { Flags = Device.Current.Debuggable ? ApplicationInfoFlags.Debuggable : 0 }; }
		}

		public Res.Resources Resources {
			get { return new Res.Resources (); }
		}

		public string GetString (int resId)
		{
			return Device.Current.GetString (resId);
		}

		public object GetSystemService (string name)
		{
			// Any name other than the layout inflater is looked up by the dictionary indexer,
			// which throws for an unknown name, whereas Android returns null.
			return name == LayoutInflaterService ? LayoutInflater.From (this) : Device.Current.Services [name];
		}

		public void StartActivity (Type type)
		{
			StartActivity (new Intent (this, type));
		}

		public void StartActivity (Intent intent)
		{
			Device.Current.Post (() => Device.Current.Start (intent));
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";

		internal System.Type Component;
		internal ActivityFlags Flags;
		internal Dictionary<string, object> Extras = new Dictionary<string, object> ();

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }

		public Intent (Context packageContext, System.Type type)
		{
			Component = type;
		}

		public Intent (string action, Android.Net.Uri uri = null)
		{
			Action = action;
			Data = uri;
		}

		public Intent AddFlags (ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetType (string type)
		{
			Type = type;
			return this;
		}

		public Intent PutExtra (string name, string value)
		{
			Extras [name] = value;
			return this;
		}

		public static Intent CreateChooser (Intent target, string title)
		{
			var chooser = new Intent (ActionChooser);
			chooser.Extras ["android.intent.extra.INTENT"] = target;
			chooser.Extras ["android.intent.extra.TITLE"] = title;
			return chooser;
		}

		public override string ToString ()
		{
			return Action + (Data != null ? " " + Data : "") + (Type != null ? " " + Type : "")
				+ string.Concat (Extras.Select (e => "\n  " + e.Key + ": " + e.Value));
		}
	}
}

namespace Android.App
{
	[AttributeUsage (AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public bool NoHistory { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	public class Application : Context
	{
	}

	public class Activity : Context
	{
		internal View Content;

		public Intent Intent { get; internal set; }

		public Java.Lang.Object LastNonConfigurationInstance { get; internal set; }

		public ScreenOrientation RequestedOrientation { get; set; }

		public Application Application {
			// This returns a new Application on every read, whereas Android always returns the one
			// application object.
			get { return new Application (); }
		}

		public void SetContentView (int layoutResID)
		{
			Content = LayoutInflater.From (this).Inflate (layoutResID, null, false);
		}

		public View FindViewById (int id)
		{
			return Content == null ? null : Content.FindViewById (id);
		}

		public T FindViewById<T> (int id) where T : View
		{
			return (T)FindViewById (id);
		}

		public void RunOnUiThread (Action action)
		{
			if (Device.Current.OnUiThread)
				action ();
			else
				Device.Current.Post (action);
		}

		protected virtual void OnCreate (Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart ()
		{
		}

		protected virtual void OnResume ()
		{
		}

		protected virtual void OnPause ()
		{
		}

		protected virtual void OnStop ()
		{
		}

		// Saves the state of every view with an id, as Android does, under one key.
		protected virtual void OnSaveInstanceState (Bundle outState)
		{
			var views = new Dictionary<int, object> ();
			foreach (View v in Device.Tree (Content).Where (v => v.Id != 0)) {
				object state = v.SaveState ();
				if (state != null)
					views [v.Id] = state;
			}
			outState.Values ["android:viewHierarchyState"] = views;
		}

		public virtual Java.Lang.Object OnRetainNonConfigurationInstance ()
		{
			return null;
		}

		public virtual bool OnTouchEvent (MotionEvent e)
		{
			return false;
		}

		public virtual bool OnCreateOptionsMenu (IMenu menu)
		{
			return true;
		}

		public virtual bool OnPrepareOptionsMenu (IMenu menu)
		{
			return true;
		}

		internal void Create (Bundle state)
		{
			OnCreate (state);
			OnStart ();
			object views;
			if (state != null && state.Values.TryGetValue ("android:viewHierarchyState", out views))
				foreach (var v in (Dictionary<int, object>)views)
					FindViewById (v.Key)?.RestoreState (v.Value);
			OnResume ();
		}

		/// <summary>
		/// Returning to a stopped activity runs only OnStart and OnResume here, whereas Android
		/// calls OnRestart first.
		/// </summary>
		internal void Resume ()
		{
			OnStart ();
			OnResume ();
		}

		internal void Pause ()
		{
			OnPause ();
		}

		internal void Stop ()
		{
			OnStop ();
		}

		internal void SaveInstanceState (Bundle outState)
		{
			OnSaveInstanceState (outState);
		}
	}

	public class AlertDialog : Java.Lang.Object
	{
		internal string Title;
		internal string[] Items;
		internal EventHandler<DialogClickEventArgs> Handler;

		public class Builder : Java.Lang.Object
		{
			Context context;
			AlertDialog dialog = new AlertDialog ();

			public Builder (Context context)
			{
				this.context = context;
			}

			public Builder SetTitle (int titleId)
			{
				dialog.Title = context.GetString (titleId);
				return this;
			}

			public Builder SetItems (string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.Items = items;
				dialog.Handler = handler;
				return this;
			}

			/// <summary>
			/// Only one dialog is kept, so a second Show replaces the first, whereas Android shows
			/// both.
			/// </summary>
			public AlertDialog Show ()
			{
				Device.Current.Dialog = dialog;
				return dialog;
			}
		}

		public override string ToString ()
		{
			return "dialog \"" + Title + "\": " + string.Join (" | ", Items.Select ((item, i) => i + " " + item));
		}
	}
}
