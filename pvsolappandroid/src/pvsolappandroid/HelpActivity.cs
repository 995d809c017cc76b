/*
 * Shows the help page in a WebView, loading Help.htm from the asset folder named by the localized
 * prefix string.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.App;

namespace pvsolappandroid {
	[Activity (Label = "@string/helpTitle")]
	public class HelpActivity : Activity {

		protected override void OnCreate (Bundle bundle) {
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.Help);
			WebView helpView = FindViewById<WebView> (Resource.Id.helpView);
			string helplanguage = GetString (Resource.String.prefix);

			// The prefix picks the language folder, so each locale ships its own Help.htm.
			helpView.LoadUrl ("file:///android_asset/" + helplanguage + "/Help.htm");
		}
	}
}
