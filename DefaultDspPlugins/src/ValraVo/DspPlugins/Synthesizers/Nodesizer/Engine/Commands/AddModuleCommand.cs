/*
 * Undoable command for adding a module to a container, which can undo and redo the add while
 * keeping its wiring. UnExecute records every connection on the module's inputs and outputs in two
 * dictionaries, disconnects them and removes the module from its parent. Execute puts the module
 * back, rewires it from those dictionaries and then empties them. Either pass refreshes whichever
 * of the two UI types was given to the constructor.
 */
using System.Collections.Generic;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using SharpDepend.Datatypes;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands
{
    public class AddModuleCommand : BaseCommand
    {
        /// <summary>
        /// Container taken from the module's parent at construction, so undo and redo always remove
        /// from and re-add to that same container.
        /// </summary>
        IModuleContainer mParentModule;
        BaseModule mModule;
        /// <summary>
        /// Only one of mNodisizer and mNodisizer2 is set, depending on which constructor ran, and
        /// that choice selects the UI refresh path.
        /// </summary>
        BaseModulizerUI mNodisizer;
        ModulizerUIv2 mNodisizer2;
        Vector4 mBound;
        /// <summary>
        /// Stays false until the first UnExecute, so the first Execute does not add the module to
        /// its parent again.
        /// </summary>
        bool mHasBeenRemoved;
        public override object[] ReferenceObjects
        {
            get
            {
                return this.RefereceObject(mParentModule);
            }
        }
        public BaseModule AddedModule
        {
            get { return mModule; }
        }
        /// <summary>
        /// Maps each connected input of the module to the output that fed it, saved by UnExecute.
        /// </summary>
        Dictionary<ModuleInput, ModuleOutput> mCurrentInputConnections = new Dictionary<ModuleInput, ModuleOutput>();
        /// <summary>
        /// Maps each connected output of the module to its inputs, stored in reverse order because
        /// UnExecute walks the list backwards.
        /// </summary>
        Dictionary<ModuleOutput, List<ModuleInput>> mCurrentOutputConnections = new Dictionary<ModuleOutput, List<ModuleInput>>();
        public AddModuleCommand(BaseModulizerUI nodisizer, Vector4 bound, BaseModule module)
        {
            this.mNodisizer = nodisizer;
            this.mModule = module;
            this.mParentModule = module.ParentModule as IModuleContainer;
            this.mBound = bound;
        }
        public AddModuleCommand(ModulizerUIv2 nodisizer, Vector4 bound, BaseModule module)
        {
            this.mNodisizer2 = nodisizer;
            this.mBound = bound;
            this.mParentModule = module.ParentModule as IModuleContainer;
            this.mModule = module;
        }
        protected override void Execute()
        {
            // The position is applied on every Execute, so a redo also restores the module's
            // position.
            mModule.GuiPosition = mBound;
            if (mHasBeenRemoved)
            {
                mParentModule.AddSubModule(mModule);
            }
            foreach (KeyValuePair<ModuleInput, ModuleOutput> pair in mCurrentInputConnections)
            {
                ModuleInput input = pair.Key;
                ModuleOutput output = pair.Value;
                input.FromOutput = output;
            }
            foreach (KeyValuePair<ModuleOutput, List<ModuleInput>> pair in mCurrentOutputConnections)
            {
                ModuleOutput output = pair.Key;
                List<ModuleInput> connectTo = pair.Value;
                // Walking the reversed saved list backwards restores the original order:
                // connections [A,B,C] are saved as [C,B,A] and re-added as A, B, C.
                for (int i = connectTo.Count - 1; i >= 0; i--)
                {
                    output.AddInput(connectTo[i]);
                }
            }
            // Cleared after rewiring so that connections made after this redo are not applied
            // again on a later UnExecute.
            mCurrentInputConnections.Clear();
            mCurrentOutputConnections.Clear();

            if (mNodisizer2 != null)
            {
                // UI navigation only happens for a top-level command, and parameter states are
                // refreshed in both cases.
                if((ParentCommand==null))
                {
                    bool fromTop = this.mModule.ParentModule != mNodisizer2.CurrentModuleContainer;
                    mNodisizer2.GoInto(this.mModule.ParentModule, fromTop);
                    mNodisizer2.UpdateModuleUIUp(this.mModule.ParentModule);
                }
                mNodisizer2.UpdateParameterStates();
            }
            else
            {


                if ((ParentCommand == null))
                {
                    mNodisizer.RebuildSynthGraphModuleParent(this.mModule);
                }

                mNodisizer.UpdateParameterStates();
            }
        }
        protected override void UnExecute()
        {
            mHasBeenRemoved = true;
            // Cleared so Dictionary.Add cannot throw on keys left over from an earlier undo.
            mCurrentInputConnections.Clear();
            mCurrentOutputConnections.Clear();

            foreach (ModuleInput mInput in mModule.Inputs)
            {
                if (mInput.IsConnected)
                {
                    mCurrentInputConnections.Add(mInput, mInput.FromOutput);
                    mInput.FromOutput = null;
                }
            }
            foreach (ModuleOutput mOutput in mModule.Outputs)
            {
                if (mOutput.IsConnected)
                {
                    mCurrentOutputConnections.Add(mOutput, new List<ModuleInput>());
                    // Iterates backwards because RemoveInput is called inside the loop, and
                    // counting down keeps the remaining indices valid as the list changes.
                    for (int i = mOutput.ConnectedInputs.Count - 1; i >= 0; i--)
                    {
                        ModuleInput mInput = mOutput.ConnectedInputs[i];
                        mCurrentOutputConnections[mOutput].Add(mInput);
                        mOutput.RemoveInput(mInput);
                    }
                }
            }

            // The group is read before RemoveSubModule runs, and the UI refresh below uses this
            // saved value.
            var groupModule = mModule.ParentModule as GroupModule;

            mParentModule.RemoveSubModule(mModule);
            if (mNodisizer2 != null)
            {
                if ((ParentCommand == null))
                {
                    bool fromTop = this.mModule.ParentModule != mNodisizer2.CurrentModuleContainer;
                    mNodisizer2.GoInto(groupModule, fromTop);
                    mNodisizer2.UpdateModuleUIUp(groupModule);
                }
                mNodisizer2.UpdateParameterStates();
            }
            else
            {
                if ((ParentCommand == null))
                {
                    mNodisizer.RebuildSynthGraph(groupModule);
                }

                mNodisizer.UpdateParameterStates();
            }
        }
        public override string ToString()
        {
            return "Added module.";
        }
    }
}
