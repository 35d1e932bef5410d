/*
 * Sets up a script whose default text is a Script class with a Main that writes one line through
 * the ScriptContext, stored before ApplyCode runs.
 */
namespace ValraVo.Scripts.BaseScript
{
    public class GlobalScript : Script
    {
        private IValraVoApplication mApplication;

        public GlobalScript(IValraVoApplication application, string filePath)
            : base(application, filePath)
        {
            mApplication = application;

            StartupScriptDocument = @"
using System;
using SoundEngine3;
using SoundEngine3.SequenceContent;
using ValraVo.Scripts;

class Script
{
	public void Main(ScriptContext context)
	{
		context.WriteLine(""Hello world"");
	}
}";

            ApplyCode();
        }
    }
}
