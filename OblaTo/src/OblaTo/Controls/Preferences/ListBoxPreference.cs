/*
 * Keeps one background colour for list boxes and tree views as a preference, stored as four byte
 * properties. It applies the colour by rebuilding the application's implicit ListBox and TreeView
 * styles. Both loading and the colour edit's change handler go through SetBackground, which
 * remembers the colour for saving and swaps in style copies whose Background setter is replaced.
 */
using SharpDepend.Storage;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValraVo;
using ValraVo.Preference;

namespace OblaTo.Controls.Preferences
{
    public class ListBoxPreference : BasePreferenceObject
    {
        private class Preview : ContentControl, IPreferencePreview
        {
            public TElement GetElement<TElement>() where TElement : class
            {
                return (TElement)(object)this;
            }
        }

        private ValueEdits.ColorEdit mEdit;
        /// <summary>
        /// Colour last applied through SetBackground; OnSavePreference writes these channels back
        /// out.
        /// </summary>
        private Color mBackground;

        public ListBoxPreference(IValraVoApplication application) : base("List box", application) { }

        public override void OnSavePreference(CustomNode node)
        {
            node.AddProperty("A", mBackground.A);
            node.AddProperty("R", mBackground.R);
            node.AddProperty("G", mBackground.G);
            node.AddProperty("B", mBackground.B);
        }

        public override void OnLoadPreference(CustomNode node)
        {
            // Each channel falls back on its own when its key is absent, so an empty node yields
            // A=255, R=180, G=200, B=255.
            var a = node.GetPropertyValue<byte>("A", 255);
            var r = node.GetPropertyValue<byte>("R", 180);
            var g = node.GetPropertyValue<byte>("G", 200);
            var b = node.GetPropertyValue<byte>("B", 255);

            SetBackground(a, r, g, b);
        }

        protected override IPreferencePreview OnPreviewCreate()
        {
            return new Preview();
        }

        protected override void OnPreviewDisposed()
        {
        }
        protected override void OnEditCreate(List<IPreferenceValueEdit> list)
        {
            mEdit = new ValueEdits.ColorEdit();
            mEdit.ColorPick.SelectedColor = mBackground;
            mEdit.OnValueChanged += mEdit_OnValueChanged;
            mEdit.EditName = "Background";
            list.Add(mEdit);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> list)
        {
            mEdit.OnValueChanged -= mEdit_OnValueChanged;
            mEdit = null;
        }
        /// <summary>
        /// The event carries no value, so the whole colour is read back from the picker.
        /// </summary>
        void mEdit_OnValueChanged()
        {
            var value = mEdit.ColorPick.SelectedColor;
            SetBackground(value.A, value.R, value.G, value.B);
        }
        /// <summary>
        /// Requires the application resources to already hold styles keyed by typeof(ListBox) and
        /// typeof(TreeView); a missing one reaches CloneStyle as null and fails there.
        /// </summary>
        void SetBackground(byte a, byte r, byte g, byte b)
        {
            mBackground = Color.FromArgb(a, r, g, b);
            var app = Application.GetNativeApplication<App>();

            var listBoxStyle = (Style)app.Resources[typeof(ListBox)];
            var treeViewStyle = (Style)app.Resources[typeof(TreeView)];
            // Removing first keeps ResourceDictionary.Add from throwing on a key that is already
            // present.
            app.Resources.Remove(typeof(ListBox));
            app.Resources.Remove(typeof(TreeView));

            // Copies are needed because a style that has been applied is sealed and its setters
            // can no longer be replaced.
            listBoxStyle = CloneStyle(listBoxStyle);
            treeViewStyle = CloneStyle(treeViewStyle);
            // Only a Background setter already present in the copy is changed; if the style has
            // none, this colour is not applied to it.
            SetProperty(listBoxStyle, ListBox.BackgroundProperty, new SolidColorBrush(Color.FromArgb(a, r, g, b)));
            SetProperty(treeViewStyle, ListBox.BackgroundProperty, new SolidColorBrush(Color.FromArgb(a, r, g, b)));

            app.Resources.Add(typeof(ListBox), listBoxStyle);
            app.Resources.Add(typeof(TreeView), treeViewStyle);
        }
        /// <summary>
        /// Builds an unsealed Style with the same target type and one new Setter per original,
        /// carrying over only Property and Value; any other setter kind, such as an EventSetter,
        /// stops the copy with NotSupportedException.
        /// </summary>
        static Style CloneStyle(Style style)
        {
            var t = new Style();
            t.TargetType = style.TargetType;
            foreach (var item in style.Setters)
            {
                if (item is System.Windows.Setter)
                {
                    var i = (System.Windows.Setter)item;
                    t.Setters.Add(new System.Windows.Setter(i.Property, i.Value));
                }
                else
                {
                    throw new NotSupportedException(item.GetType().Name + " is not supported to clone.");
                }
            }

            return t;
        }
        /// <summary>
        /// Replaces in place every Setter whose Property matches, keeping the other setters and
        /// their order; nothing is added when there is no match.
        /// </summary>
        static void SetProperty(Style style, System.Windows.DependencyProperty property, object value)
        {
            for (int i = 0; i < style.Setters.Count; i++)
            {
                var item = style.Setters[i];
                if (item is System.Windows.Setter && (item as System.Windows.Setter).Property == property)
                {
                    style.Setters[i] = new System.Windows.Setter(property, value);
                }
            }
        }
    }
}
