/*
 * Script lifecycle states, from init through compiling and linking to running, paused, terminated
 * or error.
 */
namespace ValraVo.Scripts
{
    public enum ScriptState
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
