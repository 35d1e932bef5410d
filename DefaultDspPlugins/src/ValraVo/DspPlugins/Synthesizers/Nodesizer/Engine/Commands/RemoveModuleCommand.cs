/*
 * Removes a module from its parent as an undoable step, cutting every link of the module and of
 * everything nested inside it. Execute records each connected input's source and each connected
 * output's inputs in two maps, detaches the module, unregisters its descendants from the module
 * manager, and then refreshes whichever editor was supplied. UnExecute registers the descendants
 * again, reattaches the module, replays both maps and empties them. As a result the maps hold data
 * only between an Execute and the UnExecute that follows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using SharpDepend.Datatypes;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands
{
	/// <summary>
	/// Undoable removal of a module and, for containers, its whole subtree, with every link inside
	/// that subtree recorded for undo.
	/// </summary>
	public class RemoveModuleCommand : BaseCommand
	{
        NodisizerAreaHandler mNodisizerArea;
        IModuleContainer mParentModule;
        BaseModule mModule;
        BaseModulizerUI mNodisizer;
        ModulizerUIv2 mNodisizerV2;
        /// <summary>
        /// Set by UnExecute only when the older editor is in use, to the panel created for the
        /// restored module.
        /// </summary>
        public ModulePanel ModulePanel
        {
            get;
            private set;
        }

        /// <summary>
        /// Keys are inputs anywhere in the removed subtree; values are their former source outputs,
        /// which may lie outside the subtree.
        /// </summary>
        Dictionary<ModuleInput, ModuleOutput> mCurrentInputConnections = new Dictionary<ModuleInput, ModuleOutput>();
        /// <summary>
        /// Each output's inputs are stored last to first, because DisconnectOutputs walks the list
        /// backwards.
        /// </summary>
        Dictionary<ModuleOutput, List<ModuleInput>> mCurrentOutputConnections = new Dictionary<ModuleOutput, List<ModuleInput>>();
        public override object[] ReferenceObjects
        {
            get
            {
                return this.RefereceObject(mModule);
            }
        }
        public RemoveModuleCommand(NodisizerAreaHandler nodisizerArea, BaseModulizerUI nodisizer, BaseModule module)
        {
            // Only this constructor checks its arguments; the v2 constructor reads
            // module.ParentModule directly.
            if (nodisizerArea == null)
                throw new ArgumentNullException("nodisizerArea");
            if (nodisizer == null)
                throw new ArgumentNullException("nodisizer");
            if (module == null)
                throw new ArgumentNullException("module");

            this.mNodisizerArea = nodisizerArea;
            this.mNodisizer = nodisizer;
            this.mModule = module;
            // The parent is captured up front because Execute detaches the module.
            this.mParentModule = module.ParentModule as IModuleContainer;
        }
        public RemoveModuleCommand(ModulizerUIv2 mNodisizer1, BaseModule module)
        {
            this.mNodisizerV2 = mNodisizer1;
            this.mModule = module;
            this.mParentModule = module.ParentModule as IModuleContainer;
        }
        protected override void Execute()
        {
            mCurrentInputConnections.Clear();
            mCurrentOutputConnections.Clear();
            // Read before removal because the view is refreshed on the old parent afterwards.
            var oldParent = this.mModule.ParentModule;
            // Links are cut before removal while the modules are still reachable; the captured
            // maps drive undo.
            DisconnectInputs(mModule);
            DisconnectOutputs(mModule);
            // Detaches from the parent captured at construction.
            mParentModule.RemoveSubModule(mModule);
            // Only the submodules are removed from the module manager; the module itself is only
            // detached from its parent.
            RemoveSubModulesFromEngine(mModule);

            if (mNodisizerV2 != null)
            {
                mNodisizerV2.TrackArea.Editor.SelectorHandler.ClearSelection();
                mNodisizerV2.UpdateModuleUIUp(oldParent);
                // Read after RemoveSubModule, so the flag reflects whatever ParentModule the
                // detached module now reports.
                bool from = this.mModule.ParentModule != mNodisizerV2.CurrentModuleContainer;
                mNodisizerV2.GoInto(oldParent, from);
                mNodisizerV2.UpdateParameterStates();
            }
            else
            {
                // The older editor rebuilds the whole graph here, while undo rebuilds only around
                // the module's parent.
                mNodisizer.RebuildSynthGraph();
                mNodisizerArea.Editor.SelectorHandler.ClearSelection();
                mNodisizer.UpdateParameterStates();
            }
        }
        /// <summary>
        /// Recurses depth-first so nested containers are unregistered too.
        /// </summary>
        void RemoveSubModulesFromEngine(BaseModule module)
        {
            // A module that is not a container ends the recursion without touching the manager.
            if (module is IModuleContainer)
            {
                foreach (var mod in (module as IModuleContainer).SubModules)
                {
                    if (mNodisizerV2 != null)
                        mNodisizerV2.mModuleManager.RemoveModule(mod);
                    else
                        mNodisizer.Modulizer.mModuleManager.RemoveModule(mod);
                    // Each submodule is unregistered before its own children, which gives a
                    // parent-first, depth-first order.
                    RemoveSubModulesFromEngine(mod);
                }
            }
        }
        /// <summary>
        /// Registers in the same parent-first order that RemoveSubModulesFromEngine used to
        /// unregister; the module itself is left out here, as it was in Execute.
        /// </summary>
        void AddSubModulesToEngine(BaseModule module)
        {
            if (module is IModuleContainer)
            {
                foreach (var mod in (module as IModuleContainer).SubModules)
                {
                    if (mNodisizerV2 != null)
                        mNodisizerV2.mModuleManager.AddModule(mod);
                    else
                        mNodisizer.Modulizer.mModuleManager.AddModule(mod);
                    AddSubModulesToEngine(mod);
                }
            }
        }
        /// <summary>
        /// Records each source before clearing it, so undo can set FromOutput back directly; the
        /// method then recurses into containers.
        /// </summary>
        void DisconnectInputs(BaseModule fromModule)
        {
            foreach (ModuleInput mInput in fromModule.Inputs)
            {
                if (mInput.IsConnected)
                {
                    // Add throws on a duplicate key, which is why the maps are cleared at the
                    // start of each Execute.
                    mCurrentInputConnections.Add(mInput, mInput.FromOutput);
                    mInput.FromOutput = null;
                }
            }
            if (fromModule is IModuleContainer)
            {
                foreach (var submodul in (fromModule as IModuleContainer).SubModules)
                {
                    DisconnectInputs(submodul);
                }
            }
        }
        void DisconnectOutputs(BaseModule fromModule)
        {
            foreach (ModuleOutput mOutput in fromModule.Outputs)
            {
                if (mOutput.IsConnected)
                {
                    // Dictionary.Add throws if this output is already a key; Execute empties the
                    // map before each run.
                    mCurrentOutputConnections.Add(mOutput, new List<ModuleInput>());
                    // Backwards because RemoveInput shrinks the list being walked.
                    for (int i = mOutput.ConnectedInputs.Count - 1; i >= 0; i--)
                    {
                        ModuleInput mInput = mOutput.ConnectedInputs[i];
                        mCurrentOutputConnections[mOutput].Add(mInput);
                        mOutput.RemoveInput(mInput);
                    }
                }
            }
            if (fromModule is IModuleContainer)
            {
                foreach (var submodul in (fromModule as IModuleContainer).SubModules)
                {
                    DisconnectOutputs(submodul);
                }
            }
        }
        protected override void UnExecute()
        {
            // Submodules are registered before the module is reattached and relinked, reversing
            // Execute's order.
            AddSubModulesToEngine(mModule);
            // Reattaches to the parent captured at construction, since the module no longer
            // reports it.
            mParentModule.AddSubModule(mModule);
            if (mNodisizerV2 == null)
                ModulePanel = mNodisizer.CreateModulePanel(mModule);
            // Inputs are relinked first and outputs second, the same order in which Execute cut
            // them.
            ConnectInputs();
            ConnectOutputs();
            // Emptied after the replay so the next Execute records into fresh maps.
            mCurrentInputConnections.Clear();
            mCurrentOutputConnections.Clear();



            if (mNodisizerV2 != null)
            {
                // The view goes to the parent that the module was just reattached to.
                mNodisizerV2.GoInto(mModule.ParentModule, true);
                mNodisizerV2.UpdateModuleUIUp(mModule.ParentModule);
                mNodisizerV2.UpdateParameterStates();
            }
            else
            {
                mNodisizer.RebuildSynthGraphModuleParent(mModule);
                mNodisizer.UpdateParameterStates();
            }

        }
        void ConnectInputs()
        {
            // The replay order does not matter here, because each input gets back exactly one
            // source.
            foreach(var pair in mCurrentInputConnections)
            {
                ModuleInput mInput = pair.Key;
                ModuleOutput mOutput = pair.Value;
                mInput.FromOutput = mOutput;
            }
        }
        void ConnectOutputs()
        {
            foreach (var pair in mCurrentOutputConnections)
            {
                ModuleOutput mOutput = pair.Key;
                List<ModuleInput> mInputs = pair.Value;
                // Reverse replay restores the original order that was stored backwards.
                for (int i = mInputs.Count - 1; i >= 0; i--)
                {
                    mOutput.AddInput(mInputs[i]);
                }
            }
        }

        public override void Dispose()
        {
            
            base.Dispose();
        }
        public override string ToString()
        {
            return "Removed module.";
        }
    }
}
