/*
 * Helpers for Xamarin.Forms views: color conversion to and from SharpDepend colors, visibility and
 * absolute-position checks through the parent chain, platform-specific resource names, embedded
 * images, and font sizing from a view's height.
 */
using System;
using Xamarin.Forms;
using Color = SharpDepend.Datatypes.Color;
using ValraVo.Resources;
using System.IO;

namespace RaltaTo.Classes
{
    public static class XamarinFormsHelper
    {
        /// <summary>
        /// Channel fractions become bytes by multiplying by 255 and truncating; for example, 0.5
        /// gives 127, and converting back gives about 0.498, so a round trip may not be exact. Note
        /// the alpha-first argument order of the SharpDepend constructor.
        /// </summary>
        public static Color GetColor(Xamarin.Forms.Color color)
        {
            return new Color((byte)(color.A * 255), (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
        }

        public static Xamarin.Forms.Color GetColor(Color color)
        {
            return new Xamarin.Forms.Color(color.R / 255.0, color.G / 255.0, color.B / 255.0, color.A / 255.0);
        }

        /// <summary>
        /// A view counts as visible only if it and every VisualElement ancestor have IsVisible set;
        /// the walk stops at the first parent that is not a VisualElement.
        /// </summary>
        public static bool IsViewVisible(View view)
        {
            for (VisualElement element = view; element != null; element = element.Parent as VisualElement)
            {
                if (!element.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds each VisualElement ancestor's Bounds offset to the view's own bounds. For example,
        /// a view at (10, 5) inside a parent at (100, 50) yields (110, 55) with its size unchanged.
        /// </summary>
        public static Rectangle GetAbsoluteBounds(Xamarin.Forms.View view)
        {
            Rectangle res = view.Bounds;
            
                for (VisualElement element = view.Parent as VisualElement; element != null; element = element.Parent as VisualElement)
                {
                    res.X += element.Bounds.X;
                    res.Y += element.Bounds.Y;

                }

                return res;
        }

        /// <summary>
        /// Scales position and size alike, so a factor of 2 turns (110, 55, 20, 10) into (220, 110,
        /// 40, 20).
        /// </summary>
        public static Rectangle GetAbsoluteBounds(View view, double scalarFactor)
        {
            Rectangle rect = GetAbsoluteBounds(view);
            rect.X *= scalarFactor;
            rect.Y *= scalarFactor;
            rect.Width *= scalarFactor;
            rect.Height *= scalarFactor;
            return rect;
        }

        public static string R(string resource)
        {
            switch (Device.OS)
            {
                case TargetPlatform.Other:
                case TargetPlatform.iOS:
                case TargetPlatform.WinPhone:
                case TargetPlatform.Windows:
                    return resource;

                case TargetPlatform.Android:
                    // Drops the first 9 characters whether or not they are "Drawable/", so
                    // "Drawable/icon.png" becomes "icon.png", and a string shorter than 9
                    // characters throws ArgumentOutOfRangeException.
                    return resource.Substring("Drawable/".Length);

                default:
                    throw new NotSupportedException(Device.OS.ToString());
            }
        }

        public static ImageSource ResourceImage(string path)
        {
            // The stream factory runs each time the image source loads, so the resource is opened
            // lazily.
            return ImageSource.FromStream(() => { return EmbeddedResources.GetResource(path); });
        }

        public static void AutoTextSizeLabel(Label label)
        {
            AutoTextSizeLabel(label, 1.0);
        }

        public static void AutoTextSizeLabel(Label label, double multiply)
        {
            double FontSize = FontSizeMatchedFromView(label) * multiply;
            // Clamps to 1 so a view with no height or a negative height, or a tiny multiplier,
            // never produces a zero or negative font size.
            if (FontSize <= 1)
                FontSize = 1;

            label.FontSize = FontSize;
        }

        public static FileImageSource FileImage(string image)
        {
            return new FileImageSource() { File = R(image) };
        }

        public static double FontSizeMatchedFromView(View view)
        {
            // 70% of the current height; for example, height 40 gives 28.
            return view.Bounds.Height * 0.7;
        }
    }
}
