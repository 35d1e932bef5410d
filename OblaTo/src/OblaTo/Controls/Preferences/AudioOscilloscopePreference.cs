/*
 * Keeps the oscilloscope's line and background colours as a preference. Each colour is saved as
 * four byte channels in a storage node and loaded back with defaults for missing keys. Loading and
 * the two colour edits both go through the same setters, which update the fields and the shared
 * predefined brushes together. OnLoadPreference should run before OnEditCreate so the pickers open
 * on the loaded colours.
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
    public class AudioOscilloscopePreference : BasePreferenceObject
    {
        /// <summary>
        /// GetElement casts the control itself with "as", so asking for a type it isn't gives null.
        /// </summary>
        private class Preview : System.Windows.Controls.ContentControl, IPreferencePreview
        {
            public TElement GetElement<TElement>() where TElement : class
            {
                return this as TElement;
            }
        }

        /// <summary>
        /// These exist only between OnEditCreate and the matching dispose call.
        /// </summary>
        private ColorEdit mEditLineColor;
        private ColorEdit mEditBackgroundColor;

        /// <summary>
        /// Saving reads these fields, not the shared brushes.
        /// </summary>
        private Color mLineColor;
        private Color mBackgroundColor;

        public AudioOscilloscopePreference(IValraVoApplication application)
            : base("Oscilloscope", application)
        {

        }

        /// <summary>
        /// Each channel is saved as its own byte property; the keys must match those read in
        /// OnLoadPreference.
        /// </summary>
        public override void OnSavePreference(SharpDepend.Storage.CustomNode node)
        {
            // For example, opaque white writes LA, LR, LG and LB all as 255.
            node.AddProperty("LA", mLineColor.A);
            node.AddProperty("LR", mLineColor.R);
            node.AddProperty("LG", mLineColor.G);
            node.AddProperty("LB", mLineColor.B);

            node.AddProperty("BA", mBackgroundColor.A);
            node.AddProperty("BR", mBackgroundColor.R);
            node.AddProperty("BG", mBackgroundColor.G);
            node.AddProperty("BB", mBackgroundColor.B);
        }

        public override void OnLoadPreference(SharpDepend.Storage.CustomNode node)
        {
            // Missing keys fall back to defaults; the line defaults to (255, 180, 200, 255) and
            // the background to the predefined background colour.
            byte la = node.GetPropertyValue<byte>("LA", 255);
            byte lr = node.GetPropertyValue<byte>("LR", 180);
            byte lg = node.GetPropertyValue<byte>("LG", 200);
            byte lb = node.GetPropertyValue<byte>("LB", 255);

            // The fallback is whatever the shared brush holds when loading runs.
            Color defaultBackground = Classes.PreDefinedColors.OscilloscopeBackgroundColor.Color;
            byte ba = node.GetPropertyValue<byte>("BA", defaultBackground.A);
            byte br = node.GetPropertyValue<byte>("BR", defaultBackground.R);
            byte bg = node.GetPropertyValue<byte>("BG", defaultBackground.G);
            byte bb = node.GetPropertyValue<byte>("BB", defaultBackground.B);

            // Going through the setters also pushes the loaded colours into the shared brushes,
            // not just the fields.
            SetLineColor(Color.FromArgb(la, lr, lg, lb));
            SetBackground(Color.FromArgb(ba, br, bg, bb));
        }

        protected override IPreferencePreview OnPreviewCreate()
        {
            // Each call builds a new, empty preview control.
            return new AudioOscilloscopePreference.Preview();
        }

        protected override void OnPreviewDisposed()
        {

        }

        protected override void OnEditCreate(List<IPreferenceValueEdit> tabs)
        {
            mEditBackgroundColor = new ColorEdit();
            // The picker starts from the current field value, so it shows the loaded colour only
            // if loading has already run.
            mEditBackgroundColor.ColorPick.SelectedColor = mBackgroundColor;
            // Every pick goes straight to the setter, so the shared brush changes as the user
            // edits.
            mEditBackgroundColor.OnColorChanged += SetBackground;
            mEditBackgroundColor.EditName = "Background color";
            // The tabs are added in this order: background first, then line.
            tabs.Add(mEditBackgroundColor);

            mEditLineColor = new ColorEdit();
            mEditLineColor.ColorPick.SelectedColor = mLineColor;
            mEditLineColor.OnColorChanged += SetLineColor;
            mEditLineColor.EditName = "Line color";
            tabs.Add(mEditLineColor);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> tabs)
        {
            // Only the edit wired to SetLineColor is unsubscribed here.
            mEditLineColor.OnColorChanged -= SetLineColor;
            // Dropping the reference lets the next OnEditCreate assign a fresh edit.
            mEditLineColor = null;
        }

        private void SetBackground(Color color)
        {
            mBackgroundColor = color;
            // The brush is updated together with the field, so anything drawing with it shows the
            // new colour.
            Classes.PreDefinedColors.OscilloscopeBackgroundColor.Color = color;
        }

        private void SetLineColor(Color color)
        {
            mLineColor = color;
            // The same pattern as SetBackground, applied to the line brush.
            Classes.PreDefinedColors.OscilloscopeLineColor.Color = color;
        }
    }
}
