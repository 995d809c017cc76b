/*
 * Interactive compass dial: a CompassGraphic is drawn to fill the view, and a touch becomes a
 * bearing in degrees clockwise from the top. SetAngle stores the bearing, requests a redraw and
 * tells every registered listener.
 */
using Android.App;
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
    class CompassView : View, IViewAngle
    {
        Context context;
        CompassGraphic _compass = new CompassGraphic ();

        /// <summary>
        /// Listeners are only ever appended, so one registered twice is called twice.
        /// </summary>
        List<OnAngleChangeListener> listeners = new List<OnAngleChangeListener>();

        public void setOnAngleChangeListener (OnAngleChangeListener listener) {
            listeners.Add (listener);
        }

        public CompassView (Context context, IAttributeSet attrs) : base (context, attrs)
        {
            this.context = context;
        }

        public CompassView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
        {
            this.context = context;
        }

        public override void Draw (Canvas canvas)
        {
            base.Draw (canvas);
            var graphics = new AndroidGraphics (canvas);

            _compass.Width = this.Width;
            _compass.Height = this.Height;
            _compass.Draw (graphics);
        }

        public void SetAngle (int angle)
        {
            _compass.Angle = angle;
            this.Invalidate ();

            foreach (OnAngleChangeListener listener in listeners)
                listener.OnAngleChange (angle);
        }

        public int GetAngle ()
        {
            return _compass.Angle;
        }

        public override bool OnTouchEvent (MotionEvent e)
        {
            // Maps the touch into -1..1 on both axes, with y flipped so that upward is positive.
            float y = -(2.0f / Height * e.GetY () - 1.0f);
            float x = 2.0f / Width * e.GetX () - 1.0f;
            // Swapping the Atan2 arguments measures clockwise from straight up: mid-right gives
            // 90, and mid-left gives -90, which is raised to 270 below.
            double ang = System.Math.Atan2 (x, y);

            if (ang < 0)
                ang += 2.0 * System.Math.PI;

            double grad = ang / System.Math.PI * 180;
            // Convert.ToInt32 rounds, so a touch just left of straight up can yield 360.
            this.SetAngle (System.Convert.ToInt32 (grad));

            return true;
        }
    }
}
