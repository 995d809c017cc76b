using Android.Content;

namespace MonoDroid.ActionBarSample
{
	public enum ActionType
	{
		//
		// Summary:
		//     Default behavior - puts the item in the action bar if there's room.
		IfRoom = 0,
		//
		// Summary:
		//     Never show the item as an action button.
		Never = 1,
		//
		// Summary:
		//     Show both the icon and title of the item if item is in the action bar. Otherwise
		//     only icon is shown if this is set.
		WithText = 2,
		//
		// Summary:
		//     Always show the item as an action button.
		Always = 3,
		//
		// Summary:
		//     When this item is in the action bar, always show it with a collapsible action
		//     view widget.
		CollapseActionView = 4,
	}

	/// <summary>
	/// One action bar entry: GetDrawable returns a drawable resource id, and PerformAction receives
	/// a view.
	/// </summary>
	public interface IActionBarAction
	{
		int GetDrawable();
		void PerformAction(Android.Views.View view);

		int CurrentPosition { get; set; }
		ActionType ActionType { get; set; }
		int PopUpMessage { get; set; }
	}
}
