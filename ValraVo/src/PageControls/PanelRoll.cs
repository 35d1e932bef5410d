/*
 * Base for panels that DrumPatternRoll shows one at a time. It keeps the application and requires
 * selected pattern and track properties, plus an Initialize step that runs once after
 * construction, when the panel is registered.
 */
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;

namespace ValraVo.PageControls
{
    public abstract class PanelRoll : Panel
    {
        public PanelRoll(BasicGuiManager engineCore, IValraVoApplication application) : base(engineCore)
        {
            this.Application = application;
        }

        public abstract SoundEngine3.SequenceContent.Pattern SelectedPattern { get; set; }
        public abstract SoundEngine3.SequenceContent.Track SelectedTrack { get; set; }
        protected IValraVoApplication Application { get; private set; }
        public abstract void Initialize();
        

    }
}
