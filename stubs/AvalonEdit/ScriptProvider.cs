// Stand-in for the ScriptProvider sample of ICSharpCode.CodeCompletion (not served).
namespace ICSharpCode.CodeCompletion.Sample
{
    public class ScriptProvider : ICSharpScriptProvider
    {
    }
}
