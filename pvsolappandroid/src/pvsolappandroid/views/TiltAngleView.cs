/*
 * Tilt-angle picker: a touch sets the angle between the bottom edge and the line from the
 * bottom-left corner to the finger, clamped to 0..90. SetAngle redraws the TiltAngleGraphic and
 * notifies every listener.
 */
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using CrossGraphics;
using CrossGraphics.Android;
using Android.Util;
using System.Collections.Generic;
using PVSOLAppLib.Graphics;

namespace pvsolappandroid.views
{
    public class TiltAngleView : View, IViewAngle
    {
        List<OnAngleChangeListener> listeners = new List<OnAngleChangeListener>();

        public void setOnAngleChangeListener (OnAngleChangeListener listener) {
            listeners.Add (listener);
        }

        TiltAngleGraphic graphic = new TiltAngleGraphic ();

        public TiltAngleView (Context context, IAttributeSet attrs) : base (context, attrs)
        {
        }

        public TiltAngleView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
        {
        }

        public override void Draw (Canvas canvas)
        {
            base.Draw (canvas);
            var graphics = new AndroidGraphics (canvas);

            graphic.Width = this.Width;
            graphic.Height = this.Height;
            graphic.Draw (graphics);
        }

        public void SetAngle (int angle)
        {
            // Clamping example: 120 becomes 90 and -10 becomes 0; listeners receive the clamped
            // value.
            angle = System.Math.Max (System.Math.Min (angle, 90),0);
            graphic.Angle = angle;
            this.Invalidate ();

            foreach (OnAngleChangeListener listener in listeners)
                listener.OnAngleChange (angle);
        }

        public int GetAngle ()
        {
            return graphic.Angle;
        }

        public override bool OnTouchEvent (MotionEvent e)
        {
            float x = e.GetX ();
            // Flips y so height is measured up from the bottom edge; a touch 100 px right of and
            // 100 px above the bottom-left corner gives 45.
            float y = Height - e.GetY ();
            double ang = System.Math.Atan2 (y, x);
            double grad = ang / System.Math.PI * 180;
            // Touches left of the left edge give angles over 90 and end up at 90, and touches
            // below the bottom edge end up at 0.
            this.SetAngle (System.Convert.ToInt32 (grad));

            return true;
        }
    }
}
