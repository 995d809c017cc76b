/*
 * Abstract base for map screens that hold an optional ActionBar and a MenuId. With an action bar
 * set, each menu preparation starts from an empty menu. AddHomeAction needs ActionBar assigned
 * first and wires its home button to HomeActivity.
 */
using Android.App;
using Android.Content;
using Android.GoogleMaps;
using Android.OS;
using Android.Views;

using pvsolappandroid;
using pvsolappandroid.acticities;

namespace MonoDroid.ActionBarSample
{
	[Activity (Label = "")]
	public abstract class ActionBarMapActivity : Android.GoogleMaps.MapActivity
    {
		public ActionBar ActionBar { get; set; }

		public int MenuId { get; set; }

		protected override void OnStart ()
		{
			base.OnStart ();
		}

		protected override void OnStop ()
		{
			base.OnStop ();
		}

		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			if (ActionBar == null) 
				return base.OnPrepareOptionsMenu (menu);
			
			menu.Clear ();

			return base.OnPrepareOptionsMenu (menu);
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			return base.OnCreateOptionsMenu (menu);
		}

		public void AddHomeAction ()
		{
			var intent = new Intent (this, typeof (HomeActivity));
			// ClearTop with NewTask brings back an existing HomeActivity and closes the screens
			// above it instead of stacking another one.
			intent.AddFlags (ActivityFlags.ClearTop);
			intent.AddFlags (ActivityFlags.NewTask);

			this.ActionBar.SetHomeAction (new MyActionBarAction (this, intent, Resource.Drawable.icon));
			this.ActionBar.SetDisplayHomeAsUpEnabled (true);
		}
	}
}
