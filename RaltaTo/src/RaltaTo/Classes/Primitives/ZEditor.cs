/*
 * Wraps an Editor in a ContentView, exposes its Text, and re-raises its TextChanged through a
 * public delegate field with this wrapper as the sender.
 */
using System;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    class ZEditor : ContentView
    {
        Editor mEditor;
        public System.EventHandler<TextChangedEventArgs> TextChanged;

        public ZEditor()
        {
            mEditor = new Editor();
            Content = mEditor;
            mEditor.TextChanged += MEditor_TextChanged;
        }

        private void MEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The local copy keeps a handler that is removed concurrently from leaving a null
            // delegate between the check and the call.
            var tc = TextChanged;
            if (tc != null)
            {
                tc(this, e);
            }
        }

        public string Text
        {
            get { return mEditor.Text; }
            set
            {
                mEditor.Text = value;
            }
        }
    }
}
