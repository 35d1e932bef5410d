// Stand-in for ICSharpCode.CodeCompletion's CodeTextEditor (an AvalonEdit editor with C#
// completion; not served): a multi-line text box. Highlighting, line numbers and completion are
// kept as settings only.
using System.IO;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.CodeCompletion
{
    public class CodeTextEditor : TextBox
    {
        public CodeTextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = System.Windows.TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextArea = new TextArea(this);
        }

        public TextArea TextArea { get; private set; }
        public IHighlightingDefinition SyntaxHighlighting { get; set; }
        public bool ShowLineNumbers { get; set; }
        public CSharpCompletion Completion { get; set; }

        /// <summary>
        /// The file's text replaces the editor's.
        /// </summary>
        public void OpenFile(string fileName)
        {
            Text = File.ReadAllText(fileName);
        }
    }
}
