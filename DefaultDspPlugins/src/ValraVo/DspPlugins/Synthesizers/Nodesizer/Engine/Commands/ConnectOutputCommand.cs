/*
 * Undoable command for connecting a module output to an input. Undo removes that link and
 * reconnects the input to the output it had before, if there was one. The previous output is read
 * from the input by the first constructor and supplied by the caller in the second.
 */
using SharpDepend.Datatypes;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands
{
	class ConnectOutputCommand : BaseCommand
	{
        ModuleOutput mPreviousOutput;
        ModuleOutput mOutput;
        ModuleInput mConnectoToInput;
        BaseModulizerUI mNodisizer;
        ModulizerUIv2 mNodisizer2;
        /// <summary>
        /// False until the first Execute. The first run skips UI navigation and rebuilding, and
        /// only later redos do it.
        /// </summary>
        bool mUserNotFirst;
        public override object[] ReferenceObjects
        {
            get
            {
                return this.RefereceObject(mOutput, mConnectoToInput);
            }
        }
        public ConnectOutputCommand(BaseModulizerUI modisizer, ModuleOutput output, ModuleInput connectToInput)
        {
            this.mNodisizer = modisizer;
            this.mOutput = output;
            this.mConnectoToInput = connectToInput;
            // Captured before the connection is made, so UnExecute can restore what the input was
            // connected to.
            this.mPreviousOutput = connectToInput.FromOutput;
        }
        public ConnectOutputCommand(ModulizerUIv2 modisizer, ModuleOutput output, ModuleInput connectToInput, ModuleOutput wasConnectedToPeviousOutput)
        {
            this.mNodisizer2 = modisizer;
            this.mOutput = output;
            this.mConnectoToInput = connectToInput;
            this.mPreviousOutput = wasConnectedToPeviousOutput;
        }
        protected override void Execute()
        {
            // Connects the link again on every Execute, including redo after an undo.
            mOutput.AddInput(mConnectoToInput);

            if (mNodisizer2 != null)
            {
                if (mUserNotFirst)
                    mNodisizer2.GoInto(this.mOutput.Module.ParentModule, true);

                mUserNotFirst = true;
                mNodisizer2.UpdateParameterStates();
            }
            else
            {
                if (mUserNotFirst)
                    mNodisizer.RebuildSynthGraphModuleParent(this.mOutput.Module);
                
                mUserNotFirst = true;
                mNodisizer.UpdateParameterStates();
            }
        }
        protected override void UnExecute()
        {
            mOutput.RemoveInput(mConnectoToInput);
            // Null means the input was not connected before, so undo leaves it unconnected.
            if (mPreviousOutput != null)
            {
                mPreviousOutput.AddInput(mConnectoToInput);
            }
            if (mNodisizer2 != null)
            {
                // Undo always navigates or rebuilds, unlike the first Execute.
                mNodisizer2.GoInto(this.mOutput.Module.ParentModule, true);
                mNodisizer2.UpdateParameterStates();
            }
            else
            {
                mNodisizer.RebuildSynthGraphModuleParent(this.mOutput.Module);
                mNodisizer.UpdateParameterStates();
            }
        }
        public override string ToString()
        {
            return "Connected input.";
        }
    }
}
