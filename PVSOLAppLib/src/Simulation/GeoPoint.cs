/*
 * Holds a latitude and longitude, defaulting to 54 and 10. Two points count as equal when each
 * coordinate differs by less than 0.1.
 */
using System;


namespace PVSOLAppLib.Simulation
{
	public class GeoPoint
	{
		public double Lat = 54.0;
		public double Lon = 10;

		public override bool Equals (object other)
		{
			if (other != null) {
				if (other.GetType () == GetType ()) {
					GeoPoint p = (GeoPoint)other;

					// For example, 54.05 and 54.0 match.
					if (Math.Abs (Lat - p.Lat) < 0.1 && Math.Abs (Lon - p.Lon) < 0.1) {
						return true;
					}
				}

				return false;
			} 
			else
				return false;
		}

		public override string ToString ()
		{
			return "[GeoPoint]Lat:" + Lat + ",Lon:" + Lon;
		}
	}
}
