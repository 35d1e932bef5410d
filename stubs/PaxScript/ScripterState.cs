// Stand-in for paxScript.NET's ScripterState (see PaxScripter.cs): the stages of a PaxScripter.
namespace PaxScript.Net
{
    /// <summary>
    /// Stages in pipeline order (compile, link, run), then Terminated, Paused and Error.
    /// ValraVo.Scripts.ScriptState is cast from it by value.
    /// </summary>
    public enum ScripterState
    {
        None,
        Init,
        ReadyToCompile,
        Compiling,
        ReadyToLink,
        Linking,
        ReadyToRun,
        Running,
        Terminated,
        Paused,
        Error
    }
}
