// Stand-in for AvalonEdit's highlighting definitions (not served): named definitions that carry no
// colouring, since the stand-in editor is a plain text box.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }
}
