// Stand-in for paxScript.NET's ScriptError (see PaxScripter.cs).
namespace PaxScript.Net
{
    /// <summary>
    /// One compile error. LineNumber counts from 0 in the code added with AddCode.
    /// </summary>
    public class ScriptError
    {
        public int LineNumber { get; private set; }
        public string Message { get; private set; }

        public ScriptError(int lineNumber, string message)
        {
            LineNumber = lineNumber;
            Message = message;
        }
    }
}
