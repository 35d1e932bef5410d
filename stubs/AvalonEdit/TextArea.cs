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

    public interface ITextAreaInputHandler
    {
        TextArea TextArea { get; }
        void Attach();
    }

    /// <summary>
    /// A handler added to NestedInputHandlers is attached at once.
    /// </summary>
    public class TextAreaDefaultInputHandler
    {
        public TextAreaDefaultInputHandler(TextArea textArea)
        {
            NestedInputHandlers = new AttachingList();
        }

        public ICollection<ITextAreaInputHandler> NestedInputHandlers { get; private set; }

        private class AttachingList : List<ITextAreaInputHandler>, ICollection<ITextAreaInputHandler>
        {
            void ICollection<ITextAreaInputHandler>.Add(ITextAreaInputHandler item)
            {
                Add(item);
                item.Attach();
            }
        }
    }
}
