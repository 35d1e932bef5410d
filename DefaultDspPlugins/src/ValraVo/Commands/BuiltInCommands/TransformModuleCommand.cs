/*
 * Undoable command that moves or transforms a set of modules in a modulizer editor through the
 * inherited transform logic, then realigns the editor's view. Each constructor supports one editor
 * variant: the older BaseModulizerUI with ModulePanel items, or ModulizerUIv2 with
 * TrackModulePanel items. Each constructor fills exactly one of the two editor fields, and that
 * choice decides the refresh branch. Execute and UnExecute both run the base step first and then
 * compare the editor's current container with the first module's parent.
 */
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Sequencer;
using SoundEngine3.SequenceContent;
using ValraVo.TrackArea;
using System.Linq;
using System.Collections.Generic;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace ValraVo.Commands.BuiltInCommands
{
    internal class TransformModuleCommand : BaseTransformCommand<ITransformSequenceObject, BasicSequenceState>
    {
        public override object[] ReferenceObjects
        {
            get { return null; }
        }

        /// <summary>
        /// Modules in the same order as the panels passed in. Only index 0 is read, so an empty
        /// panel set makes Execute and UnExecute throw.
        /// </summary>
        private List<BaseModule> mModules;
        private BaseModulizerUI mNodisizer;
        private ModulizerUIv2 mNodisizer1;

        /// <summary>
        /// Only panels that implement ITransformSequenceObject reach the base transform, but a
        /// module is collected from every panel.
        /// </summary>
        public TransformModuleCommand(IValraVoApplication application, BaseModulizerUI nodisizer, IBaseAreaInterface baseArea, IEnumerable<ModulePanel> modulePanels)
            : base(application, baseArea, modulePanels.OfType<ITransformSequenceObject>())
        {
            NoIndexSnap = true;
            
            mNodisizer = nodisizer;

            mModules = new List<BaseModule>(modulePanels.Count());
            foreach(var modulePanel in modulePanels)
            {
                mModules.Add(modulePanel.Module);
            }
        }

        /// <summary>
        /// Every element is cast to TrackModulePanel, so any other ITransformSequenceObject throws
        /// InvalidCastException here.
        /// </summary>
        public TransformModuleCommand(IValraVoApplication application, ModulizerUIv2 modisizer1, ModulizerTrackArea baseArea, IEnumerable<ITransformSequenceObject> modulePanels)
            : base(application, baseArea, modulePanels)
        {
            NoIndexSnap = true;

            mNodisizer1 = modisizer1;

            mModules = new List<BaseModule>(modulePanels.Count());
            foreach (var modulePanel in modulePanels)
            {
                mModules.Add(((TrackModulePanel)modulePanel).Module);
            }
        }

        protected override void Execute()
        {
            base.Execute();
            UpdatePosition();
        }

        protected override void UnExecute()
        {
            base.UnExecute();
            UpdatePosition();
        }

        private void UpdatePosition()
		{
            RebuildGraphicsIfNessesary();
		}

        private void RebuildGraphicsIfNessesary()
        {
            // This constructor leaves mNodisizer null, so the v2 editor field has to be tested
            // first.
            if (mNodisizer1 != null)
            {
                // Nothing is rebuilt when the editor already shows the container that holds the
                // first module.
                if (mNodisizer1.CurrentModuleContainer != mModules[0].ParentModule)
                {
                    mNodisizer1.GoInto(mModules[0], true);
                }
            }
            else
            {
                if (mNodisizer.CurrentModuleContainer != mModules[0].ParentModule)
                {
                    mNodisizer.RebuildSynthGraphModuleParent(mModules[0]);
                }
            }
        }

        public override string ToString()
        {
            return "Transformed module.";
        }
    }
}
