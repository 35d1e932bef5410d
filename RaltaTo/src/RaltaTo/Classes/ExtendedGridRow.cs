/*
 * Grid row base class that tints its background from its selection and highlight state and keeps
 * registered buttons tinted to match. Subclasses register buttons with AddButtonToAutoColoring,
 * then call RefreshAutoColoring to snapshot each button's current colour as its base. After that,
 * every change to Highlight or Selected recomputes the row colour and re-tints each snapshotted
 * button from its base colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Xamarin.Forms;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Classes
{
    class ExtendedGridRow : Grid
    {
        private Color mOriginalBackground;
        private bool mHighlight;
        private bool mSelected;
        private List<ZButton> mButtons = new List<ZButton>();
        private List<Color> mButtonColors = new List<Color>();

        public ExtendedGridRow()
        {
            this.mOriginalBackground = Color.Black;
        }


        public bool Highlight
        {
            get
            {
                return mHighlight;
            }
            set
            {
                mHighlight = value;
                this.UpdateColors();
            }
        }

        public bool Selected
        {
            get
            {
                return mSelected;
            }
            internal set
            {
                mSelected = value;
                this.UpdateColors();
            }
        }



        /// <summary>
        /// Selected takes precedence over Highlight; having both only raises the blue tint's alpha
        /// from 200 to 230.
        /// </summary>
        private void UpdateColors()
        {
            if (mSelected && mHighlight)
            {
                this.BackgroundColor = Color.FromRgba(111, 150, 255, 230);
            }
            else if (mSelected)
            {
                this.BackgroundColor = Color.FromRgba(111, 150, 255, 200);
            }
            else if (mHighlight)
            {
                this.BackgroundColor = Color.FromRgba(111, 111, 111, 100);
            }
            else
            {
                this.BackgroundColor = mOriginalBackground;
            }

            // Bounded by the snapshot count, so buttons added after the last RefreshAutoColoring
            // are not re-tinted until it runs again.
            for (int i = 0; i < mButtonColors.Count; i++)
                UpdateButtonColors(mButtons[i], mButtonColors[i]);
        }

        protected void AddButtonToAutoColoring(ZButton button)
        {
            this.mButtons.Add(button);
        }

        protected void RefreshAutoColoring()
        {
            // Snapshots current button colours as bases; calling this again takes the already
            // tinted colours as the new bases.
            mButtonColors.Clear();
            foreach (var button in mButtons)
            {
                mButtonColors.Add(button.ZBackgroundColor);
                UpdateButtonColors(button, button.ZBackgroundColor);
            }

        }

        /// <summary>
        /// Adds 30% of each row channel to the button's base, clamped to 1. Example: selected row
        /// blue (111,150,255) is about (0.435,0.588,1.0); base grey 0.2 gives red 0.33, green 0.38,
        /// blue 0.5. The result is opaque.
        /// </summary>
        private void UpdateButtonColors(ZButton button, Color originalButtonColor)
        {
            double red = Math.Min(1.0, this.BackgroundColor.R * 0.3 + originalButtonColor.R);
            double green = Math.Min(1.0, this.BackgroundColor.G * 0.3 + originalButtonColor.G);
            double blue = Math.Min(1.0, this.BackgroundColor.B * 0.3 + originalButtonColor.B);
            button.ZBackgroundColor = new Color(red, green, blue);
        }
    }
}
