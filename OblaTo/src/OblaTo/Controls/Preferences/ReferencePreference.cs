/*
 * Stores two reference colours, a normal background and a selected background, each saved as four
 * byte properties under its own key prefix. Loading and the two colour edits all go through
 * SetBackground or SetSelectedBackground. These keep the value for saving and write it to the
 * matching PreDefinedColors entry. OnEditCreate and OnEditDisposed must be paired, because
 * disposal unhooks both handlers from the edits created earlier.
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
    public class ReferencePreference : BasePreferenceObject
    {
        class Preview : ContentControl, IPreferencePreview
        {
            public TElement GetElement<TElement>() where TElement : class
            {
                return (TElement)(object)this;
            }
        }

        private ColorEdit mEditReferenceColor;
        private ColorEdit mEditSelectedReferenceColor;

        /// <summary>
        /// Backs SetBackground and is saved under the B keys; the selected colour uses the B1 keys.
        /// </summary>
        private Color mbackgroundColor;
        private Color mSelectedBackgroundColor;


        public ReferencePreference(IValraVoApplication application)
            : base("Reference", application) { }

        public override void OnSavePreference(CustomNode node)
        {
            // These keys must match OnLoadPreference exactly, or the stored value is ignored and
            // that channel falls back to its default.
            node.AddProperty("BA", mbackgroundColor.A);
            node.AddProperty("BR", mbackgroundColor.R);
            node.AddProperty("BG", mbackgroundColor.G);
            node.AddProperty("BB", mbackgroundColor.B);

            node.AddProperty("B1A", mSelectedBackgroundColor.A);
            node.AddProperty("B1R", mSelectedBackgroundColor.R);
            node.AddProperty("B1G", mSelectedBackgroundColor.G);
            node.AddProperty("B1B", mSelectedBackgroundColor.B);
        }

        public override void OnLoadPreference(CustomNode node)
        {
            // Each channel defaults on its own, so a node holding only BR still gets A=255, G=200,
            // B=255 for the remaining channels.
            SetBackground(Color.FromArgb(node.GetPropertyValue<byte>("BA", 255), node.GetPropertyValue<byte>("BR", 180),
                node.GetPropertyValue<byte>("BG", 200), node.GetPropertyValue<byte>("BB", 255)));

            SetSelectedBackground(Color.FromArgb(node.GetPropertyValue<byte>("B1A", 255), node.GetPropertyValue<byte>("B1R", 180),
                node.GetPropertyValue<byte>("B1G", 200), node.GetPropertyValue<byte>("B1B", 255)));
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
            // The selected-colour edit is added to the list first, ahead of the normal colour
            // edit.
            mEditSelectedReferenceColor = new ColorEdit();
            mEditSelectedReferenceColor.ColorPick.SelectedColor = mSelectedBackgroundColor;
            mEditSelectedReferenceColor.OnColorChanged += SetSelectedBackground;
            mEditSelectedReferenceColor.EditName = "Reference select color";
            tabs.Add(mEditSelectedReferenceColor);

            mEditReferenceColor = new ColorEdit();
            mEditReferenceColor.ColorPick.SelectedColor = mbackgroundColor;
            mEditReferenceColor.OnColorChanged += SetBackground;
            mEditReferenceColor.EditName = "Reference color";
            tabs.Add(mEditReferenceColor);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> tabs)
        {
            // Both handlers are detached before the references are cleared, so the edits no longer
            // write into these colours.
            mEditSelectedReferenceColor.OnColorChanged -= SetSelectedBackground;
            mEditSelectedReferenceColor = null;

            mEditReferenceColor.OnColorChanged -= SetBackground;
            mEditReferenceColor = null;
        }

        void SetBackground(Color color)
        {
            mbackgroundColor = color;
            PreDefinedColors.ReferenceColor.Color = color;
        }
        void SetSelectedBackground(Color color)
        {
            mSelectedBackgroundColor = color;
            PreDefinedColors.ReferenceSelectedColor.Color = color;
        }
    }
}
