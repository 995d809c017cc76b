// Replacement of the calculation service that SimulationRequest calls: a small HTTP server on
// 127.0.0.1 that computes a plant's yearly figures. The app reaches it as its HTTP proxy, so a
// request comes with the absolute URI; a direct one with the path alone.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolarCalc
{
	public class Server
	{
		const string Path = "/api/calculator/simulate?plant=";

		TcpListener listener;

		public Server (int port)
		{
			listener = new TcpListener (IPAddress.Loopback, port);
			listener.Start ();
			new Thread (Serve) { IsBackground = true }.Start ();
		}

		public int Port {
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public void Stop ()
		{
			listener.Stop ();
		}

		public static void Main (string[] args)
		{
			var server = new Server (int.Parse (args [0]));
			Console.WriteLine ("SolarCalc listens on 127.0.0.1:" + server.Port);
			Thread.Sleep (Timeout.Infinite);
		}

		void Serve ()
		{
			try {
				while (true)
					using (TcpClient client = listener.AcceptTcpClient ())
						Answer (client.GetStream ());
			} catch (SocketException) {
				// stopped
			}
		}

		static void Answer (NetworkStream stream)
		{
			var reader = new StreamReader (stream);
			string target = reader.ReadLine ().Split (' ') [1];
			while (!string.IsNullOrEmpty (reader.ReadLine ())) {
			}
			string status = "200 OK", body;
			int query = target.IndexOf (Path);
			try {
				if (query < 0)
					status = "404 Not Found";
				body = JsonConvert.SerializeObject (Simulate (JObject.Parse (Uri.UnescapeDataString (target.Substring (query + Path.Length)))));
			} catch (Exception e) {
				status = query < 0 ? status : "400 Bad Request";
				body = e.Message;
			}
			byte[] data = Encoding.UTF8.GetBytes (body);
			byte[] head = Encoding.ASCII.GetBytes ("HTTP/1.1 " + status + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
			stream.Write (head, 0, head.Length);
			stream.Write (data, 0, data.Length);
		}

		static double Rad (double degrees)
		{
			return degrees * Math.PI / 180;
		}

		// The plant as Simulation serializes it: Module 0 mono, 1 poly, 2 thin film; Orientation
		// in compass degrees (180 = south); Angle the tilt; PowerOrArea 0 power (kWp), 1 area (m²).
		static object Simulate (JObject plant)
		{
			int module = (int)plant ["Module"];
			double lat = (double)plant ["Point"] ["Lat"], lon = (double)plant ["Point"] ["Lon"];
			double tilt = Rad ((double)plant ["Angle"]), fromSouth = Rad ((double)plant ["Orientation"] - 180);
			// Yearly global irradiation on the horizontal, falling with the latitude (kWh/m²a).
			double horizontal = 2300 - 24 * Math.Abs (lat);
			// Effective sun elevation over the year, from the latitude.
			double elevation = Rad (Math.Min (90, Math.Max (10, 100 - Math.Abs (lat))));
			// Beam gain of the plane: cosine of the angle of incidence over the sine of the elevation.
			double beam = Math.Max (0, Math.Cos (tilt) * Math.Sin (elevation) + Math.Sin (tilt) * Math.Cos (elevation) * Math.Cos (fromSouth)) / Math.Sin (elevation);
			// Irradiation on the plane: half beam, half diffuse light from the part of the sky it sees.
			double onPlane = horizontal * (0.5 * beam + 0.25 * (1 + Math.Cos (tilt)));
			// Peak power: the power given, or the area times the module type's kWp per m².
			double kwp = (int)plant ["PowerOrArea"] == 0 ? (double)plant ["Power"] : (double)plant ["Area"] * new[] { 0.15, 0.14, 0.09 } [module];
			// Performance ratio by module type (%).
			double ratio = new[] { 84.0, 83.0, 86.0 } [module];
			return new {
				Irradiation = Math.Round (horizontal),
				IrradiationOut = Math.Round (onPlane),
				// Yearly feed-in: peak power times the irradiation on the plane times the ratio (kWh/a).
				FeedIn = Math.Round (kwp * onPlane * ratio / 100),
				PerformanceRatio = ratio,
				LocationName = string.Format (CultureInfo.InvariantCulture, "{0:0.00}°{1} {2:0.00}°{3}", Math.Abs (lat), lat < 0 ? "S" : "N", Math.Abs (lon), lon < 0 ? "W" : "E")
			};
		}
	}
}
