/*
 * Cuts the link that feeds one input and, on undo, hooks the same output back to it. Both
 * constructors go through Init, which checks the input and records its source output before
 * anything changes, so every undo has an output to call AddInput on. Only one of the two editor
 * fields is set, and that choice picks the refresh branch in Execute and UnExecute. A flag set
 * after the first Execute makes later redos move the view.
 */
using System;
using SharpDepend.Datatypes;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands
{
	/// <summary>
	/// Undoable removal of the link feeding one input; undo reattaches the same output.
	/// </summary>
	class DisconnectOutputCommand : BaseCommand
	{
        BaseModulizerUI mNodisizer;
        ModulizerUIv2 mNodisizerV2;
        ModuleOutput mOutput;
        ModuleInput mInput;
        /// <summary>
        /// Set by the first Execute and never reset, so UnExecute does not clear it and every later
        /// redo navigates.
        /// </summary>
        bool mUserNotFirst; 
        public override object[] ReferenceObjects
        {
            get
            {
                // Only the input is reported as a referenced object, not the source output.
                return this.RefereceObject(mInput);
            }
        }
        public DisconnectOutputCommand(BaseModulizerUI nodisizer, ModuleInput connectoToInput)
        {
            Init(connectoToInput);
            mNodisizer = nodisizer;
        }
        public DisconnectOutputCommand(ModulizerUIv2 nodisizer, ModuleInput connectoToInput)
        {
            Init(connectoToInput);
            mNodisizerV2 = nodisizer;
        }
        /// <summary>
        /// Rejects an unconnected input, since undo needs a source output to reattach.
        /// </summary>
        void Init(ModuleInput connectoToInput)
        {
            if (connectoToInput == null)
                throw new ArgumentNullException("connectoToInput");

            if (connectoToInput.FromOutput == null)
                throw new Exception("Can not disconnect input that is not connected.");

            mInput = connectoToInput;
            // Captured here rather than in Execute, so every redo and undo cycle reuses this same
            // output after FromOutput has been cleared.
            mOutput = connectoToInput.FromOutput;
        }
        protected override void Execute()
        {
            // Clearing FromOutput is the only change made to the graph here; mOutput keeps the
            // source for undo.
            mInput.FromOutput = null;
            // The first run skips navigation; only redos rebuild or move the view.
            if (mUserNotFirst)
            {
                if (mNodisizerV2 != null)
                    mNodisizerV2.GoInto(this.mOutput.Module.ParentModule, false);
                else
                    mNodisizer.RebuildSynthGraphModuleParent(this.mOutput.Module);
            }
            
            mUserNotFirst = true;

            if (mNodisizerV2 != null)
                mNodisizerV2.UpdateParameterStates();
            else 
                mNodisizer.UpdateParameterStates();
        }
        protected override void UnExecute()
        {
            // Relinks from the output side, while Execute cut the link from the input side.
            mOutput.AddInput(mInput);
            if (mNodisizerV2 != null)
            {
                // Undo moves the view on every call, with the same false argument a redo uses.
                mNodisizerV2.GoInto(this.mOutput.Module.ParentModule, false);
                mNodisizerV2.UpdateParameterStates();
            }
            else
            {
                mNodisizer.RebuildSynthGraphModuleParent(this.mOutput.Module);
                mNodisizer.UpdateParameterStates();
            }
        }
        public override string ToString()
        {
            return "Disconnected input.";
        }
    }
}
