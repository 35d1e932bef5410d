/*
 * Moves two or more modules that share one parent into a new GroupModule, and moves them back on
 * undo. Init checks the selection and records the common parent. The first Execute creates the
 * group. Each Execute moves every module from the parent into the group, places the group at the
 * average of their positions and adds it to the parent. UnExecute takes the group out of the
 * parent and returns each module. The parent is cast to GroupModule wherever modules move, and the
 * v2 editor, when present, also re-registers modules with its front end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDepend.Datatypes;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands
{
    /// <summary>
    /// Moves two or more sibling modules into a new GroupModule placed at their average position;
    /// undo moves them back.
    /// </summary>
    class MakeGroupCommand : BaseCommand
    {
        NodisizerAreaHandler mNodisizerArea;

        BaseModulizerUI mNodisizer;

        List<BaseModule> mModules;
        /// <summary>
        /// Common parent of the selection; it is typed as BaseModule and cast to GroupModule for
        /// each move.
        /// </summary>
        BaseModule mParent;

        /// <summary>
        /// Keeps the modules between undo and redo; its ParentModule is set to mParent once, when
        /// it is created.
        /// </summary>
        GroupModule mCreatedGroupModule;
        ModulizerUIv2 mModisizerV2;
        public override object[] ReferenceObjects
        {
            get
            {
                return this.RefereceObject(mParent);
            }
        }
        public MakeGroupCommand(NodisizerAreaHandler nodisizerArea, BaseModulizerUI nodisizer, IEnumerable<BaseModule> modulePanels)
        {
            mNodisizerArea = nodisizerArea;
            mNodisizer = nodisizer;
            
            Init(modulePanels);
        }

        public MakeGroupCommand(ModulizerUIv2 nodisizer, IEnumerable<BaseModule> modulePanels)
        {
            mModisizerV2 = nodisizer;
           
            Init(modulePanels);
        }

        void Init(IEnumerable<BaseModule> modulePanels)
        {
            mParent = null;
            if (modulePanels == null)
                throw new ArgumentNullException("modulePanels");
            
            // Fewer than two modules are rejected.
            if (modulePanels.Count() < 2)
                throw new Exception("A module group must have at least 2 modules.");

            // The first module fixes the parent, and each later module must match it by reference.
            foreach (var mod in modulePanels)
            {
                if (mParent == null)
                {
                    mParent = mod.ParentModule;
                }
                else if (mParent != mod.ParentModule)
                    throw new Exception("Modules that will be added to a group must contains in the same module parent.");
            }
            // Reached only when every module has a null ParentModule, because a later non-null
            // parent would replace a null one and a later null parent would fail the match.
            if (mParent == null)
                throw new Exception("Modules do not includes in any parent module.");

            // Copied so the command keeps its own order, which drives the position sum and
            // supplies mModules[0] for navigation.
            mModules = new List<BaseModule>(modulePanels);
        }
        protected override void Execute()
        {
            // The group is created once and reused on redo so references to it stay valid.
            if (mCreatedGroupModule == null)
            {
                mCreatedGroupModule = new GroupModule(mModisizerV2 != null ? mModisizerV2.mModuleManager : mNodisizer.Modulizer.mModuleManager);
                mCreatedGroupModule.ParentModule = this.mParent;
            }

            // Reset on each run, so a redo recomputes the average from the current positions.
            Vector4 location = Vector4.Zero;
            foreach (var mod in mModules)
            {
                // Top modules are re-registered with the front end before they move into the
                // group.
                if (mod.IsTopModule() && mModisizerV2 != null)
                {
                    // Removing with false and adding with true switches the module's front-end
                    // flag; UnExecute swaps it back.
                    this.mModisizerV2.FrontEnd.RemoveModule(mod, false);
                    this.mModisizerV2.FrontEnd.AddModule(mod, true);
                }
                (mParent as GroupModule).ExcludeSubModule(mod);
                mCreatedGroupModule.IncludeSubModule(mod);
                location += mod.GuiPosition;
            }
            // Averages the positions. Example: modules at (0,0) and (100,50) put the group at
            // (50,25).
            location /= mModules.Count();
            // The group gets its position before it is added to the parent.
            mCreatedGroupModule.GuiPosition = location;
            (mParent as GroupModule).AddSubModule(mCreatedGroupModule);
            if (mModisizerV2 != null)
            {
                // Navigates to the parent of mModules[0] as it stands after the move.
                mModisizerV2.GoInto(this.mModules[0].ParentModule, true);
            }
            else
            {
                mNodisizer.RebuildSynthGraphModuleParent(this.mModules[0]);
            }
        }

        /// <summary>
        /// Reverses Execute in order: the group leaves the parent first, then each module is moved
        /// back.
        /// </summary>
        protected override void UnExecute()
        {
            (mParent as GroupModule).RemoveSubModule(mCreatedGroupModule);
            foreach (var mod in mModules)
            {
                mCreatedGroupModule.ExcludeSubModule(mod);
                (mParent as GroupModule).IncludeSubModule(mod);
                // Tests whether mParent is the root, where Execute tested each module with
                // IsTopModule; when true, the front-end flags are swapped back and the module's UI
                // is refreshed.
                if (mParent.IsRootModule() && mModisizerV2 != null)
                {
                    this.mModisizerV2.FrontEnd.RemoveModule(mod, true);
                    this.mModisizerV2.FrontEnd.AddModule(mod, false);
                    this.mModisizerV2.UpdateModuleUIUp(mod);
                }
            }
            if (mModisizerV2 != null)
            {
                // Unlike Execute, undo also clears the editor selection before it refreshes.
                mModisizerV2.TrackArea.Editor.SelectorHandler.ClearSelection();
                mModisizerV2.GoInto(this.mModules[0].ParentModule, true);
            }
            else
            {

                mNodisizerArea.Editor.SelectorHandler.ClearSelection();
                mNodisizer.RebuildSynthGraphModuleParent(this.mModules[0]);
            }
        }
        public override string ToString()
        {
            return "Make group";
        }
    }
}
