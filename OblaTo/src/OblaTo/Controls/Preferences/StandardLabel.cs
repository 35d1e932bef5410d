/*
 * Sets the foreground colour of text application-wide as a preference. It replaces the implicit
 * TextBlock style in the application resources with one holding a single Foreground setter. The
 * colour is saved as four byte properties and restored on load. Loading and the colour edit's
 * change handler both call SetForeground. The preview shows a Label with sample text and is held
 * between OnPreviewCreate and OnPreviewDisposed.
 */
using SharpDepend.Storage;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OblaTo.Controls.Preferences.ValueEdits;
using ValraVo;
using ValraVo.Preference;

namespace OblaTo.Controls.Preferences
{
    public class StandardLabel : BasePreferenceObject
    {
        private class Preview : ContentControl, IPreferencePreview
        {
            private Label label;
            private IValraVoApplication Application;

            public Preview(IValraVoApplication application)
            {
                this.Application = application;

                this.label = new Label();
                label.Content = "Standard label text.";
                AddChild(label);
            }
            public TElement GetElement<TElement>() where TElement : class
            {
                return (TElement)(object)this;
            }
        }

        private Preview mPreview;
        private ColorEdit mEdit;
        Color mForeground;

        public StandardLabel(IValraVoApplication application) : base("StandardLabel", application) { }



        public override void OnSavePreference(CustomNode node)
        {
            node.AddProperty("A", mForeground.A);
            node.AddProperty("R", mForeground.R);
            node.AddProperty("G", mForeground.G);
            node.AddProperty("B", mForeground.B);
        }

        public override void OnLoadPreference(CustomNode node)
        {
            // Absent keys fall back per channel to A=255, R=180, G=200, B=255.
            var a = node.GetPropertyValue<byte>("A", 255);
            var r = node.GetPropertyValue<byte>("R", 180);
            var g = node.GetPropertyValue<byte>("G", 200);
            var b = node.GetPropertyValue<byte>("B", 255);

            SetForeground(a, r, g, b);
        }

        /// <summary>
        /// The event carries no value, so the whole colour is read back from the picker.
        /// </summary>
        private void mEdit_OnValueChanged()
        {
            var value = mEdit.ColorPick.SelectedColor;
            SetForeground(value.A, value.R, value.G, value.B);
        }
        void SetForeground(byte a, byte r, byte g, byte b)
        {
            mForeground = Color.FromArgb(a, r, g, b);
            var app = Application.GetNativeApplication<App>();
            // A fresh style is built on each call, so any other setters held by a previous
            // TextBlock style are dropped.
            var labelStyle = new Style() { TargetType = typeof(TextBlock) };
            labelStyle.Setters.Add(new System.Windows.Setter()
            {
                Property = TextBlock.ForegroundProperty,
                Value = new SolidColorBrush(Color.FromArgb(a, r, g, b))
            });

            // Remove does nothing when the key is absent, and clearing the key first keeps Add
            // from throwing on a duplicate.
            app.Resources.Remove(typeof(TextBlock));
            app.Resources.Add(typeof(TextBlock), labelStyle);
        }

        protected override IPreferencePreview OnPreviewCreate()
        {
            mPreview = new Preview(Application);
            return mPreview;
        }

        protected override void OnPreviewDisposed()
        {
            mPreview = null;
        }
        protected override void OnEditCreate(List<IPreferenceValueEdit> edits)
        {
            mEdit = new ColorEdit();
            mEdit.ColorPick.SelectedColor = mForeground;
            // Seed the picker with the colour currently applied, then route its changes to
            // SetForeground.
            mEdit.OnValueChanged += mEdit_OnValueChanged;
            mEdit.EditName = "Foreground";
            edits.Add(mEdit);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> edits)
        {
            mEdit.OnValueChanged -= mEdit_OnValueChanged;
            mEdit = null;
        }
    }
}
