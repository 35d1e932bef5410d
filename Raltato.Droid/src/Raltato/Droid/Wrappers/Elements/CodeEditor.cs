/*
 * Wraps a native EditText as the editor behind a NativeCodeEditor element. The renderer gives
 * itself to the element as its ICodeEditor, so Document reads and writes the EditText's text
 * directly. Each native text change is passed on through Element.RaiseTextChanged.
 */
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using RaltaTo.Wrappers.Elements;
using Android.Views;
using SharpDepend;
using SharpDepend.Android;
using Android.Widget;
using SharpDepend.XamarinForms.Controls;
using Android.Text;
using Android.Runtime;

[assembly: ExportRenderer(typeof(NativeCodeEditor), typeof(Raltato.Droid.Wrappers.Elements.CodeEditor))]

namespace Raltato.Droid.Wrappers.Elements
{
    class CodeEditor : ViewRenderer<NativeCodeEditor, EditText>, ICodeEditor
    {
        public string Document
        {
            get => Control.Text;

            set
            {
                Control.Text = value;
            }
        }

        public event EventHandler<string> TextChanged;

        public CodeEditor()
        {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NativeCodeEditor> e)
        {
            if (e.NewElement == null)
            {
                base.OnElementChanged(e);
                return;
            }

            base.OnElementChanged(e);

            // Control stays null until SetNativeControl below runs, so Document must not be used
            // before this method has finished for a non-null element.
            Element.NativeControl = this;

            SetNativeControl(new EditText(Context));
            Control.TextChanged += Control_TextChanged1;
        }

        private void Control_TextChanged1(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Fires for every edit, including text set through Document, since the event comes
            // from the EditText itself.
            Element.RaiseTextChanged();
        }
    }
}
