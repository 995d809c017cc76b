/*
 * Holds the image id and the context that every bar action shares, and leaves the tap to
 * subclasses; the subclass here passes its stored intent to the context's StartActivity.
 */
using Android.Content;
using Android.Views;

namespace MonoDroid.ActionBarSample
{
	public abstract class ActionBarAction : IActionBarAction
	{
		protected Context mContext;
		/// <summary>
		/// This is zero until a subclass constructor sets it, as MyActionBarAction does.
		/// </summary>
		protected int mDrawable;

		public int GetDrawable ()
		{
			return mDrawable;
		}

		public abstract void PerformAction (View view);

		public int CurrentPosition { get; set; }
		public ActionType ActionType { get; set; }
		public int PopUpMessage { get; set; }
	}

	/// <summary>
	/// Starts its intent when tapped.
	/// </summary>
	public class MyActionBarAction : ActionBarAction
	{
		Intent mIntent;

		public MyActionBarAction (Context context, Intent intent, int drawable)
		{
			mContext = context;
			mIntent = intent;
			mDrawable = drawable;
		}

		public override void PerformAction (View view)
		{
			mContext.StartActivity (mIntent);
		}
	}
}
