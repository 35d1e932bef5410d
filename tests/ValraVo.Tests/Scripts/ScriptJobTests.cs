/*
 * Makes scripts through the script engine as the desktop editor would, runs them and checks the
 * output lines, the notes they add, how errors end a run, method invoke and the script button
 * list. NewScript hooks a recording Editor into the host application and replaces the global
 * Manager.DialogManager with one that answers the name prompt with "Job.cs". It then asks the
 * engine for a new script, which becomes CurrentEditableScript for the test to edit and run.
 * Output can arrive after RunScript returns, so tests pump the rig until enough lines are in
 * before asserting. The xUnit collection keeps these tests from running in parallel with others in
 * "SoundEngine", since they replace shared state such as the dialog manager.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDepend;
using SoundEngine3.SequenceContent;
using ValraVo.ApplicationInterface;
using ValraVo.Scripts;
using ValraVo.Tests.Core;
using Xunit;

namespace ValraVo.Tests.Scripts
{
    /// <summary>
    /// Scripts made, edited and run through ScriptManager as the desktop script editor drives it.
    /// </summary>
    [Collection("SoundEngine")]
    public class ScriptJobTests
    {
        /// <summary>
        /// Each template writes its own line after the engine's "Script started." line.
        /// </summary>
        [Theory]
        [InlineData(ScriptType.Global, "Hello world")]
        [InlineData(ScriptType.Format, "Format script called.")]
        [InlineData(ScriptType.Dsp, "Dsp created to be used in host.")]
        public void NewScriptFromTemplateCompilesAndRuns(ScriptType type, string line)
        {
            using (var rig = new CoreRig())
            {
                // NewScript must come first: it creates the script that CurrentEditableScript
                // returns.
                var editor = NewScript(rig, type);
                rig.Core.ScriptEngine.RunScript(rig.Core.ScriptEngine.CurrentEditableScript);
                // Waits for two lines, the engine's start line and the template's own.
                rig.Pump(() => editor.Output.Count >= 2);

                // Equal on the whole list also fails if a third line arrived before the check.
                Assert.Equal(new[] { "Script started.", line }, editor.Output);
            }
        }

        /// <summary>The DSP that a script from the template makes plays each note, the lowest too, within full scale.</summary>
        [Fact]
        public void DspScriptFromTheTemplatePlaysNotesWithinFullScale()
        {
            using (var rig = new CoreRig())
            {
                var editor = NewScript(rig, ScriptType.Dsp);
                rig.Core.ScriptEngine.RunScript(rig.Core.ScriptEngine.CurrentEditableScript);
                rig.Pump(() => editor.Output.Count >= 2);
                var dsps = rig.Core.SoundEngine.DspPluginManager;
                // Single fails if "Job" names no DSP, or more than one, among synthesizers and
                // effects together.
                var dsp = dsps.CreateDspInstance(dsps.AvailableDspSynthesizers.Concat(dsps.AvailableDspEffects).Single(i => i.Name == "Job"));

                // 0 and 127 are the ends of the MIDI key range, so the lowest note is covered too.
                foreach (byte key in new byte[] { 0, 127 })
                {
                    dsp.PressNote(key, 100, 0);
                    dsp.ProcessOutput();
                    // Only channel 0 is checked; every sample must lie within -1..1.
                    Assert.All(dsp.GetProcessedOutput().Channels[0].Samples, x => Assert.InRange(x, -1, 1));
                }
            }
        }

        [Fact]
        public void ScriptAddsNoteToSelectedPattern()
        {
            using (var rig = new CoreRig())
            {
                NewScript(rig, ScriptType.Global);
                rig.IC.ResetNew();
                // The script reads the selected pattern and track, so both must be set before it
                // runs.
                rig.Pump(() => rig.IC.SelectedPattern != null && rig.IC.SelectedTrack != null);
                Script script = rig.Core.ScriptEngine.CurrentEditableScript;
                // The script reuses the selected track's sequence in the pattern or creates one,
                // then adds a note at 960 with length 480, key 64 and velocity 100.
                script.ScriptDocument = @"
using SoundEngine3.SequenceContent;
using ValraVo.Scripts;

class Script
{
	public void Main(ScriptContext context)
	{
		var controller = context.Application.Core.ZSController;
		Pattern pattern = controller.SelectedPattern;
		Sequence sequence = pattern.FindSequence(controller.SelectedTrack) ??
			context.Application.Core.SoundEngine.Sequencer.CreateSequence(controller.SelectedTrack, pattern);
		controller.AddNote(sequence, 960, 480, 64, 100);
	}
}";
                // There is no pump here, so the note must already exist when RunScript returns.
                rig.Core.ScriptEngine.RunScript(script);

                Note note = Assert.Single(rig.IC.SelectedPattern.FindSequence(rig.IC.SelectedTrack).Notes);
                // The values are compared as boxed objects, so their types must match too: doubles
                // for start and length, a byte for the key.
                Assert.Equal(new object[] { 960.0, 480.0, (byte)64 }, new object[] { note.Start, note.Length, note.NoteKey });
            }
        }

        [Fact]
        public void SyntaxErrorReportsLineAndDoesNotRun()
        {
            using (var rig = new CoreRig())
            {
                var editor = NewScript(rig, ScriptType.Global);
                Script script = rig.Core.ScriptEngine.CurrentEditableScript;
                // The missing semicolon after "int x = 1" is on the eighth line of this text when
                // it is split at each \n.
                script.ScriptDocument = "using ValraVo.Scripts;\n\nclass Script\n{\n\tpublic void Main(ScriptContext context)\n\t{\n\t\tcontext.WriteLine(\"ran\");\n\t\tint x = 1\n\t}\n}";
                rig.Core.ScriptEngine.RunScript(script);
                // Waits for three lines; the second must be the compiler's message with its line
                // number.
                rig.Pump(() => editor.Output.Count >= 3);

                Assert.Equal("Line 8: ; expected", editor.Output[1]);
                // The WriteLine never runs, because a failed compile stops the run before Main.
                Assert.DoesNotContain("ran", editor.Output);
                Assert.False(script.IsRunning);
            }
        }

        [Fact]
        public void ScriptExceptionIsShownAndEndsTheRun()
        {
            using (var rig = new CoreRig())
            {
                var editor = NewScript(rig, ScriptType.Global);
                Script script = rig.Core.ScriptEngine.CurrentEditableScript;
                // ScriptContext is written out in full because the document has no using
                // directives.
                script.ScriptDocument = "class Script\n{\n\tpublic void Main(ValraVo.Scripts.ScriptContext context)\n\t{\n\t\tthrow new System.Exception(\"boom\");\n\t}\n}";
                rig.Core.ScriptEngine.RunScript(script);
                rig.Pump(() => editor.Output.Count >= 2);

                // The exception's message becomes the second output line, and the run ends.
                Assert.Equal(new[] { "Script started.", "boom" }, editor.Output);
                Assert.False(script.IsRunning);
            }
        }

        [Fact]
        public void InvokePanelCallsMethodOnTheRunScript()
        {
            using (var rig = new CoreRig())
            {
                NewScript(rig, ScriptType.Global);
                Script script = rig.Core.ScriptEngine.CurrentEditableScript;
                // mRuns counts calls to Main, so after one run Runs returns 1.
                script.ScriptDocument = "class Script\n{\n\tint mRuns;\n\tpublic void Main(ValraVo.Scripts.ScriptContext context) { mRuns++; }\n\tpublic int Runs() { return mRuns; }\n}";
                rig.Core.ScriptEngine.RunScript(script);
                // The invoke reaches the instance that RunScript ran, so it sees that instance's
                // field value.
                ScriptInvoke invoke = script.CreateScriptInvoke();
                invoke.InvokeMethod = "Script.Runs";

                Assert.Equal(1, invoke.Invoke());
            }
        }

        /// <summary>A script button container holds one button a listed script after each refresh.</summary>
        [Fact]
        public void RefreshedScriptListLeavesOneButtonAScript()
        {
            using (var rig = new CoreRig())
            {
                var buttons = new Buttons();
                // The container is registered before the script exists, so the refresh must report
                // the new script to it.
                rig.Core.ScriptEngine.AddButtonContainer(buttons);
                NewScript(rig, ScriptType.Global);

                // Single below means adding the script and then refreshing leave one button, not
                // two.
                rig.Core.ScriptEngine.RefreshScriptList();

                // The button's script path ends in the name the dialog answered.
                Assert.Equal("Job.cs", System.IO.Path.GetFileName(Assert.Single(buttons.Scripts).FilePath));
            }
        }

        /// <summary>
        /// "New script" in the editor: the name dialog answers "Job.cs".
        /// </summary>
        static Editor NewScript(CoreRig rig, ScriptType type)
        {
            var editor = new Editor();
            // Initialize comes before AddNewScript, so the editor receives the current-script
            // change and every output line.
            editor.Initialize(rig);
            // This must be set before AddNewScript, which asks the dialog manager for the name.
            Manager.DialogManager = new NameDialog();
            rig.Core.ScriptEngine.AddNewScript(type);
            return editor;
        }

        /// <summary>
        /// The editor's side, as OblaTo's ZScriptEditor: the script it edits is in editor mode, and
        /// output lines are shown.
        /// </summary>
        sealed class Editor : IScriptEditor
        {
            public readonly List<string> Output = new List<string>();
            public string Name => "ScriptEditor";
            public string Image => null;
            /// <summary>
            /// Registers this object as the host's script editor, the receiver of the callbacks
            /// below.
            /// </summary>
            public void Initialize(IValraVoApplication application) => application.Core.ZSController.HostApplication.ScriptEditor = this;
            public void OnFocus() { }
            public void OnUnfocus() { }
            public void OnScriptListAdd(ScriptType type, Script script) { }
            public void OnScriptListRemove(ScriptType type, Script script) { }
            /// <summary>
            /// Every script made current is put into editor mode.
            /// </summary>
            public void OnCurrentEditScriptChanged(Script script) => script.EditorMode = true;
            public void OnOutputAdded(string line) => Output.Add(line);
            public void OnStatusChanged(ScriptState state) { }
        }

        sealed class Buttons : ValraVo.Scripts.ScriptContainer.IScriptButtonContainer
        {
            public readonly List<Script> Scripts = new List<Script>();
            public string Title { get; set; }
            public void AddScriptButton(string path, global::SharpDepend.Datatypes.Texture image, Script script) => Scripts.Add(script);
            public void RemoveScriptButton(Script script) => Scripts.Remove(script);
        }

        sealed class NameDialog : IDialogManager
        {
            /// <summary>
            /// Accepts at once with "Job.cs" whatever the label or default, and passes the
            /// parameter back.
            /// </summary>
            public override void Input(string label, string title, string defaultInput, DialogInputDialoigCallback result, object parameter) => result(true, "Job.cs", parameter);
            /// <summary>
            /// The other dialogs do nothing and never call their callbacks.
            /// </summary>
            public override void Show(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter) { }
            public override void OpenFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter) { }
            public override void SaveFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter) { }
            public override void OpenFolder(string title, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter) { }
        }
    }
}
