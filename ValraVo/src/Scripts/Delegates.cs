/*
 * Turns script method names into .NET delegates; each call invokes "Script." plus the name on
 * whatever script the context holds at that moment, passing the clicked button and parameter
 * through for dialog callbacks.
 */
using System;
using SharpDepend;
using SharpDepend.Classes;
namespace ValraVo.Scripts
{
	public class Delegates
	{
		public Delegates(ScriptContext context)
		{
			mContext = context;
		}
	  private ScriptContext mContext;

	  public Action CreateAction(string methodName)
	  {
      return new Action(() => mContext.script.Invoke("Script." + methodName));
	  }

	  public DialogResultCallback CreateDialogCallback(string methodName)
    {
      return (clickedButton, parameter) => mContext.script.Invoke("Script." + methodName, clickedButton, parameter);
    }


	}
}
