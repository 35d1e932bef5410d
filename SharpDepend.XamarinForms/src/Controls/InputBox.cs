/*
 * Shows a label, a text entry prefilled with a default value, and a Done button, stacked in a
 * fixed 150-unit middle row. Pressing Done raises OnInputActionDone with whatever text the entry
 * holds at that moment.
 */
using System;
using Xamarin.Forms;

namespace SharpDepend.XamarinForms.Controls
{
    class InputBox : Grid
    {
        public event Action<string> OnInputActionDone;

        Entry entry;

        public InputBox(string label, string defaultInput)
        {
            // The first and last rows use the default star height and split the leftover space
            // evenly, which centres the middle row vertically.
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition() { Height = 150 });
            RowDefinitions.Add(new RowDefinition());

            var panel = new StackLayout();
            panel.SetValue(Grid.RowProperty, 1);
            this.Children.Add(panel);

            var labelObj = new Label();
            labelObj.Text = label;
            panel.Children.Add(labelObj);

            entry = new Entry();
            entry.Text = defaultInput;
            panel.Children.Add(entry);

            Button button = new Button();
            button.Text = "Done";
            button.Clicked += Done_Clicked;
            button.HorizontalOptions = LayoutOptions.End;
            panel.Children.Add(button);
        }

        void Done_Clicked(object sender, EventArgs e)
        {
            // With no subscriber, Done does nothing, and the control never closes itself.
            if (OnInputActionDone != null)
                OnInputActionDone(entry.Text);
        }

    }
}
