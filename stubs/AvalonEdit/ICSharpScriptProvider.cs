// Stand-in for ICSharpCode.CodeCompletion's CSharpCompletion (not served): keeps the script
// provider and the assemblies completion would read; offers no completion list.
using System.Collections.Generic;

namespace ICSharpCode.CodeCompletion
{
    /// <summary>
    /// What a completion needs to know about the scripts it completes.
    /// </summary>
    public interface ICSharpScriptProvider
    {
    }
}
