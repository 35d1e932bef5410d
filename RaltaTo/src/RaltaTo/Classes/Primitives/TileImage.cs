/*
 * Fills a grid of tileX columns by tileY rows with one stretched Image per cell, with no spacing
 * between cells. Setting Source or IsOpaque forwards the value to every image, so one picture
 * repeats across all cells.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    public class TileImage : Grid
    {
        bool mIsOpaque;
        ImageSource mSource;
        List<Image> mImages;
        public TileImage(int tileX, int tileY)
        {
            mImages = new List<Image>();
            RowSpacing = 0;
            ColumnSpacing = 0;
            // Counts down so that each (column, row) pair gets its own image; tileX 3 and tileY 2
            // create six images.
            for (int i = tileX - 1; i >= 0; i--)
                for (int j = tileY - 1; j >= 0; j--)
                {
                    var img = new Image() { Aspect = Aspect.Fill };
                    Grid.SetRow(img, j);
                    Grid.SetColumn(img, i);

                    mImages.Add(img);

                    this.Children.Add(img);
                }

            // Pre-decrement adds exactly tileX equal star columns: 3 yields passes at 2, 1 and 0,
            // then stops at -1, while 0 adds none.
            while (--tileX != -1)
            {
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) });
            }

            while (--tileY != -1)
            {
                RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100, GridUnitType.Star) });

            }
        }
        public bool IsOpaque
        {
            get
            {
                return mIsOpaque;
            }
            set
            {
                mIsOpaque = value;
                foreach (var img in mImages)
                    img.IsOpaque = value;
            }
        }

        public ImageSource Source
        {
            get
            {
                return mSource;
            }
            set
            {
                mSource = value;
                foreach (var img in mImages)
                    img.Source = value;
            }
        }
    }
}
