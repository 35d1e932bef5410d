/*
 * Three kinds of script; IScriptEditor reports list changes separately for each kind.
 */
namespace ValraVo.Scripts
{
    public enum ScriptType
    {
        Global,
        Format,
        Dsp
    }
}
