/*
 * A Grid with a fixed 30-unit first row left empty and a 70-unit second row holding a label, a
 * text entry prefilled with defaultInput and a right-aligned Done button. Tapping Done raises
 * OnInputActionDone with the entry's current text.
 */
using System;
using Xamarin.Forms;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Wrappers.Elements
{
    class InputBox : Grid
    {
        private ZEntry entry;

        public event Action<string> OnInputActionDone;

        public InputBox(string label, string defaultInput)
        {
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(70, GridUnitType.Absolute) });

            StackLayout layout = new StackLayout() { };
            // Only row 1 is filled; row 0 stays blank as top spacing.
            SetRow(layout, 1);
            Children.Add(layout);

            ZLabel labelView = new ZLabel() { Text = label };
            layout.Children.Add(labelView);

            entry = new ZEntry() { Text = defaultInput };
            layout.Children.Add(entry);

            ZButton doneButton = new ZButton() { Text = "Done", HorizontalOptions = LayoutOptions.End };
            doneButton.Clicked += Done_Clicked;
            layout.Children.Add(doneButton);
        }
 
        void Done_Clicked(object sender, EventArgs e)
        {
            // With no subscriber, tapping Done does nothing; each tap raises the event again.
            if (OnInputActionDone != null) OnInputActionDone(entry.Text);
        }
    }
}
