/*
 * ViewFlipper that handles an IllegalArgumentException from the base class when it is detached
 * from the window by stopping the flipping, so the exception does not propagate.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Widget;

using Java.Lang;

namespace pvsolappandroid
{
	class ZendevanViewFlipper : ViewFlipper {
		public ZendevanViewFlipper(Context context) : base(context) {
		}
		
		public ZendevanViewFlipper(Context context, IAttributeSet attrs) : base(context, attrs) {
		}
		
		public ZendevanViewFlipper(IntPtr javaRef, Android.Runtime.JniHandleOwnership transfer) : base(javaRef, transfer) {
		}
		
		protected override void OnDetachedFromWindow() {
			try {
				base.OnDetachedFromWindow();
			} catch (IllegalArgumentException) {
				StopFlipping();
			}
		}
	}
}
