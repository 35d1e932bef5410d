// Stand-ins for paxScript.NET's event handler types of PaxScripter (see PaxScripter.cs).
using System;

namespace PaxScript.Net
{
    public delegate void ChangeStateHandler(PaxScripter sender, ChangeStateEventArgs e);

    public delegate void RunningHandler(PaxScripter sender);

    public delegate void PaxExceptionHandler(PaxScripter sender, Exception e);
}
