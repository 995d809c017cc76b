/*
 * Holds simulation output that SimulationRequest fills by deserializing the service's JSON reply.
 */
namespace PVSOLAppLib.Simulation
{
	public class SimResult
	{
		public double Irradiation {
			get;
			set;
		}
	
		public double FeedIn {
			get;
			set;
		}
	
		public string LocationName {
			get;
			set;
		}

		public double IrradiationOut {
			get;
			set;
		}

		public double PerformanceRatio {
			get;
			set;
		}
	}
}
