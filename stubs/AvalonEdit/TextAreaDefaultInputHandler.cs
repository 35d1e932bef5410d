// Stand-in for AvalonEdit's TextArea and its input handler list (not served).
using System.Collections.Generic;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Editing
{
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
