using System;
using System.IO;

using Android;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace PVSOLApp.Tests
{
	public class JobTests
	{
		[Fact]
		public void StartShowsSplashThenRoofPage ()
		{
			var device = new Device (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "pvsolappandroid.dll"));
			Assert.Contains ("== SplashActivity", device.Launch ());
			string screen = device.Run ("wait 2000");
			Assert.True (screen.Contains ("== HomeActivity"), screen);
		}
	}
}
