/*
 * Holds the colour used for reference notes as a preference, saved as four byte properties,
 * restored on load and changed live through one colour edit. Both loading and the edit's
 * OnColorChanged event go through SetNoteColor, which keeps the value for saving and writes it to
 * PreDefinedColors.ReferenceNoteColor.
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
    public class NotePreference : BasePreferenceObject
    {
        class Preview : ContentControl, IPreferencePreview
        {
            public TElement GetElement<TElement>() where TElement : class
            {
                return (TElement)(object)this;
            }
        }

        private ColorEdit mEditReferenceNoteColor;
        /// <summary>
        /// Colour last passed to SetNoteColor; this is what OnSavePreference writes.
        /// </summary>
        private Color mNoteColor;

        public NotePreference(IValraVoApplication application)
            : base("Notes", application) { }

        public override void OnSavePreference(CustomNode node)
        {
            node.AddProperty("NA", mNoteColor.A);
            node.AddProperty("NR", mNoteColor.R);
            node.AddProperty("NG", mNoteColor.G);
            node.AddProperty("NB", mNoteColor.B);
        }

        public override void OnLoadPreference(CustomNode node)
        {
            // Missing keys fall back per channel, so an empty node restores A=255, R=180, G=200,
            // B=255.
            var na = node.GetPropertyValue<byte>("NA", 255);
            var nr = node.GetPropertyValue<byte>("NR", 180);
            var ng = node.GetPropertyValue<byte>("NG", 200);
            var nb = node.GetPropertyValue<byte>("NB", 255);
            SetNoteColor(Color.FromArgb(na, nr, ng, nb));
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
            mEditReferenceNoteColor = new ColorEdit();
            mEditReferenceNoteColor.ColorPick.SelectedColor = mNoteColor;
            // The event hands over the picked Color directly, so SetNoteColor serves as the
            // handler without an adapter method.
            mEditReferenceNoteColor.OnColorChanged += SetNoteColor;
            mEditReferenceNoteColor.EditName = "Note color";
            tabs.Add(mEditReferenceNoteColor);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> tabs)
        {
            // Unhook before dropping the edit so later picks in it no longer change the shared
            // colour.
            mEditReferenceNoteColor.OnColorChanged -= SetNoteColor;
            mEditReferenceNoteColor = null;
        }

        void SetNoteColor(Color color)
        {
            mNoteColor = color;
            PreDefinedColors.ReferenceNoteColor.Color = color;
        }
    }
}
