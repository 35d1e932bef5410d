/*
 * Keeps four track-area colours, two backgrounds and two beat-grid colours, as one preference
 * group. Each colour is saved as four byte properties under its own key prefix (B1, B2, G1, G2)
 * and restored on load with the same per-channel defaults. Loading and the four colour edits all
 * go through one setter per colour. Each setter stores the value for saving and writes it to the
 * matching PreDefinedColors entry. Edits are created in OnEditCreate and start from the colours
 * currently held.
 */
using SharpDepend.Storage;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using OblaTo.Classes;
using OblaTo.Controls.Preferences.ValueEdits;
using ValraVo;
using ValraVo.Preference;

namespace OblaTo.Controls.Preferences
{
    public class TrackArea : BasePreferenceObject
    {
        private class Preview : ContentControl, IPreferencePreview
        {
            public TElement GetElement<TElement>() where TElement : class
            {
                return (TElement)(object)this;
            }
        }

        /// <summary>
        /// Colour edits created in OnEditCreate, one for each colour field below.
        /// </summary>
        ColorEdit mBackground1Brush;
        ColorEdit mBackground2Brush;
        ColorEdit mBeatGrid1Brush;
        ColorEdit mBeatGrid2Brush;

        /// <summary>
        /// Colours last applied through the Set methods; OnSavePreference writes these.
        /// </summary>
        Color mBackground1Color;
        Color mBackground2Color;
        Color mGrid1Color;
        Color mGrid2Color;

        public TrackArea(IValraVoApplication application) : base("Track Area", application) { }

        public override void OnSavePreference(CustomNode node)
        {
            // Key prefixes pair with fields: B1 and B2 for the backgrounds, G1 and G2 for the
            // grid. Each key must match OnLoadPreference, or the value reverts to its default.
            node.AddProperty("B1A", mBackground1Color.A);
            node.AddProperty("B1R", mBackground1Color.R);
            node.AddProperty("B1G", mBackground1Color.G);
            node.AddProperty("B1B", mBackground1Color.B);

            node.AddProperty("B2A", mBackground2Color.A);
            node.AddProperty("B2R", mBackground2Color.R);
            node.AddProperty("B2G", mBackground2Color.G);
            node.AddProperty("B2B", mBackground2Color.B);

            node.AddProperty("G1A", mGrid1Color.A);
            node.AddProperty("G1R", mGrid1Color.R);
            node.AddProperty("G1G", mGrid1Color.G);
            node.AddProperty("G1B", mGrid1Color.B);

            node.AddProperty("G2A", mGrid2Color.A);
            node.AddProperty("G2R", mGrid2Color.R);
            node.AddProperty("G2G", mGrid2Color.G);
            node.AddProperty("G2B", mGrid2Color.B);
        }

        public override void OnLoadPreference(CustomNode node)
        {
            // Every channel of every colour defaults independently, so an empty node gives all
            // four colours A=255, R=180, G=200, B=255.
            var b1a = node.GetPropertyValue<byte>("B1A", 255);
            var b1r = node.GetPropertyValue<byte>("B1R", 180);
            var b1g = node.GetPropertyValue<byte>("B1G", 200);
            var b1b = node.GetPropertyValue<byte>("B1B", 255);

            var b2a = node.GetPropertyValue<byte>("B2A", 255);
            var b2r = node.GetPropertyValue<byte>("B2R", 180);
            var b2g = node.GetPropertyValue<byte>("B2G", 200);
            var b2b = node.GetPropertyValue<byte>("B2B", 255);

            var g1a = node.GetPropertyValue<byte>("G1A", 255);
            var g1r = node.GetPropertyValue<byte>("G1R", 180);
            var g1g = node.GetPropertyValue<byte>("G1G", 200);
            var g1b = node.GetPropertyValue<byte>("G1B", 255);

            var g2a = node.GetPropertyValue<byte>("G2A", 255);
            var g2r = node.GetPropertyValue<byte>("G2R", 180);
            var g2g = node.GetPropertyValue<byte>("G2G", 200);
            var g2b = node.GetPropertyValue<byte>("G2B", 255);

            // All sixteen channels are read before any colour is applied, then the colours are
            // applied in the order background 1, background 2, grid 1, grid 2.
            SetBackground1(Color.FromArgb(b1a, b1r, b1g, b1b));
            SetBackground2(Color.FromArgb(b2a, b2r, b2g, b2b));
            SetGridColor1(Color.FromArgb(g1a, g1r, g1g, g1b));
            SetGridColor2(Color.FromArgb(g2a, g2r, g2g, g2b));
        }

        protected override IPreferencePreview OnPreviewCreate()
        {
            return new Preview();
        }

        protected override void OnPreviewDisposed()
        {
        }

        protected override void OnEditCreate(List<IPreferenceValueEdit> tabs)
        {
            // Each edit is seeded with its current colour, subscribed to its setter through
            // OnColorChanged, named and added; list order is background 1, background 2, grid 1,
            // grid 2.
            mBackground1Brush = new ValueEdits.ColorEdit();
            mBackground1Brush.ColorPick.SelectedColor = mBackground1Color;
            mBackground1Brush.OnColorChanged += SetBackground1;
            mBackground1Brush.EditName = "Background color 1";
            tabs.Add(mBackground1Brush);

            mBackground2Brush = new ValueEdits.ColorEdit();
            mBackground2Brush.ColorPick.SelectedColor = mBackground2Color;
            mBackground2Brush.OnColorChanged += SetBackground2;
            mBackground2Brush.EditName = "Background color 2";
            tabs.Add(mBackground2Brush);

            mBeatGrid1Brush = new ValueEdits.ColorEdit();
            mBeatGrid1Brush.ColorPick.SelectedColor = mGrid1Color;
            mBeatGrid1Brush.OnColorChanged += SetGridColor1;
            mBeatGrid1Brush.EditName = "Grid color 1";
            tabs.Add(mBeatGrid1Brush);

            mBeatGrid2Brush = new ValueEdits.ColorEdit();
            mBeatGrid2Brush.ColorPick.SelectedColor = mGrid2Color;
            mBeatGrid2Brush.OnColorChanged += SetGridColor2;
            mBeatGrid2Brush.EditName = "Grid color 2";
            tabs.Add(mBeatGrid2Brush);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> tabs)
        {
            // Detach each background edit's handler before dropping the reference, so later picks
            // in it stop changing the shared colour.
            mBackground1Brush.OnColorChanged -= SetBackground1;
            mBackground1Brush = null;

            mBackground2Brush.OnColorChanged -= SetBackground2;
            mBackground2Brush = null;
        }

        /// <summary>
        /// Store the colour for saving, then publish it to PreDefinedColors; the other three
        /// setters follow the same two steps for their own field and entry.
        /// </summary>
        void SetBackground1(Color color)
        {
            mBackground1Color = color;
            PreDefinedColors.TrackAreaBackground1Color.Color = color;
        }
        void SetBackground2(Color color)
        {
            mBackground2Color = color;
            PreDefinedColors.TrackAreaBackground2Color.Color = color;
        }
        void SetGridColor1(Color color)
        {
            mGrid1Color = color;
            PreDefinedColors.TrackAreaBeatGrid1Color.Color = color;
        }
        void SetGridColor2(Color color)
        {
            mGrid2Color = color;
            PreDefinedColors.TrackAreaBeatGrid2Color.Color = color;
        }
    }
}
