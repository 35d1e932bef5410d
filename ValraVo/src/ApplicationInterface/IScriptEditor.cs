/*
 * Script editor page that is told of list changes for each script type, changes to the edited
 * script, new output lines and state changes.
 */
using ValraVo.ApplicationInterface;
using ValraVo.PageControls;
using ValraVo.Scripts;

namespace ValraVo.ApplicationInterface
{
	public interface IScriptEditor : IPage
	{
		void OnScriptListAdd(ScriptType type, Script script);
		void OnScriptListRemove(ScriptType type, Script script);

		void OnCurrentEditScriptChanged(Script script);
		void OnOutputAdded(string line);

		void OnStatusChanged(ScriptState state);
	}
}
