// Stand-in for ICSharpCode.CodeCompletion's CSharpCompletion (not served): keeps the script
// provider and the assemblies completion would read; offers no completion list.
using System.Collections.Generic;

namespace ICSharpCode.CodeCompletion
{
    public class CSharpCompletion
    {
        private readonly ICSharpScriptProvider mScriptProvider;
        private readonly List<string> mAssemblies = new List<string>();

        public CSharpCompletion(ICSharpScriptProvider scriptProvider)
        {
            mScriptProvider = scriptProvider;
        }

        public void AddAssembly(string file)
        {
            mAssemblies.Add(file);
        }
    }
}
