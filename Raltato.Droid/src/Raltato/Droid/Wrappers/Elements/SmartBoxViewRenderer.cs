/*
 * Turns touches on a plain Android view into down, up and leave calls on the SmartBoxView it
 * renders. Touch positions are converted from pixels to density-independent units and checked
 * against the element's bounds, but only on a down event. Every touch event is reported as
 * handled.
 */
using Android.Graphics;
using Android.Views;
using SharpDepend.Android;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RaltaTo.Wrappers.Elements;
using Rect = Android.Graphics.Rect;

[assembly: ExportRenderer(typeof(SmartBoxView), typeof(Raltato.Droid.Wrappers.Elements.SmartBoxViewRenderer))]

namespace Raltato.Droid.Wrappers.Elements
{
    public class SmartBoxViewRenderer : ViewRenderer<BoxView, Android.Views.View>
    {
        SmartBoxView mLast;
        SmartBoxView mLastMotion;

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            
            SetNativeControl(new Android.Views.View(Context));
            // The cast throws if the element is a BoxView that is not a SmartBoxView. A null new
            // element leaves mLast null, and touches are then ignored.
            mLast = (SmartBoxView)e.NewElement;
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            var smartView = mLast;

            if(smartView != null)
            {
                // Converts to the same units as Element.Bounds. For example, 300 px at density 2
                // becomes 150.
                var x = (int)(e.GetX() / Resources.DisplayMetrics.Density);
                var y = (int)(e.GetY() / Resources.DisplayMetrics.Density);

                switch(e.Action)
                {
                    case MotionEventActions.Down:

                        if (IsInside(x, y))
                        {
                            smartView.RaiseDown();
                            mLastMotion = smartView;
                        }

                        break;
                    case MotionEventActions.Move:

                        mLastMotion = smartView;
                        break;

                    case MotionEventActions.Up:

                        // Raised wherever the finger lifts, even outside the bounds or after a
                        // down that started outside them.
                        smartView.RaiseUp();
                        mLastMotion = null;
                        break;

                    case MotionEventActions.Cancel:

                        smartView.RaiseLeave();
                        mLastMotion = null;

                        break;
                }
            }

            // Returns true even when mLast is null or the action is not handled, so every event
            // dispatched here counts as consumed.
            return true;
        }

        bool IsInside(int x, int y)
        {
            // The edges count as inside. With a width of 100, x from 0 to 100 passes. A view whose
            // window is not visible never gets a down.
            if (x >= 0 &&
                x <= Element.Bounds.Width &&
                y >= 0 &&
                y <= Element.Bounds.Height && 
                Control.WindowVisibility == ViewStates.Visible)
            {
                return true;
            }

            return false;
        }

    }
}
