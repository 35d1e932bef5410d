// Stand-in for AvalonEdit's TextArea and its input handler list (not served).
using System.Collections.Generic;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Editing
{
    public interface ITextAreaInputHandler
    {
        TextArea TextArea { get; }
        void Attach();
    }
}
