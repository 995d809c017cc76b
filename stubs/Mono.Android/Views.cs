// Stand-in for the Android platform (Mono for Android): Android.Views and Android.Widget, with
// only the members the app and the action bar call; widgets keep their state and fire their
// events as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public enum MotionEventActions { Down = 0, Up = 1 }

	public enum KeyEventActions { Down = 0, Up = 1 }

	public enum Keycode { Enter = 66 }

	public class MotionEvent : Java.Lang.Object
	{
		float x, y;

		public MotionEventActions Action { get; private set; }

		internal MotionEvent (MotionEventActions action, float x, float y)
		{
			Action = action;
			this.x = x;
			this.y = y;
		}

		public float GetX () { return x; }
		public float GetY () { return y; }
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEventActions Action { get; internal set; }
	}

	public interface IMenu
	{
		void Clear ();
	}

	public class View : Java.Lang.Object
	{
		public interface IOnTouchListener
		{
			bool OnTouch (View v, MotionEvent e);
		}

		public class KeyEventArgs : EventArgs
		{
			public Keycode KeyCode { get; internal set; }
			public KeyEvent Event { get; internal set; }
			public bool Handled { get; set; }
		}

		internal ViewGroup Parent;
		internal string BackgroundName;
		internal Animation Animation;
		IOnTouchListener touchListener;

		public Context Context { get; private set; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public bool Clickable { get; set; }
		public int Width { get; internal set; }
		public int Height { get; internal set; }

		/// <summary>
		/// Always null in this stub, so HideSoftInputFromWindow here returns false, while an
		/// attached Android view has a token.
		/// </summary>
		public IBinder WindowToken {
			get { return null; }
		}

		public event EventHandler Click;
		public event EventHandler<KeyEventArgs> KeyPress;

		public View (Context context)
		{
			Context = context;
		}

		public View (Context context, IAttributeSet attrs) : this (context)
		{
			string id = Device.Attr (attrs, "id"), visibility = Device.Attr (attrs, "visibility");
			if (id != null)
				Id = Device.Current.ResId ("Id", id.Substring (id.IndexOf ('/') + 1));
			if (visibility != null)
				Visibility = (ViewStates)Enum.Parse (typeof (ViewStates), visibility, true);
			Width = Device.Dp (Device.Attr (attrs, "layout_width"));
			Height = Device.Dp (Device.Attr (attrs, "layout_height"));
			BackgroundName = Device.DrawableName (Device.Attr (attrs, "background"));
		}

		public View (Context context, IAttributeSet attrs, int defStyle) : this (context, attrs)
		{
		}

		public View (IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public virtual void Draw (Canvas canvas)
		{
		}

		public virtual bool OnTouchEvent (MotionEvent e)
		{
			return Clickable;
		}

		protected virtual void OnDetachedFromWindow ()
		{
		}

		public void SetOnTouchListener (IOnTouchListener l)
		{
			touchListener = l;
		}

		/// <summary>
		/// Does nothing in this stub, and nothing here ever calls Draw, while Android schedules a
		/// redraw that does.
		/// </summary>
		public void Invalidate ()
		{
		}

		public virtual View FindViewById (int id)
		{
			return id == Id ? this : null;
		}

		public T FindViewById<T> (int id) where T : View
		{
			return (T)FindViewById (id);
		}

		public void SetBackgroundResource (int resid)
		{
			BackgroundName = Device.Current.Drawable (resid);
		}

		public void StartAnimation (Animation animation)
		{
			Animation = animation;
		}

		public void ClearAnimation ()
		{
			Animation = null;
		}

		public virtual bool PerformClick ()
		{
			if (Click == null)
				return false;
			Click (this, EventArgs.Empty);
			return true;
		}

		internal bool DispatchTouchEvent (MotionEvent e)
		{
			return (touchListener != null && touchListener.OnTouch (this, e)) || OnTouchEvent (e);
		}

		// Key down and up, as a hardware key or the soft keyboard's Enter sends them.
		internal void DispatchKey (Keycode code)
		{
			foreach (var action in new[] { KeyEventActions.Down, KeyEventActions.Up })
				if (KeyPress != null)
					KeyPress (this, new KeyEventArgs { KeyCode = code, Event = new KeyEvent { Action = action } });
		}

		internal bool Shown {
			get { return Visibility == ViewStates.Visible && (Parent == null || Parent.Shows (this) && Parent.Shown); }
		}

		internal virtual object SaveState ()
		{
			return null;
		}

		internal virtual void RestoreState (object state)
		{
		}

		internal virtual string Describe ()
		{
			return (Width > 0 ? " " + Width + "x" + Height : "") + (BackgroundName != null ? " bg=" + BackgroundName : "")
				+ (Animation != null ? " animating " + Animation.Name : "");
		}
	}

	public class ViewGroup : View
	{
		internal List<View> Children = new List<View> ();

		public ViewGroup (Context context) : base (context)
		{
		}

		public ViewGroup (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public ViewGroup (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public int ChildCount {
			get { return Children.Count; }
		}

		public void AddView (View child)
		{
			AddView (child, -1);
		}

		/// <summary>
		/// A child that already has a parent is added again without complaint in this stub, while
		/// Android throws IllegalStateException.
		/// </summary>
		public void AddView (View child, int index)
		{
			child.Parent = this;
			Children.Insert (index < 0 ? Children.Count : index, child);
		}

		/// <summary>
		/// The removed child keeps its Parent, and OnDetachedFromWindow is never called in this
		/// stub, while Android detaches the child from its parent and window.
		/// </summary>
		public void RemoveViewAt (int index)
		{
			Children.RemoveAt (index);
		}

		public override View FindViewById (int id)
		{
			return base.FindViewById (id) ?? Children.Select (c => c.FindViewById (id)).FirstOrDefault (v => v != null);
		}

		internal virtual bool Shows (View child)
		{
			return true;
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		Context context;

		public static LayoutInflater From (Context context)
		{
			return new LayoutInflater { context = context };
		}

		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			View view = Build (Device.Current.Layout (resource).Root);
			if (root == null || !attachToRoot)
				return view;
			root.AddView (view);
			return root;
		}

		// The element name is a widget or a custom view's full class name, built with its
		// (Context, IAttributeSet) constructor.
		View Build (XElement e)
		{
			var view = (View)Activator.CreateInstance (Device.Current.ViewType (e.Name.LocalName), context, new XmlAttributes (e));
			foreach (XElement child in e.Elements ())
				((ViewGroup)view).AddView (Build (child));
			return view;
		}

		class XmlAttributes : IAttributeSet
		{
			XElement e;

			public XmlAttributes (XElement e)
			{
				this.e = e;
			}

			public string GetAttributeValue (string namespaceURI, string name)
			{
				return (string)e.Attribute (XName.Get (name, namespaceURI));
			}
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		internal string Name;
	}

	public static class AnimationUtils
	{
		public static Animation LoadAnimation (Context context, int id)
		{
			return new Animation { Name = Device.Current.Anim (id) };
		}
	}
}

namespace Android.Views.InputMethods
{
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow (IBinder windowToken, int flags)
		{
			return windowToken != null;
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum ToastLength { Short, Long }

	public class Toast : Java.Lang.Object
	{
		string text;

		public static Toast MakeText (Context context, string text, ToastLength duration)
		{
			return new Toast { text = text };
		}

		public void Show ()
		{
			Device.Current.Notice ("toast \"" + text + "\"");
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}
	}

	public class ViewFlipper : ViewGroup
	{
		public ViewFlipper (Context context) : base (context)
		{
		}

		public ViewFlipper (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public ViewFlipper (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Any value is stored in this stub, while Android wraps it: an index past the last child
		/// becomes 0 and a negative one the last child.
		/// </summary>
		public int DisplayedChild { get; set; }

		/// <summary>
		/// The looked-up animation is discarded, so pages change without animation in this stub,
		/// while Android's ViewFlipper plays it on each flip.
		/// </summary>
		public void SetInAnimation (Context context, int resourceID)
		{
			Device.Current.Anim (resourceID);
		}

		public void SetOutAnimation (Context context, int resourceID)
		{
			Device.Current.Anim (resourceID);
		}

		public void StopFlipping ()
		{
		}

		internal override bool Shows (View child)
		{
			return Children.IndexOf (child) == DisplayedChild;
		}

		internal override string Describe ()
		{
			return " page " + (DisplayedChild + 1) + "/" + ChildCount;
		}
	}

	public class TextView : View
	{
		string text;

		public TextView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Text = Device.Attr (attrs, "text");
		}

		public string Text {
			get { return text; }
			set { text = value ?? ""; }
		}

		internal override string Describe ()
		{
			return base.Describe () + " \"" + Text + "\"";
		}
	}

	public class EditText : TextView
	{
		public EditText (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		internal override object SaveState ()
		{
			return Text;
		}

		internal override void RestoreState (object state)
		{
			Text = (string)state;
		}
	}

	public class Button : TextView
	{
		public Button (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Clickable = true;
		}
	}

	public class CompoundButton : Button
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public bool IsChecked { get; internal set; }
		}

		bool isChecked;

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public CompoundButton (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			isChecked = Device.Attr (attrs, "checked") == "true";
		}

		public bool Checked {
			get { return isChecked; }
			set {
				if (value == isChecked)
					return;
				var group = value ? Parent as RadioGroup : null;
				if (group != null)
					group.Children.OfType<RadioButton> ().ToList ().ForEach (r => r.Checked = false);
				isChecked = value;
				if (CheckedChange != null)
					CheckedChange (this, new CheckedChangeEventArgs { IsChecked = value });
				if (group != null)
					group.OnChecked (Id);
			}
		}

		public virtual void Toggle ()
		{
			Checked = !Checked;
		}

		public override bool PerformClick ()
		{
			Toggle ();
			return base.PerformClick ();
		}

		internal override object SaveState ()
		{
			return Checked;
		}

		internal override void RestoreState (object state)
		{
			Checked = (bool)state;
		}

		internal override string Describe ()
		{
			return base.Describe () + (Checked ? " [x]" : " [ ]");
		}
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public override void Toggle ()
		{
			Checked = true;
		}
	}

	public class RadioGroup : LinearLayout
	{
		public class CheckedChangeEventArgs : EventArgs
		{
			public int CheckedId { get; internal set; }
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public RadioGroup (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public int CheckedRadioButtonId {
			get { return Children.OfType<RadioButton> ().Where (r => r.Checked).Select (r => r.Id).DefaultIfEmpty (-1).First (); }
		}

		/// <summary>
		/// With a button checked, Check(-1) throws in this stub, as does an id that belongs to no
		/// radio button, while Android's check(-1) clears the group.
		/// </summary>
		public void Check (int id)
		{
			if (id != CheckedRadioButtonId)
				FindViewById<RadioButton> (id).Checked = true;
		}

		internal void OnChecked (int id)
		{
			if (CheckedChange != null)
				CheckedChange (this, new CheckedChangeEventArgs { CheckedId = id });
		}
	}

	public class ImageView : View
	{
		internal string ImageName;

		public ImageView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			ImageName = Device.DrawableName (Device.Attr (attrs, "src"));
		}

		public void SetImageResource (int resId)
		{
			ImageName = Device.Current.Drawable (resId);
		}

		internal override string Describe ()
		{
			return base.Describe () + (ImageName != null ? " @drawable/" + ImageName : "");
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Clickable = true;
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem (int position);
		public abstract long GetItemId (int position);
		public abstract View GetView (int position, View convertView, ViewGroup parent);
	}

	public class ArrayAdapter<T> : BaseAdapter
	{
		Context context;
		T[] objects;

		public ArrayAdapter (Context context, int textViewResourceId, T[] objects)
		{
			this.context = context;
			this.objects = objects;
		}

		/// <summary>
		/// Ignored in this stub, while Android uses this layout for the drop-down rows.
		/// </summary>
		public void SetDropDownViewResource (int resource)
		{
		}

		public override int Count {
			get { return objects.Length; }
		}

		/// <summary>
		/// Always null in this stub, while Android's ArrayAdapter returns the object at the
		/// position.
		/// </summary>
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		/// <summary>
		/// Builds a bare TextView from the item's ToString and ignores the layout id given to the
		/// constructor, which Android's ArrayAdapter inflates for each row.
		/// </summary>
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			return new TextView (context, null) { Text = objects [position].ToString () };
		}
	}

	public class AdapterView : ViewGroup
	{
		public class ItemSelectedEventArgs : EventArgs
		{
			public int Position { get; internal set; }
		}

		BaseAdapter adapter;
		int reported = -1;

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public AdapterView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			SelectedItemPosition = -1;
		}

		public int SelectedItemPosition { get; private set; }

		// A new adapter selects its first row.
		public BaseAdapter Adapter {
			get { return adapter; }
			set {
				adapter = value;
				SelectedItemPosition = reported = -1;
				SetSelection (0);
			}
		}

		// As on Android, a changed selection is reported on the next layout pass, once the
		// caller is done.
		public void SetSelection (int position)
		{
			if (adapter == null || position < 0 || position >= adapter.Count)
				return;
			SelectedItemPosition = position;
			Device.Current.Post (() => {
				if (SelectedItemPosition == reported)
					return;
				reported = SelectedItemPosition;
				if (ItemSelected != null)
					ItemSelected (this, new ItemSelectedEventArgs { Position = reported });
			});
		}

		public void SetSelection (int position, bool animate)
		{
			SetSelection (position);
		}

		internal IEnumerable<string> Rows ()
		{
			for (int i = 0; adapter != null && i < adapter.Count; i++)
				yield return string.Join (" ", Device.Tree (adapter.GetView (i, null, this)).OfType<TextView> ().Select (t => t.Text));
		}
	}

	public class Spinner : AdapterView
	{
		public Spinner (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		internal override object SaveState ()
		{
			return SelectedItemPosition;
		}

		internal override void RestoreState (object state)
		{
			SetSelection ((int)state);
		}

		internal override string Describe ()
		{
			return base.Describe () + (SelectedItemPosition < 0 ? " (empty)" : " \"" + Rows ().ElementAt (SelectedItemPosition) + "\" " + (SelectedItemPosition + 1) + "/" + Adapter.Count);
		}
	}

	public class ListView : AdapterView
	{
		public ListView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		// A list takes every touch, to scroll.
		public override bool OnTouchEvent (MotionEvent e)
		{
			return true;
		}

		internal override string Describe ()
		{
			return base.Describe () + string.Concat (Rows ().Select (r => "\n    | " + r));
		}
	}
}

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		internal string Url, Page;

		public WebView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public void LoadUrl (string url)
		{
			Url = url;
			Page = Device.Current.Asset (url);
		}

		internal override string Describe ()
		{
			return " " + Url + "\n" + Page;
		}
	}
}
