// Replacement of the CrossGraphics library (not served by NuGet), with only what the compass and
// tilt dials call. AndroidGraphics draws each call onto an Android Canvas.
using System;
using System.Collections.Generic;

namespace CrossGraphics
{
	public class Color
	{
		public int Red, Green, Blue, Alpha;

		public Color (int red, int green, int blue, int alpha = 255)
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}
	}

	public static class Colors
	{
		public static readonly Color Red = new Color (255, 0, 0);
		public static readonly Color White = new Color (255, 255, 255);
	}

	public class Polygon
	{
		internal List<float> Points = new List<float> ();

		public void AddPoint (float x, float y)
		{
			Points.Add (x);
			Points.Add (y);
		}
	}

	public interface IGraphics
	{
		void BeginEntity (object entity);
		void SetColor (Color c);
		void FillOval (float x, float y, float width, float height);
		void DrawOval (float x, float y, float width, float height, float w);
		void FillPolygon (Polygon poly);
		void DrawLine (float sx, float sy, float ex, float ey, float w);
		// Angles in radians, counterclockwise from the x axis as on paper (screen y points down).
		void DrawArc (float cx, float cy, float radius, float startAngle, float endAngle, float w);
	}
}

namespace CrossGraphics.Android
{
	using global::Android.Graphics;

	public class AndroidGraphics : IGraphics
	{
		Canvas canvas;
		Paint paint = new Paint { AntiAlias = true };

		public AndroidGraphics (Canvas canvas)
		{
			this.canvas = canvas;
		}

		public void BeginEntity (object entity)
		{
		}

		public void SetColor (CrossGraphics.Color c)
		{
			paint.Color = new global::Android.Graphics.Color (c.Red, c.Green, c.Blue, c.Alpha);
		}

		public void FillOval (float x, float y, float width, float height)
		{
			canvas.DrawOval (new RectF (x, y, x + width, y + height), Fill ());
		}

		public void DrawOval (float x, float y, float width, float height, float w)
		{
			canvas.DrawOval (new RectF (x, y, x + width, y + height), Stroke (w));
		}

		public void FillPolygon (Polygon poly)
		{
			var path = new Path ();
			path.MoveTo (poly.Points [0], poly.Points [1]);
			for (int i = 2; i < poly.Points.Count; i += 2)
				path.LineTo (poly.Points [i], poly.Points [i + 1]);
			path.Close ();
			canvas.DrawPath (path, Fill ());
		}

		public void DrawLine (float sx, float sy, float ex, float ey, float w)
		{
			canvas.DrawLine (sx, sy, ex, ey, Stroke (w));
		}

		// Android measures arc angles in degrees clockwise, so the counterclockwise arc runs
		// backwards from -endAngle.
		public void DrawArc (float cx, float cy, float radius, float startAngle, float endAngle, float w)
		{
			float deg = (float)(180 / Math.PI);
			canvas.DrawArc (new RectF (cx - radius, cy - radius, cx + radius, cy + radius), -endAngle * deg, (endAngle - startAngle) * deg, false, Stroke (w));
		}

		Paint Fill ()
		{
			paint.SetStyle (Paint.Style.Fill);
			return paint;
		}

		Paint Stroke (float w)
		{
			paint.SetStyle (Paint.Style.Stroke);
			paint.StrokeWidth = w;
			return paint;
		}
	}
}
