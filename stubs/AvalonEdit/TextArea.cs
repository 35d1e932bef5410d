// Stand-in for AvalonEdit's TextArea and its input handler list (not served).
using System.Collections.Generic;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        public TextArea(TextBox textBox)
        {
            TextBox = textBox;
            DefaultInputHandler = new TextAreaDefaultInputHandler(this);
        }

        public TextBox TextBox { get; private set; }
        public TextAreaDefaultInputHandler DefaultInputHandler { get; private set; }
    }
}
