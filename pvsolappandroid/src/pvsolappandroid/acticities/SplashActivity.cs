/*
 * Launcher splash screen that shows the splash layout and opens HomeActivity after a delay;
 * NoHistory keeps it off the back stack.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using PVSOLAppLib.Simulation;
using Android.Widget;

namespace pvsolappandroid.acticities
{
    [Activity (
        MainLauncher = true,
        Label = "@string/appName",
        Theme = "@style/Theme.Splash",
        NoHistory = true,
        Icon = "@drawable/icon")]

    public class SplashActivity : Activity
    {
       
        private const int TIMEOUT = 2000; //ms

        protected override void OnCreate (Bundle bundle)
        {
            // Debuggable builds skip the two-second wait.
            var timeout = this.ApplicationInfo.Flags.HasFlag (ApplicationInfoFlags.Debuggable) ? 0 : TIMEOUT;
            base.OnCreate (bundle);

            SetContentView (Resource.Layout.Splash);
            var handler = new Handler ();
            handler.PostDelayed (
                () => StartActivity (typeof(HomeActivity)),
                timeout
            );
            // Preload runs on the UI thread inside OnCreate, so even a zero timeout cannot start
            // HomeActivity before it returns.
            SimulationRequest.Preload ();
        }
    }
}
