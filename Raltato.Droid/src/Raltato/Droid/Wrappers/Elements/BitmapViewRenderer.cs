/*
 * Hosts a plain Android view inside a LinearLayout and draws a shared int pixel array. When the
 * element's resolution changes, the renderer allocates a new width × height array and gives the
 * same reference to both the element and the view, so pixels the element writes appear on the next
 * draw. Each CallRender invalidates the view, and the view's OnDraw copies the array to the
 * canvas.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using RaltaTo.Wrappers.Elements;
using Android.Views;
using SharpDepend;
using SharpDepend.Android;
using Android.Widget;
using SharpDepend.XamarinForms.Controls;
using System.Runtime.CompilerServices;
using Manager = SharpDepend.Android.Manager;

[assembly: ExportRenderer(typeof(BitmapView), typeof(Raltato.Droid.Wrappers.Elements.BitmapViewRenderer))]

namespace Raltato.Droid.Wrappers.Elements
{
    public class BitmapViewRenderer : ViewRenderer<BitmapView, LinearLayout>
    {
        /// <summary>
        /// Created again each time a non-null element arrives, together with a new LinearLayout.
        /// </summary>
        private Apa surface;

        public BitmapViewRenderer()
        {
        }



        protected override void OnElementChanged(ElementChangedEventArgs<BitmapView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;

            //Set up native control
            surface = new Apa(Manager.Context);
            // If you need to configure the control use the native control member to do so
            var ll = new LinearLayout(Manager.Context);
            SetNativeControl(ll);
            ll.AddView(surface);

            Element.CallRender += Model_CallRender;
            Element.ResolutionChanged += Element_ResolutionChanged;
            // Runs once now so a buffer exists before any resolution event fires; this only works
            // because the surface was created above, since the handler does nothing while it is
            // null.
            Element_ResolutionChanged();
        }

        private void Element_ResolutionChanged()
        {
            if (surface != null && Element != null)
            {
                var width = Element.RenderWidth;
                var height = Element.RenderHeight;

                // For example, 320 × 240 gives 76,800 ints. The old array is dropped, so anything
                // still holding it draws nothing new.
                Element.BitmapArray = new int[width * height];

                surface.Pixels = Element.BitmapArray;
                surface.RenderWidth = width;
                surface.RenderHeight = height;
            }
        }

        private void Model_CallRender()
        {
            if (Element != null && Element.BitmapArray != null)
            {
                surface.Invalidate();

            }
        }

        class Apa : Android.Views.View
        {
            Paint paint = new Paint();
            public int[] Pixels;

            public int RenderWidth;

            public int RenderHeight;

            public Apa(Context context) : base(context)
            { }

            protected override void OnDraw(Canvas canvas)
            {
                if (Pixels != null)
                {



                    // Offset 0 and a stride equal to RenderWidth read the rows back to back from
                    // the first int; true makes the alpha byte of each int count.
                    canvas.DrawBitmap(Pixels, 0, RenderWidth, 0, 0, RenderWidth, RenderHeight, true, paint);
                }

                base.OnDraw(canvas);
            }

        }
    }
}
