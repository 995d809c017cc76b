/*
 * Draws a compass indicator: a red dot and a white four-point needle, both turned by Angle around
 * the centre of the Width by Height area. The Angle setter stores radians for Draw, so Width and
 * Height are the only other values Draw reads.
 */
using System;

using CrossGraphics;

namespace PVSOLAppLib.Graphics
{
	public class CompassGraphic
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
				// Degrees are converted once here; for example, 90 becomes about 1.5708.
				_angleRad = (value * Math.PI) / 180.0;
			}
		}

		public void Draw (IGraphics g)
		{
			g.BeginEntity (this);
			// The shorter side sets the scale so the figure fits, and dim is half of it.
			float width = Math.Min (Width, Height);
			float dim = width / 2.0f;
			float x = Width / 2.0f;


			float y = Height / 2.0f;

			g.SetColor (Colors.Red);

			float radberry = width / 6.0f;
			
			// The dot's centre is half of dim from the middle along the angle, shifted by half its
			// size because FillOval takes a corner.
			g.FillOval (x - radberry / 2 + 0.5f * dim * (float)Math.Sin (_angleRad), y - radberry / 2 - 0.5f * dim * (float)Math.Cos (_angleRad), radberry, radberry); // beere

			g.SetColor (Colors.White);

			Polygon p = new Polygon ();
			// The tail is 0.4 dim opposite the angle, the sides 0.1 dim at right angles, and the
			// tip 0.55 dim along it.
			p.AddPoint (x + 0.4f * dim * (float)Math.Sin (_angleRad - Math.PI), y - 0.4f * dim * (float)Math.Cos (_angleRad - Math.PI));
			p.AddPoint (x + 0.1f * dim * (float)Math.Sin (_angleRad - Math.PI / 2), y - 0.1f * dim * (float)Math.Cos (_angleRad - Math.PI / 2));
			p.AddPoint (x + 0.55f * dim * (float)Math.Sin (_angleRad), y - 0.55f * dim * (float)Math.Cos (_angleRad));
			p.AddPoint (x + 0.1f * dim * (float)Math.Sin (_angleRad + Math.PI / 2), y - 0.1f * dim * (float)Math.Cos (_angleRad + Math.PI / 2));

			g.FillPolygon (p);
		}

		void DrawCircle (IGraphics g, float x, float y, float r, float linewidth)
		{
			g.DrawOval (x-r + linewidth/2.0f, y-r + linewidth/2.0f, 2.0f * r - linewidth, 2.0f * r - linewidth, linewidth);
		}
	}
}
