/*
 * Renders a Xamarin.Forms NativeView on Android by hosting the element's Android view inside a
 * single LinearLayoutEx container that fills its parent. OnElementChanged creates that container
 * once, moves the element's native view into it and subscribes to the element's view-change event,
 * which later swaps the hosted child. Each size change of the container is stored and raised on
 * the element, so a newly attached element is told the last known size straight away.
 */
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using SharpDepend.XamarinForms.Controls;
using Android.Widget;
using ScrollView = Android.Widget.ScrollView;

[assembly: Xamarin.Forms.ExportRenderer(typeof(NativeView), typeof(SharpDepend.Android.NativeViewPlaceholder))]

namespace SharpDepend.Android
{
    class NativeViewPlaceholder : ViewRenderer<NativeView, LinearLayoutEx>
    {
        /// <summary>
        /// The Android view now hosted in the container, replaced whenever the element reports a
        /// new native view.
        /// </summary>
        private global::Android.Views.View mLastChangedNativeControl = null;
        /// <summary>
        /// Last size reported by the container, zero until the first size change, which is why a
        /// new element is told the size only once the width is positive.
        /// </summary>
        private double mLastWidth = 0;
        private double mLastHeight = 0;
        private LinearLayoutEx mLastLinear;

        protected override void OnElementChanged(ElementChangedEventArgs<NativeView> e)
        {
            base.OnElementChanged(e);

            if (mLastLinear == null) {
                mLastLinear = new LinearLayoutEx(global::Xamarin.Forms.Forms.Context);
                SetNativeControl(mLastLinear);
            }

            if (Control != null)
            {
                mLastChangedNativeControl = null;

                if (e.NewElement != null)
                {
                    mLastChangedNativeControl = (global::Android.Views.View)e.NewElement.NativeControl;
                    e.NewElement.OnNativeViewChanged += NewElement_OnNativeViewChanged;

                    if (e.NewElement != null && mLastWidth > 0)
                    {
                        e.NewElement.RaiseOnNativeSizeChanged(mLastWidth, mLastHeight);
                    }
                }
                Control.RemoveAllViews();

                Element.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                Element.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;

                Control._OnSizeChanged += placeholder_SizeChanged;
                Control.LayoutParameters = new global::Android.Views.ViewGroup.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.MatchParent, global::Android.Views.ViewGroup.LayoutParams.MatchParent);

                if (mLastChangedNativeControl != null)
                {
                    if (mLastLinear != null)
                    {
                        mLastLinear.RemoveAllViews();
                    }

                    // An Android view can have only one parent, so it is detached from wherever it
                    // sits before AddView.
                    mLastChangedNativeControl.RemoveFromParent();
                    Control.AddView(mLastChangedNativeControl);
                }

                if (e.OldElement != null)
                {
                    // Unsubscribing the old element stops view swaps coming from an element that
                    // this renderer no longer shows.
                    e.OldElement.OnNativeViewChanged -= NewElement_OnNativeViewChanged;
                }
            }
        }

        private void placeholder_SizeChanged(int width, int height)
        {
            if (Element != null)
            {
                mLastWidth = width;
                mLastHeight = height;
                Element.RaiseOnNativeSizeChanged(width, height);
            }
        }

        private void NewElement_OnNativeViewChanged()
        {
            mLastChangedNativeControl = (global::Android.Views.View)Element.NativeControl;
            Control.RemoveAllViews();
            mLastChangedNativeControl.RemoveFromParent();
            Control.AddView(mLastChangedNativeControl);
        }
    }
}
