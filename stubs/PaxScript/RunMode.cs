// Stand-in for paxScript.NET's RunMode (see PaxScripter.cs).
namespace PaxScript.Net
{
    /// <summary>
    /// How Run and Invoke execute: straight through.
    /// </summary>
    public enum RunMode
    {
        Run
    }
}
