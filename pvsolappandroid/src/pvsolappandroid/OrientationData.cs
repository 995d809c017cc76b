/*
 * Converts a raw azimuth and roll reading into a tilt Angle between 0 and 90 and a matching
 * Orientation, turning the azimuth by 180 degrees when the roll points the other way.
 */
using System;

namespace pvsolappandroid
{
    class OrientationData
    {
        private int _azimut;
        private int _roll;

        public int Orientation
        {
            get { return _azimut; }
        }

        public int Angle {
            get { return _roll; }
        }

        public OrientationData(int azimut, int roll)
        {
            if (roll > 0 && roll <= 90)
            {
                _roll = roll;
                _azimut = azimut;
            } else if (roll > 90 && roll <= 180)
            {
                // Example: roll 120 and azimuth 30 give Angle 60 and Orientation 210.
                _roll = 180 - roll;
                _azimut = azimut + 180;
            }
            else if (roll > -180 && roll <= -90)
            {
                _roll = roll + 180;
                _azimut = azimut;
            }
            else
            {
                _roll = Math.Abs(roll);
                _azimut = azimut + 180;
            }
            _azimut = _azimut % 360;
        }
    }
}
