/*
 * Contract for running a simulation and returning a SimResult.
 */
namespace PVSOLAppLib.Simulation
{
	public interface ISimulationRequest
	{
		SimResult Request (Simulation simulation);
	}
}
