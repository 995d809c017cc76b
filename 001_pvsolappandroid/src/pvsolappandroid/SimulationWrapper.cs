using PVSOLAppLib.Simulation;

using Java.Lang;
using PVSOLAppLib.Forecast;

using PVSOLAppLib.Model;

namespace pvsolappandroid
{
    /// <summary>
    /// Derives from Java.Lang.Object so it can be passed where a Java object is required.
    /// </summary>
    class SimulationWrapper : Object
    {
        public Simulation simulation { get; set; }

        public SimResult result { get; set; }

        public SimAdapter simAdapter { get; set; }
    }
}
