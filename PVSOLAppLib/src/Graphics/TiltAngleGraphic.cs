/*
 * Draws a tilt indicator: a white base line, a white arm raised by Angle from the base's left end,
 * an arc between them, and a red dot near the arm's end. As in the compass, the Angle setter
 * stores radians for Draw.
 */
using System;

using CrossGraphics;

namespace PVSOLAppLib.Graphics
{
	public class TiltAngleGraphic
	{
		double _angleRad = 0.0;
		int _angle = 0;

		public float Width {
			get;
			set;
		}

		public float Height {
			get;
			set;
		}

		public int Angle {
			get {
				return _angle;
			}
			set {
				_angle = value;
				_angleRad = (value * Math.PI) / 180.0;
			}
		}

		public void Draw (IGraphics g)
		{
			g.BeginEntity (this);
			float width = Math.Min (Width, Height);
			float dim = width / 2.0f;

			float linewidth = width / 30.0f;
			float xstart = (Width - width) / 2.0f;
			float xend = xstart + width;
			float radius = width / 6.0f;

			g.SetColor (Colors.White);

			// The base sits at width minus half the stroke, keeping the line inside the square.
			g.DrawLine (xstart, width - linewidth / 2.0f, xend, width - linewidth / 2.0f, linewidth);
			// The arm is width minus radius long; at 90 it points straight toward smaller y.
			g.DrawLine (xstart + linewidth / 2.0f, width - linewidth / 2.0f, xstart + linewidth / 2.0f + (width - radius) * (float)Math.Cos (_angleRad), width - linewidth / 2.0f - (width - radius) * (float)Math.Sin (_angleRad), linewidth);
			g.DrawArc(xstart, width, dim, 0.0f, (float)_angleRad, linewidth/2.0f);

			g.SetColor (Colors.Red);

			// The dot's centre is 0.9 width along the arm, offset by half its size for FillOval's
			// corner.
			g.FillOval(xstart+linewidth/2.0f - radius/2 + (width * 0.9f) * (float)Math.Cos (_angleRad), width - linewidth / 2.0f - radius/2 - (width * 0.9f) * (float)Math.Sin (_angleRad), radius, radius);


		}
	}
}
