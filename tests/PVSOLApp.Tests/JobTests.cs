/*
 * Drives the app, loaded from the built assembly beside the tests, through a Device that takes
 * console-style commands and answers each with the current screen as text, then asserts on that
 * text. The static constructor installs a calculation server, started on a free port, as the
 * process-wide default web proxy, so every request the app makes reaches it. Tests that need a
 * failing service point the proxy at a closed port and restore the real one in a finally block.
 * Because the proxy is shared by all tests, parallel test runs are disabled for the whole
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;

using Android;
using CrossGraphics.Android;
using PVSOLAppLib.Graphics;
using Xunit;
using Canvas = Android.Graphics.Canvas;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace PVSOLApp.Tests
{
	/// <summary>
	/// Each job of the app, driven on the device as the console drives it, against a running
	/// calculation service that the app reaches as its HTTP proxy.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Port 0 lets the server take any free port. Static fields initialise in textual order, so
		/// Service must stay above Port, which reads the port the server got.
		/// </summary>
		static readonly SolarCalc.Server Service = new SolarCalc.Server (0);

		internal static readonly int Port = Service.Port;

		/// <summary>
		/// The app assembly is expected in the test output folder; RuleTests copies that whole
		/// folder to build a variant of the app.
		/// </summary>
		internal static readonly string AppDll = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "pvsolappandroid.dll");

		static JobTests ()
		{
			// Field initialisers have already run here, so Port holds the server's real port.
			UseService (Port);
		}

		internal static void UseService (int port)
		{
			// DefaultWebProxy is process-wide, so every request made without its own proxy,
			// including the app's, goes through this address.
			WebRequest.DefaultWebProxy = new WebProxy ("http://127.0.0.1:" + port);
		}

		/// <summary>
		/// The OS picks a free loopback port for the listener, which is stopped at once. A request
		/// through that port then finds no listener and fails, which is how tests simulate an
		/// unreachable service.
		/// </summary>
		internal static int ClosedPort ()
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			listener.Stop ();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		// The app started and past its splash screen, then the commands; the last screen.
		internal static string Run (Device device, params string[] commands)
		{
			// Select is lazy, and Last forces every command to run in order. The leading wait
			// carries the app past its splash screen. With no commands, the result is the screen
			// after that wait.
			return new[] { "wait 2000" }.Concat (commands).Select (device.Run).Last ();
		}

		internal static Device Launch ()
		{
			var device = new Device (AppDll);
			device.Launch ();
			return device;
		}

		/// <summary>
		/// Takes the first screen line that starts with the given prefix and skips the '#' and the
		/// eight hex digits of the colour after it. It then parses every number left, with
		/// invariant culture so '.' is always the decimal point. For example, "oval fill #FFFF0000
		/// 133.3 83.3 166.7 116.7" gives the four bounds. Prefixes for lines also include the first
		/// coordinate, to tell lines of the same colour apart.
		/// </summary>
		static float[] Numbers (string screen, string shape)
		{
			string line = screen.Split ('\n').First (l => l.StartsWith (shape));
			return Regex.Matches (line.Substring (line.LastIndexOf ('#') + 9), @"-?[\d.]+").Cast<Match> ().Select (m => float.Parse (m.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray ();
		}

		[Fact]
		public void StartShowsTheSplashThenTheRoofPage ()
		{
			Device device = Launch ();
			Assert.Contains ("== SplashActivity", device.Run ("screen"));
			// The splash screen is still up right after launch; only after a 2000 ms wait does the
			// home activity show the roof page with the compass at 0.
			string screen = device.Run ("wait 2000");
			Assert.Contains ("== HomeActivity", screen);
			Assert.Contains ("viewFlipper1 ZendevanViewFlipper page 1/4", screen);
			Assert.Contains ("compassAngle TextView \"0\"", screen);
		}

		[Fact]
		public void TouchesSetTheDialsAndTheirNeedles ()
		{
			Device device = Launch ();
			// A touch 50 px right of the compass point (100,100) reads 90, and one 50 px left
			// reads 270. A tilt touch at (100,100) lies 96.7 px right of and 96.7 px above the
			// arm's pivot (3.3,196.7), so it reads 45.
			string screen = Run (device, "touch compassView1 150 100", "touch tiltNeedle 100 100");
			Assert.Contains ("compassAngle TextView \"90\"", screen);
			Assert.Contains ("tiltAngle TextView \"45\"", screen);
			// A touch below the pivot clamps the tilt to 0, and one left of the pivot clamps it to
			// 90.
			Assert.Contains ("tiltAngle TextView \"0\"", device.Run ("touch tiltNeedle 150 250"));
			Assert.Contains ("tiltAngle TextView \"90\"", device.Run ("touch tiltNeedle -50 150"));
			Assert.Contains ("compassAngle TextView \"270\"", device.Run ("touch compassView1 50 100"));
			device.Run ("touch compassView1 150 100");

			// At 90° the red dot sits right of the centre and the needle's tip points right.
			screen = device.Run ("draw compassView1");
			// The dot is a 33.4 px square box centred on (150,100).
			Assert.Equal (new[] { 133.3f, 83.3f, 166.7f, 116.7f }, Numbers (screen, "oval fill #FFFF0000"));
			// Coordinates come in x,y pairs, so index 4 is the x of the polygon's third point.
			Assert.Equal (155f, Numbers (screen, "polygon fill #FFFFFFFF") [4]);

			// The tilt arm and the dot rise straight up from the bottom-left corner at 90°.
			screen = device.Run ("draw tiltNeedle");
			Assert.Equal (new[] { 3.3f, 196.7f, 3.3f, 30f }, Numbers (screen, "line stroke 6.7 #FFFFFFFF 3.3"));
			// Part of the dot's box lies left of the view's edge, so the negative number is
			// expected.
			Assert.Equal (new[] { -13.3f, 0f, 20f, 33.3f }, Numbers (screen, "oval fill #FFFF0000"));

			// A wider view keeps the dial in a centred square: base line, arm and dot move with it.
			var canvas = new Canvas ();
			// Width 300 and height 200 give a 200 px square with 50 px on each side. The base line
			// runs from 50 to 250, and the arm and dot shift right by 50 from the 200 px case (3.3
			// to 53.3, -13.3 to 36.7).
			new TiltAngleGraphic { Width = 300, Height = 200, Angle = 90 }.Draw (new AndroidGraphics (canvas));
			screen = string.Join ("\n", (List<string>)typeof (Canvas).GetField ("Drawn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (canvas));
			Assert.Equal (new[] { 50f, 196.7f, 250f, 196.7f }, Numbers (screen, "line stroke 6.7 #FFFFFFFF 50"));
			Assert.Equal (new[] { 53.3f, 196.7f, 53.3f, 30f }, Numbers (screen, "line stroke 6.7 #FFFFFFFF 53.3"));
			Assert.Equal (new[] { 36.7f, 0f, 70f, 33.3f }, Numbers (screen, "oval fill #FFFF0000"));
		}

		[Fact]
		public void MeasureLetsTheSensorDriveBothDialsAndLocksRotation ()
		{
			Device device = Launch ();
			// The sensor's first two values pass through the rule in RuleTests: azimuth 200 with
			// roll 120 turns to 20 and folds to a tilt of 60.
			string screen = Run (device, "tap toggleButton1", "sensor 200 120 3");
			Assert.Contains ("compassAngle TextView \"20\"", screen);
			Assert.Contains ("tiltAngle TextView \"60\"", screen);
			// While measuring, the app refuses to rotate.
			Assert.Contains ("rotate: refused", device.Run ("rotate"));

			// Behind the help page the sensor is off; back on the roof page it drives the dials again.
			Assert.Contains ("compassAngle TextView \"20\"", Run (device, "tap @drawable/action_bar_help", "sensor 100 30 3", "back"));
			Assert.Contains ("compassAngle TextView \"100\"", device.Run ("sensor 100 30 3"));

			// Turning measuring off stops the sensor from moving the dials, and rotation works
			// again.
			screen = Run (device, "tap toggleButton1", "sensor 10 30 0");
			Assert.Contains ("compassAngle TextView \"100\"", screen);
			Assert.Contains ("\"Solar Yield\" landscape", device.Run ("rotate"));
		}

		[Fact]
		public void TheModuleDialogChangesImageAndText ()
		{
			Device device = Launch ();
			string screen = Run (device, "tap moduleSwitch", "tap moduleImage");
			Assert.Contains ("dialog \"Select the module type\": 0 Monocrystalline | 1 Polycrystalline | 2 Thin film (CIS)", screen);
			// Item 2 is the third entry in the dialog's list; picking it updates the image and
			// label and closes the dialog.
			screen = device.Run ("item 2");
			Assert.Contains ("moduleImage ImageButton @drawable/icon_module_cis", screen);
			Assert.Contains ("moduleTextView TextView \"Thin film (CIS)\"", screen);
			Assert.DoesNotContain ("dialog", screen);
		}

		[Fact]
		public void PowerOrAreaSwitchesTheListAndClampsTheKey ()
		{
			Device device = Launch ();
			// Index 25 shows as 26/31 because positions are 1-based. Switching to the 21-entry
			// power list clamps the key to the last entry, 21/21.
			string screen = Run (device, "tap moduleSwitch", "tap radioArea", "select powerOrAreaSpinner 25");
			Assert.Contains ("powerOrAreaLabel TextView \"Area\"", screen);
			Assert.Contains ("powerOrAreaSpinner Spinner \"500 m²\" 26/31", screen);
			screen = device.Run ("tap radioButtonKwp");
			Assert.Contains ("powerOrAreaLabel TextView \"Power\"", screen);
			Assert.Contains ("powerOrAreaSpinner Spinner \"100 kWp\" 21/21", screen);
		}

		[Fact]
		public void TheMapFollowsTheFixAndFindsTypedAddresses ()
		{
			Device device = Launch ();
			string screen = Run (device, "tap locationSwitch", "gps 53.55 9.99");
			Assert.Contains ("positionTextField EditText \"Hamburg\"", screen);
			Assert.Contains ("MapView centre 53.549999,9.989999", screen);

			// A typed address is looked up on Enter, and the map centres and sets its home marker
			// there.
			screen = Run (device, "text positionTextField munich", "key positionTextField enter");
			Assert.Contains ("positionTextField EditText \"Munich\"", screen);
			Assert.Contains ("MapView centre 48.135100,11.582000", screen);
			Assert.Contains ("home at 48.135100,11.582000", screen);
			// Once an address is set, a new GPS fix no longer moves the map.
			Assert.Contains ("MapView centre 48.135100", device.Run ("gps 52.52 13.40"));

			// Resetting the location goes back to the device's latest fix.
			screen = device.Run ("tap resetLocationImageButton");
			Assert.Contains ("positionTextField EditText \"Berlin\"", screen);
			Assert.Contains ("MapView centre 52.520000,13.399999", screen);

			// Each failure shows its own toast: an unknown address, no GPS fix, and no network.
			Assert.Contains ("toast \"Address not found\"", Run (device, "text positionTextField Atlantis", "tap positionSearchButton"));
			Assert.Contains ("toast \"Your location could not be determined\"", Run (device, "gps off", "tap resetLocationImageButton"));
			Assert.Contains ("toast \"The location service is not available\"", Run (device, "network off", "text positionTextField Kiel", "tap positionSearchButton"));
		}

		[Fact]
		public void TheCalculationPageListsResultsOrTheErrorAndRetries ()
		{
			Device device = Launch ();
			string screen = Run (device, "network off", "tap calcSwitch");
			Assert.Contains ("resultLabel TextView \"The results could not be fetched.", screen);
			Assert.Contains ("calcButton Button", screen);

			// After the network returns, the retry button fetches the four result rows and removes
			// the error label and the animation.
			screen = Run (device, "network on", "tap calcButton");
			Assert.Matches (@"\| Irradiation \d+ kWh/a\n.*\| Irradiation on the tilted plane \d+ kWh/a\n.*\| Feed-in \d+ kWh/a\n.*\| Performance Ratio 84 %", screen);
			Assert.DoesNotContain ("resultLabel", screen);
			Assert.DoesNotContain ("resultAnimation", screen);

			try {
				// From here on, any request fails, so a result that still shows can only come from
				// the stored one.
				UseService (ClosedPort ());
				// An unchanged plant shows the stored result; a changed one needs the service.
				Assert.Contains ("| Feed-in", Run (device, "tap powerSwitch", "tap calcSwitch"));
				// Turning the compass changes the plant, so reopening the page needs a request,
				// which fails.
				screen = Run (device, "tap powerSwitch", "touch compassView1 100 150", "tap calcSwitch");
				Assert.Contains ("resultLabel TextView \"The results could not be fetched.", screen);
				Assert.DoesNotContain ("| Feed-in", screen);
			} finally {
				// Restoring in finally keeps the later tests on the working service even if an
				// assertion fails.
				UseService (Port);
			}
			Assert.Contains ("| Feed-in", device.Run ("tap calcButton"));
		}

		[Fact]
		public void ShareSendsThePlantAndItsResultsAsText ()
		{
			Device device = Launch ();
			// A touch below the compass point gives orientation 180, and item 1 selects
			// Polycrystalline before the result is computed and shared.
			string screen = Run (device, "touch compassView1 100 150", "tap moduleSwitch", "tap moduleImage", "item 1", "tap calcSwitch", "tap @drawable/action_bar_share");
			Assert.Contains ("intent android.intent.action.CHOOSER\n  android.intent.extra.INTENT: android.intent.action.SEND text/plain", screen);
			// The module picked at index 1 goes out under its declared number, and comes back in the text.
			Assert.Matches ("My solar plant\r\n===\r\nOrientation: 180°\r\nTilt: 0°\r\nModule: Polycrystalline\r\nPower: 1 kWp\r\n\r\nYearly yield\r\n===\r\nIrradiation: \\d+ kWh/a\r\n.*\r\nFeed-in: \\d+ kWh/a\r\nPerformance Ratio 83 %", screen.Replace ("Ratio:", "Ratio"));
			// After the app leaves the result page, the share action is gone within the 900 ms
			// wait.
			Assert.DoesNotContain ("action_bar_share", Run (device, "tap powerSwitch", "wait 900"));
		}

		[Fact]
		public void HelpOpensTheHelpPageFromTheAssets ()
		{
			string screen = Run (Launch (), "tap @drawable/action_bar_help");
			Assert.Contains ("== HelpActivity \"Help\"", screen);
			Assert.Contains ("helpView WebView file:///android_asset/en/Help.htm\nHelp\n", screen);
			Assert.Contains ("Measure: switch it on", screen);
		}

		[Fact]
		public void ButtonsAndSwipesChangePagesAndRotationKeepsThePlant ()
		{
			Device device = Launch ();
			// A mostly vertical drag is no swipe, whichever way it goes.
			Assert.Contains ("page 1/4", Run (device, "swipe 250 100 200 300"));
			// A 50 px drag to the left moves forward one page, and a drag to the right moves back.
			// A further drag to the right on page 1 stays there.
			Assert.Contains ("page 2/4", device.Run ("swipe 250 100 200 100"));
			Assert.Contains ("page 1/4", device.Run ("swipe 50 100 250 110"));
			Assert.Contains ("page 1/4", device.Run ("swipe 50 100 250 110"));
			// Sets a value on every page so the rotation below can show that each one survives.
			string screen = Run (device, "touch compassView1 150 100", "touch tiltNeedle 100 100", "tap moduleSwitch", "tap moduleImage", "item 2",
				"tap radioArea", "select powerOrAreaSpinner 25", "tap locationSwitch", "text positionTextField Munich", "key positionTextField enter", "tap calcSwitch");
			Assert.Contains ("| Feed-in", screen);
			// A swipe that starts on the result list still turns the page.
			Assert.Contains ("page 3/4", device.Run ("swipe resultList 50 100 250 100"));
			Assert.Contains ("page 4/4", device.Run ("tap calcSwitch"));

			try {
				// The service is unreachable during the rotation, so the result can only come from
				// the stored simulation.
				UseService (ClosedPort ());
				// The stored simulation comes along, so the unchanged plant needs no request.
				screen = device.Run ("rotate");
			} finally {
				UseService (Port);
			}
			Assert.Contains ("landscape", screen);
			Assert.Contains ("page 4/4", screen);
			Assert.Contains ("| Feed-in", screen);
			screen = device.Run ("tap powerSwitch");
			// Each switch shows its page again with the values set before rotating.
			Assert.Contains ("compassAngle TextView \"90\"", screen);
			Assert.Contains ("tiltAngle TextView \"45\"", screen);
			screen = device.Run ("tap moduleSwitch");
			Assert.Contains ("moduleTextView TextView \"Thin film (CIS)\"", screen);
			Assert.Contains ("powerOrAreaSpinner Spinner \"500 m²\" 26/31", screen);
			// In address mode the map stays off the device's fix.
			Assert.DoesNotContain ("MapView centre 53.5", Run (device, "tap locationSwitch", "gps 53.55 9.99"));
		}

		[Fact]
		public void TheMenuBarOpensTheMakersPage ()
		{
			// Tapping the menu bar sends a VIEW intent for the web page.
			Assert.Contains ("intent android.intent.action.VIEW http://www.gardazo-software.com", Run (Launch (), "tap linearLayoutMenu"));
		}

		[Fact]
		public void TheOptionsMenuOpensNothing ()
		{
			// The console reports that no options menu opens.
			Assert.Contains ("menu: no options menu opens", Run (Launch (), "menu"));
		}
	}
}
