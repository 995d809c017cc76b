// Stand-in for the Android platform (Mono for Android): Android.Graphics, with only what
// AndroidGraphics and the map's marker call. The Canvas records each shape drawn on it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android.Graphics
{
	public struct Color
	{
		public byte R, G, B, A;

		public Color (int r, int g, int b, int a)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public override string ToString ()
		{
			return string.Format ("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}

	public class Paint : Java.Lang.Object
	{
		public enum Style { Fill, Stroke }

		internal Style PaintStyle;

		public Color Color { get; set; }
		public float StrokeWidth { get; set; }
		public bool AntiAlias { get; set; }

		public void SetStyle (Style style)
		{
			PaintStyle = style;
		}

		public override string ToString ()
		{
			return (PaintStyle == Style.Fill ? "fill " : "stroke " + Canvas.F (StrokeWidth) + " ") + Color;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;

		public RectF (float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public override string ToString ()
		{
			return Canvas.F (Left, Top, Right, Bottom);
		}
	}

	public class Path : Java.Lang.Object
	{
		internal List<float> Points = new List<float> ();
		internal bool Closed;

		public void MoveTo (float x, float y)
		{
			// Clearing drops the earlier contours, whereas on Android MoveTo starts a new contour
			// and keeps the old ones.
			Points.Clear ();
			LineTo (x, y);
		}

		public void LineTo (float x, float y)
		{
			Points.Add (x);
			Points.Add (y);
		}

		public void Close ()
		{
			Closed = true;
		}
	}

	public class Canvas : Java.Lang.Object
	{
		/// <summary>
		/// Nothing is rendered: each call only appends a text line, whereas Android's Canvas draws
		/// pixels.
		/// </summary>
		internal List<string> Drawn = new List<string> ();

		internal static string F (params float[] values)
		{
			return string.Join (" ", values.Select (v => v.ToString ("0.#", CultureInfo.InvariantCulture)));
		}

		public void DrawOval (RectF oval, Paint paint)
		{
			Drawn.Add ("oval " + paint + " " + oval);
		}

		public void DrawPath (Path path, Paint paint)
		{
			Drawn.Add ((path.Closed ? "polygon " : "path ") + paint + " " + F (path.Points.ToArray ()));
		}

		public void DrawLine (float startX, float startY, float stopX, float stopY, Paint paint)
		{
			Drawn.Add ("line " + paint + " " + F (startX, startY, stopX, stopY));
		}

		public void DrawArc (RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
		{
			Drawn.Add ("arc " + paint + " " + oval + " from " + F (startAngle) + " sweep " + F (sweepAngle));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal string Name;
	}
}
