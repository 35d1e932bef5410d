/*
 * Stores a parent script and a method name, so that method can later be called on that script
 * without arguments.
 */
namespace ValraVo.Scripts
{
    public class ScriptInvoke
    {
        public Script ParentScript { get; private set; }

        public string InvokeMethod { get; set; }

        public ScriptInvoke(Script script)
        {
            ParentScript = script;
        }

        public object Invoke()
        {
            return ParentScript.Invoke(InvokeMethod);
        }
    }
}
