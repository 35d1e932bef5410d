// Stand-in for AvalonEdit's SearchInputHandler (not served): Ctrl+F asks for a text and selects its
// next match after the caret, F3 finds the same text again; the search wraps at the end.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Search
{
    public class SearchInputHandler : ITextAreaInputHandler
    {
        private string mSearchText;

        public SearchInputHandler(TextArea textArea)
        {
            TextArea = textArea;
        }

        public TextArea TextArea { get; private set; }

        public void Attach()
        {
            TextArea.TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Here Ctrl+F opens a separate modal Find window, while AvalonEdit's handler shows a
            // search panel inside the editor.
            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
            {
                string text = AskSearchText();
                if (!string.IsNullOrEmpty(text))
                {
                    mSearchText = text;
                    FindNext();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F3 && !string.IsNullOrEmpty(mSearchText))
            {
                // F3 finds the next match whatever modifiers are held, so Shift+F3 also searches
                // forward here, while AvalonEdit uses Shift+F3 for the previous match.
                FindNext();
                e.Handled = true;
            }
        }

        private string AskSearchText()
        {
            TextBox input = new TextBox { Text = mSearchText ?? TextArea.TextBox.SelectedText, MinWidth = 240, Margin = new Thickness(8) };
            Window window = new Window
            {
                Title = "Find",
                Content = input,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(TextArea.TextBox)
            };
            input.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter) window.DialogResult = true;
                else if (e.Key == Key.Escape) window.DialogResult = false;
            };
            window.Loaded += (sender, e) => { input.Focus(); input.SelectAll(); };
            return window.ShowDialog() == true ? input.Text : null;
        }

        /// <summary>
        /// Selects the next match, not case-sensitive; returns false when there is none.
        /// </summary>
        public bool FindNext()
        {
            TextBox box = TextArea.TextBox;
            string text = box.Text;
            int start = box.SelectionStart + box.SelectionLength;
            int index = start < text.Length ? text.IndexOf(mSearchText, start, StringComparison.OrdinalIgnoreCase) : -1;
            if (index < 0)
                index = text.IndexOf(mSearchText, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                return false;
            box.Select(index, mSearchText.Length);
            box.Focus();
            return true;
        }
    }
}
