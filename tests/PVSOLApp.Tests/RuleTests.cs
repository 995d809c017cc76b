/*
 * Checks, one at a time, the rules behind the app's jobs: how the sensor's azimuth and roll become
 * dial values, when the plant counts as changed, requests to the calculation service, the order of
 * result rows, the options menu, the swipe threshold, and the splash delay of a debuggable build.
 * Requests go through the proxy that JobTests installs, and failures borrow its closed-port
 * switch. Tests that use app classes directly first create a Device over the app assembly without
 * keeping it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

using Android;
using Android.Views;
using MonoDroid.ActionBarSample;
using pvsolappandroid;
using pvsolappandroid.acticities;
using PVSOLAppLib.Simulation;
using Xunit;

namespace PVSOLApp.Tests
{
	/// <summary>
	/// The rules the jobs rest on.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// A plain string list that serves as the menu, so the test can count what
		/// OnPrepareOptionsMenu leaves in it.
		/// </summary>
		class Menu : List<string>, IMenu
		{
		}

		/// <summary>
		/// Traced cases: roll 120 folds to a tilt of 60 and turns azimuth 10 to 190, or 300 to 120
		/// by wrapping past 360. Roll -100 gives 80 with the azimuth kept, while -30 gives 30 with
		/// the azimuth turned to 190.
		/// </summary>
		[Theory]
		[InlineData (10, 45, 10, 45)]
		[InlineData (10, 120, 190, 60)]
		[InlineData (300, 120, 120, 60)]
		[InlineData (10, -100, 10, 80)]
		[InlineData (10, -30, 190, 30)]
		public void OrientationDataFoldsTheRollIntoTiltAndTurnsTheAzimuth (int azimut, int roll, int orientation, int angle)
		{
			var data = new OrientationData (azimut, roll);
			Assert.Equal (orientation, data.Orientation);
			Assert.Equal (angle, data.Angle);
		}

		[Fact]
		public void SimulationChangesOnlyOnRealChanges ()
		{
			var sim = new Simulation { Module = Simulation.Modules.POLYKRISTALL, PowerOrArea = Simulation.PowerOrAreaEnum.POWER, Orientation = 0, Angle = 0, Area = 0, Power = 0 };
			sim.Point = new GeoPoint { Lat = 54.05, Lon = 9.95 };
			// Setting a point equal to the current one leaves Changed false; a different point
			// sets it.
			Assert.False (sim.Changed);
			sim.Point = new GeoPoint { Lat = 54.1, Lon = 10 };
			Assert.True (sim.Changed);
			sim.Changed = false;
			// Even a tiny change of area counts as a change.
			sim.Area = 0.0001f;
			Assert.True (sim.Changed);

			// GeoPoint equality has a tolerance: the default point equals one 0.09 away in each
			// coordinate but not one 0.11 away in longitude. Equals(null) is false rather than an
			// exception.
			Assert.Equal (new GeoPoint { Lat = 54.09, Lon = 10.09 }, new GeoPoint ());
			Assert.NotEqual (new GeoPoint { Lat = 54, Lon = 10.11 }, new GeoPoint ());
			Assert.False (new GeoPoint ().Equals (null));
		}

		[Fact]
		public void ARequestReturnsTheFiguresAndClearsChanged ()
		{
			var sim = new Simulation { Power = 10, Angle = 30, Orientation = 180 };
			// The request goes through the proxy to the test server and, on success, clears
			// Changed.
			SimResult result = new SimulationRequest ().Request (sim);
			Assert.False (sim.Changed);
			Assert.True (result.IrradiationOut > result.Irradiation);
			Assert.True (result.FeedIn > 0 && result.PerformanceRatio > 0);
			Assert.Equal ("54.00°N 10.00°E", result.LocationName);
		}

		[Fact]
		public void AFailedRequestKeepsChanged ()
		{
			var sim = new Simulation { Power = 10 };
			try {
				JobTests.UseService (JobTests.ClosedPort ());
				// With the service unreachable, Request throws WebException, and the finally block
				// restores the real port before the Changed check.
				Assert.Throws<WebException> (() => new SimulationRequest ().Request (sim));
			} finally {
				JobTests.UseService (JobTests.Port);
			}
			// A failed request leaves Changed set, so the app asks again the next time.
			Assert.True (sim.Changed);
		}

		[Fact]
		public void ResultRowsComeInTheirOrderWithUnits ()
		{
			new Device (JobTests.AppDll);
			// Each row is a label, a value and a unit, joined here with single spaces.
			var rows = new SimAdapter (new Android.Content.Context (), new SimResult { Irradiation = 1, IrradiationOut = 2, FeedIn = 3, PerformanceRatio = 4 });
			Assert.Equal (new[] { "Irradiation 1 kWh/a", "Irradiation on the tilted plane 2 kWh/a", "Feed-in 3 kWh/a", "Performance Ratio 4 %" },
				rows.Select (r => r.Item1 + " " + r.Item2 + " " + r.Item3));
		}

		[Fact]
		public void TheOptionsMenuIsEmptiedOnlyWithAnActionBar ()
		{
			new Device (JobTests.AppDll);
			var home = new HomeActivity ();
			var menu = new Menu { "item" };
			// Without an action bar, the menu is left as it is; once one is set, the same call
			// empties it.
			home.OnPrepareOptionsMenu (menu);
			Assert.Single (menu);
			home.ActionBar = new ActionBar (home, null);
			home.OnPrepareOptionsMenu (menu);
			Assert.Empty (menu);
		}

		[Fact]
		public void SwipesNeedMoreThan30PxSidewaysAndStayWithinThePages ()
		{
			Device device = JobTests.Launch ();
			// A 25 px drag to the side does not turn the page, while 50 px does, even with 10 px
			// of vertical drift. A drag that is mostly vertical never counts.
			Assert.Contains ("page 1/4", JobTests.Run (device, "swipe 250 100 225 100"));
			Assert.Contains ("page 1/4", device.Run ("swipe 250 300 200 100"));
			Assert.Contains ("page 2/4", device.Run ("swipe 250 100 200 110"));
			Assert.Contains ("page 2/4", device.Run ("swipe 50 300 100 100"));
			// Swiping right on page 1, or left on page 4, stays on the same page.
			Assert.Contains ("page 1/4", device.Run ("swipe 50 100 250 100"));
			Assert.Contains ("page 1/4", device.Run ("swipe 50 100 250 100"));
			Assert.Contains ("page 4/4", JobTests.Run (device, "tap calcSwitch", "swipe 250 100 50 100"));
		}

		[Fact]
		public void ADebuggableAppSkipsTheSplashDelay ()
		{
			// Copies the app's whole output folder to a fresh temporary folder, keeping relative
			// paths, so that only the copy's manifest is changed.
			string dir = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
			foreach (string file in Directory.GetFiles (Path.GetDirectoryName (JobTests.AppDll), "*", SearchOption.AllDirectories)) {
				string copy = dir + file.Substring (Path.GetDirectoryName (JobTests.AppDll).Length);
				Directory.CreateDirectory (Path.GetDirectoryName (copy));
				File.WriteAllBytes (copy, File.ReadAllBytes (file));
			}
			string manifest = Path.Combine (dir, "Properties", "AndroidManifest.xml");
			// Flips only the debuggable flag; the copy must contain that exact attribute text for
			// the change to take effect.
			File.WriteAllText (manifest, File.ReadAllText (manifest).Replace ("debuggable=\"false\"", "debuggable=\"true\""));
			// Launch's own screen already shows the home activity, with no wait, because the
			// debuggable build skips the splash delay.
			Assert.Contains ("== HomeActivity", new Device (Path.Combine (dir, "pvsolappandroid.dll")).Launch ());
			Directory.Delete (dir, true);
		}
	}
}
