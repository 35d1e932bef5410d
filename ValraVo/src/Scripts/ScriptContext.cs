/*
 * Gives a running script its services: output, audio buffers, threads, a per-frame GUI callback, a
 * UI-thread call queue and launching global scripts. Script methods are passed as names and
 * invoked as "Script." plus the name on the internal script field, which must be set before these
 * calls. SetOnGUIRenderMethod hooks the GUI update event once; each update runs the chosen method
 * and then drains the queue that RunOnUIThread fills from any thread. Reset unhooks, clears the
 * queue and forgets the method.
 */
using SharpDepend;
using SharpDepend.Classes;
using static SharpDepend.Manager;
using System;
using System.Collections.Generic;
using ValraVo.Scripts.BaseScript;

namespace ValraVo.Scripts
{
	public class ScriptContext
	{
		public IValraVoApplication Application { get; internal set; }
    public bool IsEditor { get; internal set; }


    Action mTimer;
    string mTimerMethod;
    Delegates mDelegates;

    bool mGUITimer;

    internal Script script;

    public Delegates Delegates { get { return mDelegates; } }

		public ScriptContext()
		{
			mDelegates = new Delegates(this);
		}

		/// <summary>
		/// The flag keeps the handler from being added twice, so repeated SetOnGUIRenderMethod
		/// calls only change which method runs.
		/// </summary>
		void InitGuiTimer()
		{
			if (!mGUITimer)
			{
				Application.Core.OnGUIUpdate += Core_OnGUIUpdate;
				mGUITimer = true;
			}
		}

		void UninitGuiTimer()
		{
			Application.Core.OnGUIUpdate -= Core_OnGUIUpdate;
			mGUITimer = false;
			lock (mCallsOnGUI) mCallsOnGUI.Clear();
		}

		List<string> mCallsOnGUI = new List<string>();
		void Core_OnGUIUpdate()
		{
      script.Invoke(mTimerMethod);
      // Each name is taken out under the lock but invoked outside it, so other threads can keep
      // enqueuing; names added during the drain still run in this update, in the order added.
      while (true)
      {
        string call;
        lock (mCallsOnGUI)
        {
          if (mCallsOnGUI.Count == 0) break;
          call = mCallsOnGUI[0];
          mCallsOnGUI.RemoveAt(0);
        }
        script.Invoke(call);
      }

		}

		string GetScriptMethod(string methodName)
		{
			return "Script." + methodName;
		}

    internal void Reset()
    {
      UninitGuiTimer();
      mTimer = null;
      mTimerMethod = null;
    }
    #region Public methods

    public void WriteLine(string message)
    {
      script.CallOutput(message);
    }

    /// <summary>
    /// A sound engine output buffer for a script DSP, sized from the output channel count and the
    /// preferred buffer size.
    /// </summary>
    public object CreateAudioBuffer()
    {
      return Application.Core.SoundEngine.CreateOutputBuffer(script);
    }

    public void SetOnGUIRenderMethod(string methodName)
    {
      InitGuiTimer();

      mTimer = Core_OnGUIUpdate;
      mTimerMethod = GetScriptMethod(methodName);

    }

    public void RunOnUIThread(string methodName)
    {
      lock (mCallsOnGUI) mCallsOnGUI.Add(GetScriptMethod(methodName));
    }

    public IThread CreateThread(string threadName, string methodName, object data)
    {
      return ThreadManager.CreateThread(threadName, (Action)(() =>
        {
          script.Invoke(GetScriptMethod(methodName),data);
        }));
    }

    /// <summary>
    /// Every file under Scripts/Globals/ whose path ends with scriptPath is loaded and run in turn,
    /// so a short suffix can match several files. With blockUntilExit, each one is polled every 300
    /// ms until it stops before the next starts.
    /// </summary>
    public void RunScript(string scriptPath, bool blockUntilExit)
    {
      var scriptDir = Application.GetNativeDocumentPath("Scripts/Globals/");

      foreach (var path in FileManager.ListFiles(scriptDir))
      {
        if (path.EndsWith(scriptPath))
        {
          var globalScript = new GlobalScript(Application, path);
          Application.Core.ScriptEngine.ReadAndLoadScript(globalScript);
          globalScript.EditorMode = IsEditor;
          globalScript.Run();

          if (blockUntilExit)
          {
            while (globalScript.IsRunning)
            {
              ThreadManager.Sleep(300);
            }
          }
        }
      }
    }

    #endregion
  }
}
