/*
 * Clones a set of sibling modules, shifts the copies to the right of the originals, and wraps each
 * copy's placement in an AddModuleCommand that is merged into this command. The first Execute
 * builds the clones, attaches them to the shared parent and creates those child commands. On redo
 * the clones already exist, so Execute creates nothing, and OnExecuted copies each original's
 * connections onto its clone by index. Undo strips the clones' links, and the view is refreshed
 * after both execute and undo. Whichever editor field is non-null chooses the module manager and
 * the refresh path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDepend.Datatypes;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands
{
    /// <summary>
    /// Clones modules sharing one parent, shifting the clones right; each clone's add is merged as
    /// a child command.
    /// </summary>
    class DuplicateModuleCommand : BaseCommand
    {
        NodisizerAreaHandler mNodisizerArea;
        /// <summary>
        /// Shared parent of every module in mModules, fixed by InitParent; the clones are attached
        /// to it.
        /// </summary>
        IModuleContainer mParentModule;
        /// <summary>
        /// Kept so the merged child commands share the clone instances for redo.
        /// </summary>
        List<AddModuleCommand> mAddCommands = new List<AddModuleCommand>();
        /// <summary>
        /// Originals in the caller's order; the module at index i pairs with the clone at index i
        /// in mNewModules.
        /// </summary>
        List<BaseModule> mModules;
        /// <summary>
        /// Null until the first Execute, which is how Execute tells the first run from a redo.
        /// </summary>
        List<BaseModule> mNewModules;
        BaseModulizerUI mNodisizer;
        /// <summary>
        /// False until the first OnExecuted completes; after that, every OnExecuted copies
        /// connections onto the clones.
        /// </summary>
        bool mOnce;
        public override object[] ReferenceObjects
        {
            get
            {
                // Lists the originals first and then their clones.
                List<object> references = new List<object>();

                foreach (var mod in mModules)
                    references.Add(mod);

                foreach (var mod in mNewModules)
                    references.Add(mod);

                return references.ToArray();
            }
        }
        private ModulizerTrackArea mNodisizerAreaV2;
        private ModulizerUIv2 mNodisizerV2;
        public List<BaseModule> NewModules
        {
            get { return mNewModules; }
        }
        public DuplicateModuleCommand(NodisizerAreaHandler nodisizerArea, BaseModulizerUI nodisizer, IEnumerable<BaseModule> modules)
        {
            mNodisizerArea = nodisizerArea;
            mNodisizer = nodisizer;
            // Copied into a list once so that the count check and the index pairing later on see
            // the same stable sequence.
            mModules = modules.ToList();
            InitParent(modules);
        }

        public DuplicateModuleCommand(ModulizerTrackArea nodisizerArea, ModulizerUIv2 mNodisizer1, IEnumerable<BaseModule> modules)
        {
            mNodisizerAreaV2 = nodisizerArea;
            this.mNodisizerV2 = mNodisizer1;
            mModules = modules.ToList();
            InitParent(modules);
        }
        void InitParent(IEnumerable<BaseModule> modules)
        {
            // Checks the copied list, so an empty selection fails before any parent lookup is
            // made.
            if (mModules.Count == 0)
                throw new ArgumentException("There must be at least one module to duplicate.");
            foreach (var mod in modules)
            {
                // The first module fixes the parent, and each later module must have that same
                // parent object.
                if (mParentModule == null)
                {
                    mParentModule = mod.ParentModule as IModuleContainer;
                    if (mParentModule == null)
                        throw new Exception("Parent module must be an IModuleContainer.");
                }
                else if (mParentModule != mod.ParentModule)
                {
                    throw new Exception("Modules that will be duplicated must contains in the same module parent.");
                }
            }
        }
        protected override void Execute()
        {
            // Cloning happens only once; redo reuses the same clones through the merged add
            // commands.
            if (mNewModules == null)
            {
                mNewModules = new List<BaseModule>(mModules.Count);
                double minX = double.MaxValue;
                double maxX = double.MinValue;
                foreach (BaseModule mod in mModules)
                {
                    minX = Math.Min(mod.GuiPosition.X, minX);
                    // Each module is treated as 40 units wide, so the offset clears the whole
                    // selection. Example: X positions 100 and 300 give 100 to 340, a shift of 240.
                    maxX = Math.Max(mod.GuiPosition.X + 40, maxX);
                }
                // Every clone is offset by the width of the whole span, so the copies keep their
                // relative layout.
                var distance = maxX - minX;
                foreach (BaseModule mod in mModules)
                {
                    BaseModule newMod = null;
                    if(mNodisizerV2 != null)
                        newMod = mod.Clone(mNodisizerV2.mModuleManager);
                    else
                        newMod = mod.Clone(mNodisizer.Modulizer.mModuleManager);

                    var location = mod.GuiPosition;
                    // Only the X component is offset.
                    location.X += distance;
                    mNewModules.Add(newMod);
                    // The clone is attached before its AddModuleCommand is built, because that
                    // command reads the parent from the module.
                    mParentModule.AddSubModule(newMod);

                    // The shifted location goes to the command, whose Execute assigns it to the
                    // clone's GuiPosition.
                    AddModuleCommand command = null;
                    if (mNodisizerV2 != null)
                        command = new AddModuleCommand(mNodisizerV2, location, newMod);
                    else
                        command = new AddModuleCommand(mNodisizer, location, newMod);

                    mAddCommands.Add(command);
                    Merge(command);
                }
            }
        }
        protected override void OnExecuted()
        {
            // Connections are copied from the originals only on redo, not on the first run.
            if (mOnce)
            {
                for (int i = 0; i < mNewModules.Count; i++)
                {
                    var newModule = mNewModules[i];
                    // Relies on mNewModules holding clones in the same order as mModules.
                    var oldModule = mModules[i];
                    // ImitateConnection gets the same module manager that Clone used.
                    if(mNodisizerV2 != null)
                        newModule.ImitateConnection(mNodisizerV2.mModuleManager, oldModule);
                    else
                        newModule.ImitateConnection(mNodisizer.Modulizer.mModuleManager, oldModule);
                }
            }
            // Set after the check so that the first OnExecuted never copies connections.
            mOnce = true;
            if (mNodisizerV2 != null)
            {
                mNodisizerV2.TrackArea.Editor.SelectorHandler.ClearSelection();
                // mModules[0] stands for the whole selection because InitParent ensured that every
                // module shares its parent.
                mNodisizerV2.GoInto(this.mModules[0].ParentModule, true);
                mNodisizerV2.UpdateModuleUIUp(this.mModules[0].ParentModule);
                mNodisizerV2.UpdateParameterStates();
            }
            else
            {
                mNodisizerArea.Editor.SelectorHandler.ClearSelection();
                mNodisizer.RebuildSynthGraphModuleParent(this.mModules[0]);
                mNodisizer.UpdateParameterStates();
            }
        }
        protected override void UnExecute()
        {
            // Undo only strips the clones' connections; the merged add commands handle detaching
            // the modules.
            foreach (var mod in mNewModules)
            {
                // Removes the clones' links, which OnExecuted rebuilds from the originals on the
                // next redo.
                mod.ClearAllConnections();
            }
        }
        /// <summary>
        /// Repeats OnExecuted's refresh so that the view also shows the shared parent after undo.
        /// </summary>
        protected override void OnUnExecuted()
        {
            if (mNodisizerV2 != null)
            {
                mNodisizerV2.TrackArea.Editor.SelectorHandler.ClearSelection();
                mNodisizerV2.GoInto(this.mModules[0].ParentModule, true);
                mNodisizerV2.UpdateModuleUIUp(this.mModules[0].ParentModule);
                mNodisizerV2.UpdateParameterStates();
            }
            else
            {
                mNodisizerArea.Editor.SelectorHandler.ClearSelection();
                mNodisizer.RebuildSynthGraphModuleParent(this.mModules[0]);
                mNodisizer.UpdateParameterStates();
            }
        }
        public override string ToString()
        {
            return "Duplicate modules.";
        }
    }
}
