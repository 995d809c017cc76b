/*
 * Inflates the bar's layout into itself, then shows either a plain logo or a tappable home button,
 * an optional back indicator and a row of image buttons for actions. Each action supplies its
 * image through GetDrawable and its tap behaviour through PerformAction. The list mActions mirrors
 * the children of mActionsView, position for position, so RemoveAction can find the view to remove
 * from the action's index.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using pvsolappandroid;

namespace MonoDroid.ActionBarSample
{
	/// <summary>
	/// The bar at the top of a screen: the home logo or home button, and one image button per
	/// action, in the order they were added.
	/// </summary>
	public class ActionBar : RelativeLayout
	{
		LayoutInflater mInflater;
		ImageView mLogoView;
		ImageButton mHomeBtn;
		ImageView mBackIndicator;
		LinearLayout mActionsView;
		List<IActionBarAction> mActions = new List<IActionBarAction> ();

		public Activity CurrentActivity { get; set; }

		public ActionBar (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			mInflater = LayoutInflater.From (context);
			// Passing true attaches the inflated views under this RelativeLayout, which is what
			// lets the FindViewById calls below find them.
			mInflater.Inflate (Resource.Layout.ActionBar, this, true);

			mLogoView = FindViewById<ImageView> (Resource.Id.actionbar_home_logo);
			mHomeBtn = FindViewById<ImageButton> (Resource.Id.actionbar_home_btn);
			mBackIndicator = FindViewById<ImageView> (Resource.Id.actionbar_home_is_back);
			mActionsView = FindViewById<LinearLayout> (Resource.Id.actionbar_actions);
		}

		/// <summary>
		/// The logo and the home button share one slot: setting either one hides the other.
		/// </summary>
		public void SetHomeLogo (int resId)
		{
			mLogoView.SetImageResource (resId);
			mLogoView.Visibility = ViewStates.Visible;
			mHomeBtn.Visibility = ViewStates.Gone;
		}

		public void SetHomeAction (IActionBarAction action)
		{
			mHomeBtn.Click += delegate {
				action.PerformAction (mHomeBtn);
			};
			mHomeBtn.SetImageResource (action.GetDrawable ());
			mHomeBtn.Visibility = ViewStates.Visible;
			mLogoView.Visibility = ViewStates.Gone;
		}

		public void SetDisplayHomeAsUpEnabled (bool show)
		{
			mBackIndicator.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
		}

		public void AddAction (IActionBarAction action)
		{
			// An index equal to the count appends, so the new button goes to the right end of the
			// row.
			AddAction (action, mActions.Count);
		}

		public void AddAction (IActionBarAction action, int index)
		{
			// Passing false only borrows mActionsView for layout parameters, so AddView below can
			// place the view at the chosen index.
			View view = mInflater.Inflate (Resource.Layout.ActionBar_Item, mActionsView, false);
			ImageButton button = view.FindViewById<ImageButton> (Resource.Id.actionbar_item);
			button.SetImageResource (action.GetDrawable ());
			button.Click += delegate {
				action.PerformAction (button);
			};

			// The index must lie between 0 and the current count, and the view and the action go
			// in at the same index to keep both lists aligned.
			mActionsView.AddView (view, index);
			mActions.Insert (index, action);
		}

		/// <summary>
		/// An action that is null or not in the bar leaves it as it is.
		/// </summary>
		public void RemoveAction (IActionBarAction action)
		{
			// IndexOf compares with Equals and finds the first match, so if an action was added
			// twice, only its first button is removed.
			int index = mActions.IndexOf (action);
			if (index < 0)
				return;

			mActionsView.RemoveViewAt (index);
			mActions.RemoveAt (index);
		}
	}
}
