/*
 * Holds a simulation, its result and its adapter together in one Java.Lang.Object subclass.
 */
using PVSOLAppLib.Simulation;

using Java.Lang;


namespace pvsolappandroid
{
    class SimulationWrapper : Object
    {
        public Simulation simulation { get; set; }

        public SimResult result { get; set; }

        public SimAdapter simAdapter { get; set; }
    }
}
