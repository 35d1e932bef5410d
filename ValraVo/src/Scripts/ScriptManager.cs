/*
 * Keeps three lists of scripts (global, album-format and DSP), loaded from fixed folders under the
 * native document path, and mirrors them to the script editor and to every registered button
 * container. Initialize must run first, because it stores the application that the other members
 * use and subscribes to the GUI update. Output from the current editable script is queued by its
 * handler and drained to the editor on each GUI update; state changes go to the editor directly.
 * CreateScript writes a new file and then rebuilds every list through RefreshScriptList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValraVo.Scripts.ScriptContainer;
using System.Collections.ObjectModel;
using SoundEngine3.Debug;
using static SharpDepend.Manager;
using ValraVo.DspPlugins;
using ValraVo.WindowsManager.Windows;
using ValraVo.Scripts.BaseScript;
using System.IO;
using SharpDepend;

namespace ValraVo.Scripts
{
    public class ScriptManager : IInternalEngineClass
    {
        List<Script> mDspScripts;
        List<Script> mGlobalScripts;
        List<Script> mFormatScripts;

        public ReadOnlyCollection<Script> Scripts { get; private set; }

        IValraVoApplication mApplication;

        private Script mCurrentEditableScript;
        /// <summary>
        /// Moves the output, debugging and state handlers from the old script to the new one and
        /// notifies the editor, but only when the value actually changes.
        /// </summary>
        public Script CurrentEditableScript 
        { 
            get { return mCurrentEditableScript; }
            set
            {
                if (mCurrentEditableScript != value)
                {
                    if (mCurrentEditableScript != null)
                    {
                        mCurrentEditableScript.OnDebugging -= mCurrentScript_OnDebugging;
                        mCurrentEditableScript.OnOutput -= mCurrentScript_OnOutput;
                        
                        mCurrentEditableScript.OnScriptStateChanged -= mCurrentScript_OnScriptStateChanged;
                    }

                    mCurrentEditableScript = value;
                    value.OnDebugging += mCurrentScript_OnDebugging;
                    value.OnOutput += mCurrentScript_OnOutput;

                    value.OnScriptStateChanged += mCurrentScript_OnScriptStateChanged;

                    mApplication.Core.ZSController.HostApplication.ScriptEditor.OnCurrentEditScriptChanged(value);
                }
            }
        }

        /// <summary>
        /// Containers receive a button for each script only at load time, so a container added
        /// later gets its buttons at the next RefreshScriptList.
        /// </summary>
        List<IScriptButtonContainer> mScriptBttonContainers = new List<IScriptButtonContainer>();

        /// <summary>
        /// Name and object pair that Script.ApplyCode registers into the engine as a named
        /// instance.
        /// </summary>
        public struct InstanceHolder
        {
            public string InstanceName;
            public object InstanceObject;

            public InstanceHolder(string instanceName, object action)
            {
                InstanceName = instanceName;
                InstanceObject = action;
            }
        }

        public ScriptManager()
        {
            mDspScripts = new List<Script>();
            mGlobalScripts = new List<Script>();
            mFormatScripts = new List<Script>();

            mMessages = new Queue<string>();
        }

        /// <summary>
        /// The editor and the button containers are told to drop every listed script before the
        /// lists are cleared. Each .cs file found is then loaded as a new Script object, so scripts
        /// from earlier refreshes are no longer listed.
        /// </summary>
        public void RefreshScriptList()
        {
            foreach (var container in mScriptBttonContainers)
                foreach (var item in mGlobalScripts.Concat(mDspScripts).Concat(mFormatScripts))
                    container.RemoveScriptButton(item);

            foreach (var item in mGlobalScripts)
            {
                mApplication.Core.ZSController.HostApplication.ScriptEditor.
                    OnScriptListRemove(ScriptType.Global, item);
            }
            mGlobalScripts.Clear();
            foreach (var item in mDspScripts)
            {
                mApplication.Core.ZSController.HostApplication.ScriptEditor.OnScriptListRemove(ScriptType.Dsp, item);
            }
            mDspScripts.Clear();
            foreach (var item in mFormatScripts)
            {
                mApplication.Core.ZSController.HostApplication.ScriptEditor.OnScriptListRemove(ScriptType.Format, item);
            }
            mFormatScripts.Clear();

            // The extension test ignores case and keeps files such as the .cs.zsmeta metadata
            // files out of the list.
            foreach (String filePath in FileManager.ListFiles(mApplication.GetNativeDocumentPath("Scripts/Globals/")))
            {
                if (filePath.ToLower().EndsWith(".cs"))
                {
                    // Constructing the script creates or reads its metadata file; LoadScript then
                    // reads the file text into ScriptDocument before the buttons are added.
                    GlobalScript s = new GlobalScript(mApplication, filePath);
                    mGlobalScripts.Add(s);
                    LoadScript(s);
                    mApplication.Core.ZSController.HostApplication.ScriptEditor.OnScriptListAdd(ScriptType.Global, s);
                }
            }

            foreach (String filePath in FileManager.ListFiles(mApplication.GetNativeDocumentPath("Scripts/AlbumFormats/")))
            {
                if (filePath.ToLower().EndsWith(".cs"))
                {
                    SolutionExportImportScript s = new SolutionExportImportScript(mApplication, filePath);
                    mFormatScripts.Add(s);
                    LoadScript(s);
                    mApplication.Core.ZSController.HostApplication.ScriptEditor.OnScriptListAdd(ScriptType.Format, s);
                }
            }

            foreach (String filePath in FileManager.ListFiles(mApplication.GetNativeDocumentPath("Scripts/Dsps/")))
            {
                if (filePath.ToLower().EndsWith(".cs"))
                {
                    DspScript s = new DspScript(mApplication, filePath);
                    mDspScripts.Add(s);
                    LoadScript(s);
                    mApplication.Core.ZSController.HostApplication.ScriptEditor.OnScriptListAdd(ScriptType.Dsp, s);
                }
            }
        }

        internal void ShowScriptProperties(Script script)
        {
            // Opens the metadata properties window and hands it the script to edit.
            mApplication.Core.Windows.ShowWindow<IScriptMetaProperties>(null).Controller.Script = script;
        }

        /// <summary>
        /// Buttons use the metadata menu path, which the Script constructor has already read or
        /// created.
        /// </summary>
        private void LoadScript(Script script)
        {
            ReadAndLoadScript(script);

            foreach (var item in mScriptBttonContainers)
            {
                item.AddScriptButton(script.MetaData.MenuItemPath, null, script);
            }
        }

        internal void ReadAndLoadScript(Script script)
        {
            using (StreamReader reader = new StreamReader(FileManager.OpenFile(script.FilePath)))
            {
                // Replaces whatever ScriptDocument held, including any startup text a subclass
                // seeded.
                script.ScriptDocument = reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Writes the new file and then rebuilds every list; the returned object is a separate
        /// instance from the one RefreshScriptList loads from the same file.
        /// </summary>
        public Script CreateScript(ScriptType scriptType, string filename)
        {
            Script script = null;
            String filePath = null;

            switch (scriptType)
            {
                case ScriptType.Global:

                    filePath = mApplication.GetNativeDocumentPath("Scripts/Globals/" + filename);
                    script = new GlobalScript(mApplication, filePath);
                    break;
                case ScriptType.Format:
                    filePath = mApplication.GetNativeDocumentPath("Scripts/AlbumFormats/" + filename);
                    script = new SolutionExportImportScript(mApplication, filePath);
                    break;
                case ScriptType.Dsp:
                    filePath = mApplication.GetNativeDocumentPath("Scripts/Dsps/" + filename);
                    script = new DspScript(mApplication, filePath);
                    break;
            }

            // SaveScript writes ScriptDocument, which a subclass can seed through its startup
            // text.
            SaveScript(script);
            RefreshScriptList();

            return script;
        }

        public void SaveScript(Script script)
        {
            // The text is written as UTF-8 in one write to the stream from FileManager.CreateFile,
            // and the stream is then disposed.
            Stream stream = FileManager.CreateFile(script.FilePath);

            byte[] buffer = Encoding.UTF8.GetBytes(script.ScriptDocument);

            stream.Write(buffer, 0, buffer.Length);

            stream.Dispose();
        }

        public void AddNewScript(ScriptType scriptType)
        {
            // The script type reaches the callback as the dialog's parameter and is cast back
            // there; nothing happens when the dialog is cancelled.
            DialogManager.Input("Name of the script.", "New script", "Untitled.cs", (success, input, param) =>
            {
                if (success)
                {

                    switch ((ScriptType)param)
                    {
                        case ScriptType.Format:
                            CurrentEditableScript = mApplication.Core.ScriptEngine.CreateScript(ScriptType.Format, input);
                            break;
                        case ScriptType.Dsp:
                            CurrentEditableScript = mApplication.Core.ScriptEngine.CreateScript(ScriptType.Dsp, input);
                            // A new DSP script is also handed to the built-in DSP manager.
                            mApplication.Core.SoundEngine.DspPluginManager.GetManager<BuiltInDspManager>().AddScriptableDsp(CurrentEditableScript as DspScript);
                            break;
                        case ScriptType.Global:
                            CurrentEditableScript = mApplication.Core.ScriptEngine.CreateScript(ScriptType.Global, input);
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                }
            }, scriptType);
        }

        /// <summary>
        /// A null script shows an error dialog instead of running.
        /// </summary>
        public void RunScript(Script script)
        {
            if (script == null)
            {
                DialogManager.Show("No script is loaded.", "Script", DialogIcon.Error);
                return;
            }
            script.Run();
        }

        void mCurrentScript_OnScriptStateChanged(ScriptState state)
        {
            mApplication.Core.ZSController.HostApplication.ScriptEditor.OnStatusChanged(state);
        }

        /// <summary>
        /// Locked on both sides because the output handler is raised by Script.Run and CallOutput
        /// as well as by the deferred engine callbacks.
        /// </summary>
        Queue<string> mMessages;

        void mCurrentScript_OnOutput(string message)
        {
            lock (mMessages)
            {
                mMessages.Enqueue(message);
            }
        }

        void mCurrentScript_OnDebugging()
        {
        }

        /// <summary>
        /// Drains every queued message to the editor in arrival order while holding the lock.
        /// </summary>
        void application_OnGUIUpdate()
        {
            lock (mMessages)
            {
                if (mMessages.Count > 0)
                {
                    while (mMessages.Count > 0)
                    {
                        mApplication.Core.ZSController.HostApplication.ScriptEditor.OnOutputAdded(mMessages.Dequeue());
                    }
                }
            }
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;

            application.Core.OnGUIUpdate += application_OnGUIUpdate;
        }

        public void AddButtonContainer(IScriptButtonContainer buttonContainer)
        {
            // A container can be added only once; a second add throws.
            if (mScriptBttonContainers.Contains(buttonContainer))
                throw new AlreadyExistException("buttonContainer");

            mScriptBttonContainers.Add(buttonContainer);
        }
    }
}
