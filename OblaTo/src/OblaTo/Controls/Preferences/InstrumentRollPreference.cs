/*
 * Keeps four instrument roll colours as a preference: two backgrounds and two beat grid colours.
 * Each colour is held in a field and copied into a shared object on Classes.PreDefinedColors by
 * one of the four Set methods, so loading and the colour editors update both at the same moment.
 * Saving writes each colour as four byte properties, alpha, red, green and blue. Loading reads
 * them back with defaults and then calls the same setters. The edit tabs start from the fields and
 * report each pick straight to the setters.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.Preference;
using OblaTo.Controls.Preferences.ValueEdits;

namespace OblaTo.Controls.Preferences
{
    public class InstrumentRollPreference : BasePreferenceObject
    {
        /// <summary>
        /// Preview with no content, returned to the framework as it is.
        /// </summary>
        private class Preview : System.Windows.Controls.ContentControl, IPreferencePreview
        {
            public TElement GetElement<TElement>() where TElement : class
            {
                return this as TElement;
            }
        }

        /// <summary>
        /// Editor controls, which are set only between OnEditCreate and OnEditDisposed.
        /// </summary>
        private ColorEdit mBackground1Brush;
        private ColorEdit mBackground2Brush;
        private ColorEdit mBeatGrid1Brush;
        private ColorEdit mBeatGrid2Brush;

        /// <summary>
        /// Current colours: these are what OnSavePreference writes, and each Set method keeps them
        /// equal to the matching shared colour.
        /// </summary>
        private Color mBackground1Color;
        private Color mBackground2Color;
        private Color mGrid1Color;
        private Color mGrid2Color;

        public InstrumentRollPreference(IValraVoApplication application)
            : base("Instrument Roll", application)
        {

        }

        public override void OnSavePreference(SharpDepend.Storage.CustomNode node)
        {
            // Each key is a two-letter prefix (B1, B2, G1, G2) plus the channel letter, so a first
            // background of #FF102030 is stored as B1A=255, B1R=16, B1G=32, B1B=48;
            // OnLoadPreference must read the same keys.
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

        public override void OnLoadPreference(SharpDepend.Storage.CustomNode node)
        {
            // Each channel falls back on its own, so a missing key replaces only that channel;
            // with nothing stored, every colour loads as A=255, R=180, G=200, B=255, which is
            // fully opaque.
            byte b1a = node.GetPropertyValue<byte>("B1A", 255);
            byte b1r = node.GetPropertyValue<byte>("B1R", 180);
            byte b1g = node.GetPropertyValue<byte>("B1G", 200);
            byte b1b = node.GetPropertyValue<byte>("B1B", 255);

            byte b2a = node.GetPropertyValue<byte>("B2A", 255);
            byte b2r = node.GetPropertyValue<byte>("B2R", 180);
            byte b2g = node.GetPropertyValue<byte>("B2G", 200);
            byte b2b = node.GetPropertyValue<byte>("B2B", 255);

            byte g1a = node.GetPropertyValue<byte>("G1A", 255);
            byte g1r = node.GetPropertyValue<byte>("G1R", 180);
            byte g1g = node.GetPropertyValue<byte>("G1G", 200);
            byte g1b = node.GetPropertyValue<byte>("G1B", 255);

            byte g2a = node.GetPropertyValue<byte>("G2A", 255);
            byte g2r = node.GetPropertyValue<byte>("G2R", 180);
            byte g2g = node.GetPropertyValue<byte>("G2G", 200);
            byte g2b = node.GetPropertyValue<byte>("G2B", 255);

            // Loading goes through the setters rather than the fields, so the loaded colours also
            // reach the shared PreDefinedColors objects.
            SetBackground1(Color.FromArgb(b1a, b1r, b1g, b1b));
            SetBackground2(Color.FromArgb(b2a, b2r, b2g, b2b));
            SetGridColor1(Color.FromArgb(g1a, g1r, g1g, g1b));
            SetGridColor2(Color.FromArgb(g2a, g2r, g2g, g2b));
        }

        protected override IPreferencePreview OnPreviewCreate()
        {
            return new InstrumentRollPreference.Preview();
        }

        protected override void OnPreviewDisposed()
        {

        }

        protected override void OnEditCreate(List<IPreferenceValueEdit> tabs)
        {
            mBackground1Brush = new ColorEdit();
            // The picker starts on the current colour, and OnColorChanged is wired to the setter,
            // so each pick is applied to the field and the shared colour at once with no separate
            // apply step.
            mBackground1Brush.ColorPick.SelectedColor = mBackground1Color;
            mBackground1Brush.OnColorChanged += SetBackground1;
            mBackground1Brush.EditName = "Background color 1";
            tabs.Add(mBackground1Brush);

            mBackground2Brush = new ColorEdit();
            mBackground2Brush.ColorPick.SelectedColor = mBackground2Color;
            mBackground2Brush.OnColorChanged += SetBackground2;
            mBackground2Brush.EditName = "Background color 2";
            tabs.Add(mBackground2Brush);

            mBeatGrid1Brush = new ColorEdit();
            mBeatGrid1Brush.ColorPick.SelectedColor = mGrid1Color;
            mBeatGrid1Brush.OnColorChanged += SetGridColor1;
            mBeatGrid1Brush.EditName = "Grid color 1";
            tabs.Add(mBeatGrid1Brush);

            mBeatGrid2Brush = new ColorEdit();
            mBeatGrid2Brush.ColorPick.SelectedColor = mGrid2Color;
            mBeatGrid2Brush.OnColorChanged += SetGridColor2;
            mBeatGrid2Brush.EditName = "Grid color 2";
            tabs.Add(mBeatGrid2Brush);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> tabs)
        {
            mBackground1Brush.OnColorChanged -= SetBackground1;
            mBackground1Brush = null;

            mBackground2Brush.OnColorChanged -= SetBackground2;
            mBackground2Brush = null;
        }

        /// <summary>
        /// Sets the field and the shared object together, so a later save stores the colour that
        /// was just applied.
        /// </summary>
        private void SetBackground1(Color color)
        {
            mBackground1Color = color;
            Classes.PreDefinedColors.InstrumentRollBackground1Color.Color = color;
        }

        private void SetBackground2(Color color)
        {
            mBackground2Color = color;
            Classes.PreDefinedColors.InstrumentRollBackground2Color.Color = color;
        }

        /// <summary>
        /// Works the same way for the beat grid colours: a field for saving and a shared object on
        /// PreDefinedColors.
        /// </summary>
        private void SetGridColor1(Color color)
        {
            mGrid1Color = color;
            Classes.PreDefinedColors.InstrumentRollBeatGrid1Color.Color = color;
        }

        private void SetGridColor2(Color color)
        {
            mGrid2Color = color;
            Classes.PreDefinedColors.InstrumentRollBeatGrid2Color.Color = color;
        }
    }
}
