/*
 * Wraps one user script file and its own PaxScript engine. The source text lives in
 * ScriptDocument. ApplyCode registers host types and instances with the engine, then wraps the
 * text in a bootstrap that creates the script's own Script class and calls its Main with the
 * context object. Build replaces the engine and compiles. Run compiles only when no compiled state
 * is recorded, then starts execution, and Invoke later calls methods on the running script
 * instance through the generated _STATIC holder. Engine callbacks are passed through the
 * controller's InvokeNowOrLater and reach listeners only in editor mode.
 */
using static SharpDepend.Manager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using SoundEngine3.Debug;
using PaxScript.Net;

namespace ValraVo.Scripts
{
    /// <summary>
    /// Base type for the script kinds the manager creates; a subclass can seed the initial text
    /// through the protected StartupScriptDocument setter.
    /// </summary>
    public class Script
    {
        public string StartupScriptDocument
        {
            get
            {
                return mStartupScriptDocument;
            }
            // Also seeds ScriptDocument, but only while it is still null, so text already read
            // from file or edited is not overwritten.
            protected set
            {
                mStartupScriptDocument = value;

                if (ScriptDocument == null)
                {
                    ScriptDocument = value;
                }
            }
        }
        /// <summary>
        /// Text compiled by ApplyCode; it is spliced in before the wrapper lines, so it must define
        /// a class named Script with a Main method that accepts the context registered as ZDebug.
        /// </summary>
        public string ScriptDocument { get; set; }

        public string FilePath { get; private set; }

        public ScriptMetaData MetaData { get; private set; }

        /// <summary>
        /// Read-only views over the private lists, so later RegisterInstance and CreateScriptInvoke
        /// calls show up in them.
        /// </summary>
        public ReadOnlyCollection<ScriptManager.InstanceHolder> Instances { get; private set; }
        public ReadOnlyCollection<ScriptInvoke> ScriptInvokes { get; private set; }

        public bool IsDebugging { get; set; }

        public event Action OnDebugging;
        public event Action<string> OnOutput;

        public event Action<ScriptState> OnScriptStateChanged;

        public IValraVoApplication Application { get; private set; }

        /// <summary>
        /// Replaced by RestartScriptEngine on every reset, so references to an earlier engine must
        /// not be kept.
        /// </summary>
        internal PaxScripter mScriptEngine;
        private List<ScriptManager.InstanceHolder> mInstances;
        private List<Type> mTypes;
        private string mStartupScriptDocument;
        /// <summary>
        /// Context registered into the engine as ZDebug and passed to the script's Main; its
        /// IsEditor flag backs EditorMode and gates the output and state events.
        /// </summary>
        private ScriptContext mConsoleCall;
        private List<ScriptInvoke> mScriptInvokes;

        private bool mIsCompiled;

        /// <summary>
        /// Set while Run's execution is active; cleared on a Terminated state or when Run throws.
        /// </summary>
        private bool mInternallRunning;
        /// <summary>
        /// Counts Invoke calls still in progress; nested calls raise it above one.
        /// </summary>
        private int mExternalRunning;

        public Script(IValraVoApplication application, string filePath)
        {
            Application = application;
            FilePath = filePath;
            // FilePath must be assigned before this line because the metadata constructor derives
            // its own path from it and may create or read that file.
            MetaData = new ScriptMetaData(this);

            mInstances = new List<ScriptManager.InstanceHolder>();
            Instances = new ReadOnlyCollection<ScriptManager.InstanceHolder>(mInstances);

            mTypes = new List<Type>();
            mConsoleCall = new ScriptContext();
            mConsoleCall.script = this;
            mConsoleCall.Application = application;

            mScriptInvokes = new List<ScriptInvoke>();
            ScriptInvokes = new ReadOnlyCollection<ScriptInvoke>(mScriptInvokes);

            // Ensures an engine exists before ApplyCode, Stop or Invoke are called.
            RestartScriptEngine();
        }

        public void RestartScriptEngine()
        {
            // Handlers are detached from the old engine so it can no longer raise state or error
            // events into this object.
            if (mScriptEngine != null)
            {
                mScriptEngine.OnChangeState -= mScriptEngine_OnChangeState;
                mScriptEngine.OnRunning -= mScriptEngine_OnRunning;
                mScriptEngine.OnPaxException -= mScriptEngine_OnPaxException;
                mScriptEngine.DiscardError();
                mScriptEngine.ResetCompileStage();
                mScriptEngine = null;
            }

            mScriptEngine = new PaxScripter();
            mScriptEngine.OnChangeState += mScriptEngine_OnChangeState;
            mScriptEngine.OnRunning += mScriptEngine_OnRunning;
            mScriptEngine.OnPaxException += mScriptEngine_OnPaxException;
            mScriptEngine.DebugMode = false;
        }

        void mScriptEngine_OnPaxException(PaxScripter sender, Exception e)
        {
            // Logging and output are handed to the controller's InvokeNowOrLater instead of
            // running inline in the engine callback.
            Application.Core.ZSController.InvokeNowOrLater(() =>
            {
                // Reports the inner exception when there is one, so a wrapped error shows its
                // underlying message.
                Exception error = (e.InnerException == null)? e : e.InnerException;

                Log.Error(this, error.Message);

                if (mConsoleCall.IsEditor && OnOutput != null)
                {
                    OnOutput(error.Message);
                }
            });
        }

        void mScriptEngine_OnRunning(PaxScripter sender)
        {
        }

        void mScriptEngine_OnChangeState(PaxScripter sender, ChangeStateEventArgs e)
        {
            Application.Core.ZSController.InvokeNowOrLater(() =>
            {
                Log.Error(this, "State: " + sender.State.ToString());

               if (sender.HasErrors)
               {
                   ScriptError error = sender.Error_List[0];
                   if(mConsoleCall.IsEditor && OnOutput != null)
                        OnOutput("Line " + error.LineNumber + ": " + error.Message);
               }

               if (e.NewState == PaxScript.Net.ScripterState.ReadyToRun)
               {
                   mIsCompiled = true;
               }

               if (e.NewState == ScripterState.Terminated)
               {
                   mInternallRunning = false;
               }
               else
               {
                   mIsCompiled = false;
               }

               // The engine's state value is cast straight to ScriptState, so the two enums must
               // keep matching numeric values.
               if (mConsoleCall.IsEditor && OnScriptStateChanged != null)
               {
                   OnScriptStateChanged((ScriptState)e.NewState); 
               }
            });
        }

        /// <summary>
        /// True while Run's execution is active or while at least one Invoke call has not returned.
        /// </summary>
        public bool IsRunning { get { return mInternallRunning || mExternalRunning != 0; } }

        public void RegisterInstance(string instanceName, object action)
        {
            mInstances.Add(new ScriptManager.InstanceHolder(instanceName, action));
        }

        public void RegisterType(Type type)
        {
            mTypes.Add(type);
        }

        /// <summary>
        /// Registers everything with the current engine, wraps ScriptDocument with the bootstrap,
        /// and compiles and links it as module "1" without running it. Call it on a fresh engine,
        /// as Build does after Stop(true).
        /// </summary>
        public void ApplyCode()
        {
            // Registration order: types and instances added through this class, every type of this
            // assembly, SharpDepend, SoundEngine3 and the host application's assembly, then the
            // context as ZDebug.
            foreach (Type t in mTypes)
            {
                mScriptEngine.RegisterType(t);
            }

            foreach (ScriptManager.InstanceHolder h in mInstances)
            {
                mScriptEngine.RegisterInstance(h.InstanceName, h.InstanceObject);
            }

            Type[] types = Assembly.GetExecutingAssembly().GetTypes();

            for (int i = 0; i < types.Length; i++)
            {
                mScriptEngine.RegisterType(types[i]);
            }

            mScriptEngine.RegisterAssembly(Assembly.Load("SharpDepend"));
            mScriptEngine.RegisterAssembly(Assembly.Load("SoundEngine3"));
            mScriptEngine.RegisterAssembly(Application.GetType().Assembly);
            mScriptEngine.RegisterType(typeof(ScriptContext));
            mScriptEngine.RegisterInstance("ZDebug", this.mConsoleCall);
            
            // The wrapper adds a _STATIC class whose static Ins field holds the instance created
            // by the trailing top-level code; Invoke reaches that instance through _STATIC.Get.
            string all = "\r\n" + ScriptDocument + "\r\n\r\nclass _STATIC\r\n{\r\n    public static Script Ins;\r\n\r\n    public static Script Get()\r\n    {\r\n        return Ins;\r\n    }\r\n}\r\n\r\n// Run script.\r\nScript script = new Script();\r\n\r\n_STATIC.Ins = script;\r\n\r\nscript.Main(ZDebug);\r\n\r\n\r\n";
            mScriptEngine.AddModule("1");
            mScriptEngine.AddCode("1", all);
            mScriptEngine.Compile();
            mScriptEngine.Link();
        }

        public ScriptInvoke CreateScriptInvoke()
        {
            ScriptInvoke invoker = new ScriptInvoke(this);
            mScriptInvokes.Add(invoker);

            return invoker;
        }

        /// <summary>
        /// Throws when the invoker was not created by this script or has already been removed.
        /// </summary>
        public void RemoveScriptInvoke(ScriptInvoke invoke)
        {
            if (!mScriptInvokes.Contains(invoke))
            {
                throw new PrireNexHostException("ScriptInvoke doesn't exist. Can not remove it.");
            }

            mScriptInvokes.Remove(invoke);
        }

        /// <summary>
        /// Resets the context and terminates execution; with reset the engine is also reset and
        /// replaced, so the next run needs a new ApplyCode.
        /// </summary>
        public void Stop(bool reset = false)
        {
            mConsoleCall.Reset();
            mScriptEngine.Terminate();
            if (reset)
            {
                mScriptEngine.Reset();

                RestartScriptEngine();

                mIsCompiled = false;
            }
        }

        public void Build()
        {
            // A full reset comes first because ApplyCode registers everything and adds module "1"
            // again on whatever engine it is given.
            Stop(true);

            ApplyCode();
        }

        public bool EditorMode
        {
            get { return mConsoleCall.IsEditor; }
            set { mConsoleCall.IsEditor = value; }
        }

        public void Run()
        {
            if (OnOutput != null)
            {
                OnOutput("Script started.");
            }

            try
            {
                // With a recorded compile, only execution is stopped and the linked code runs
                // again; otherwise the engine is replaced and rebuilt.
                if (mIsCompiled)
                { 
                    Stop(false); 
                }
                else
                {
                    Stop(true);
                    Build();
                }
                // Set before the engine runs so IsRunning is already true during execution; the
                // catch below clears it when Build or Run throws.
                mInternallRunning = true;
                mScriptEngine.Run(RunMode.Run);
            }
            catch (Exception ex)
            {
                mInternallRunning = false;
                if (OnOutput != null)
                    OnOutput(ex.Message);
            }
        }

        public object Invoke(string invoke, params object[] arguments)
        {
            ++mExternalRunning;

            // Arguments are converted in place, so an array passed in by the caller holds script
            // objects after this call.
            for (int i = arguments.Length - 1; i >= 0; --i)
            {
                arguments[i] = mScriptEngine.HostObjectToScriptObject(arguments[i]);
            }

            // The first call fetches the instance stored by the bootstrap; the named method is
            // then invoked on that instance.
            object staticRetGet = mScriptEngine.Invoke(RunMode.Run, null, "_STATIC.Get");
            object retObj = mScriptEngine.Invoke(RunMode.Run, staticRetGet, invoke, arguments);

            // A null result from the script is returned as null without conversion.
            if(retObj == null)
            {
                --mExternalRunning;
                if (mExternalRunning < 0)
                    throw new Exception("SCript running sync problem");
                
                return null;
            }

            object ret = mScriptEngine.ScriptObjectToHostObject(retObj);

            --mExternalRunning;
            if (mExternalRunning < 0)
                throw new Exception("SCript running sync problem");

            return ret;
        }

        /// <summary>
        /// Lets other code in this assembly raise OnOutput, which can otherwise be raised only from
        /// inside Script.
        /// </summary>
        internal void CallOutput(string message)
        {
            if (OnOutput != null)
                OnOutput(message);
        }

        /// <summary>
        /// Writing is delegated to the application's script engine rather than done here.
        /// </summary>
        public void Save()
        {
            Application.Core.ScriptEngine.SaveScript(this);
        }

        public override string ToString()
        {
            return this.MetaData.Name;
        }
    }
}
