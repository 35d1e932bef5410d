// Stand-in for paxScript.NET's ChangeStateEventArgs (see PaxScripter.cs).
using System;

namespace PaxScript.Net
{
    /// <summary>
    /// Carries the stage a PaxScripter has just entered.
    /// </summary>
    public class ChangeStateEventArgs : EventArgs
    {
        public ScripterState NewState { get; private set; }

        public ChangeStateEventArgs(ScripterState newState)
        {
            NewState = newState;
        }
    }
}
