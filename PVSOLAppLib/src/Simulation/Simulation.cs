/*
 * Holds the settings of one simulation: module type, compass orientation, size as power or area,
 * angle and location. Each setter sets Changed only when the new value differs from the stored
 * one, so callers can tell whether anything was edited.
 */
using System;
using Newtonsoft.Json;
using CrossGraphics;

namespace PVSOLAppLib.Simulation
{
    public class Simulation
    {
        /// <summary>
        /// Not serialized, and Newtonsoft assigns the other properties through their setters, so
        /// deserializing non-default values leaves this true.
        /// </summary>
        [JsonIgnore]
        public bool Changed { get; set; }

        public enum Modules { POLYKRISTALL, MONOKRISTALL, CIS};
        private Modules modul;
        public Modules Module
        {
            get { return modul; }
            set { if(modul != value) { Changed = true; modul = value; } }
        }

        private int orientation;
        /// <summary>
        /// Kompass Orientation. 0 to 360
        /// </summary>
        public int Orientation
        {
            get { return orientation; }
            set { if (value != orientation) { Changed = true; orientation = value; } }
        }
        /// <summary>
        /// Picks which of Power or Area describes the system size; both values stay stored either
        /// way.
        /// </summary>
        public enum PowerOrAreaEnum { POWER, AREA};
        private PowerOrAreaEnum powerOrArea;
        public PowerOrAreaEnum PowerOrArea
        {
            get { return powerOrArea; }
            set { if (powerOrArea != value) { Changed = true; powerOrArea = value; } }
        }
        private decimal power;
        /// <summary>
        /// Leistung in Wp.
        /// </summary>
        public decimal Power
        {
            get { return power; }
            set { if (power != value) { Changed = true; power = value; } }
        }
        private float area;
        /// <summary>
        /// Fläche in qm
        /// </summary>
        public float Area
        {
            get { return area; }
            // The float comparison is exact, so even a tiny difference counts as a change.
            set { if (area != value) { Changed = true; area = value; } }
        }
        private float angle;
        public float Angle
        {
            get { return angle; }
            set{ if (angle != value) { Changed = true; angle = value; } }
        }

        /// <summary>
        /// Starts non-null so the Point setter always has a target for Equals.
        /// </summary>
        private GeoPoint point = new GeoPoint();
        public GeoPoint Point {
            get { return point; }
            // A null value throws here, because Equals is called on it.
            set { if (!value.Equals(point)) { Changed = true; point = value; } } } }
}
