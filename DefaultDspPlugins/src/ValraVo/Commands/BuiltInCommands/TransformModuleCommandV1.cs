/*
 * An undoable transform of one or more module panels. The modules behind the panels are captured
 * when the command is built. After the base class applies or reverts the transform, the UI is
 * rebuilt if it is showing a container other than the first module's parent. The change then
 * becomes visible where it happened.
 */
using System.Collections.Generic;
using System.Linq;
using ValraVo;
using ValraVo.Commands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using ValraVo.TrackArea;

namespace ValraVo.Commands.BuiltInCommands
{
    internal class TransformModuleCommandV1 : BaseTransformCommand<ModulePanel, BasicSequenceState>
    {
        private readonly List<BaseModule> mModules;

        public TransformModuleCommandV1(IValraVoApplication application, BaseModulizerUI nodisizer,
            IBaseAreaInterface baseArea, IEnumerable<ModulePanel> modulePanels)
            : base(application, baseArea, modulePanels)
        {
            // Turns off index snapping in the base transform.
            NoIndexSnap = true;
            this.mNodisizer = nodisizer;
            // At least one panel is needed: the rebuild check reads mModules[0].
            mModules = new List<BaseModule>(modulePanels.Count());

            foreach (ModulePanel panel in modulePanels)
            {
                mModules.Add(panel.Module);
            }

        }

        public override object[] ReferenceObjects => null;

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

        public override string ToString()
        {
            return "Transformed module.";
        }

        private void RebuildGraphicsIfNessesary()
        {
            // Only the first module's parent is checked, so all moved modules are taken to share
            // one container.
            if (mNodisizer.CurrentModuleContainer != mModules[0].ParentModule)
            {
                mNodisizer.RebuildSynthGraphModuleParent(mModules[0]);
            }
        }

        private ModulizerUIv2 mNodisizer1;
        private BaseModulizerUI mNodisizer;
    }
}
