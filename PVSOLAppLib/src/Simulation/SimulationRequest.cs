/*
 * Sends a Simulation as JSON in the query string of a blocking GET to a remote calculator and
 * parses the reply into a SimResult. Preload loads assemblies and warms the serializer with one
 * round trip.
 */
using System.Net;

using Newtonsoft.Json;
using System.Reflection;

namespace PVSOLAppLib.Simulation
{
	public class SimulationRequest : ISimulationRequest
	{
		const string CalcUri = "http://solar-calc.example/api/calculator/simulate?plant={0}";

		public SimResult Request (Simulation simulation)
		{
			string jsonPlant = JsonConvert.SerializeObject (simulation);
			string uri = string.Format (CalcUri, jsonPlant);

			using (WebClient webClient = new WebClient ()) {
				string jsonResult = webClient.DownloadString (uri);

				SimResult result = JsonConvert.DeserializeObject<SimResult> (jsonResult);

				// This line runs only if the download and the parsing succeed.
				simulation.Changed = false;

				return result;
			}
		}

		public static void Preload() 
		{
			Assembly.Load("System.Runtime.Serialization");
			Assembly.Load("Mono.Security.dll");
			Assembly.Load ("System.dll");

			string jsonResult = JsonConvert.SerializeObject (new Simulation ());
			JsonConvert.DeserializeObject (jsonResult);
		}
	}
}
