/*
 * Page that shows one PanelRoll at a time, filling the main GUI panel, and passes it the pattern
 * and track the controller selects. OnInitialize hooks the controller's selection events and
 * returns the drum-pattern-roll host interface. OnGuiInitialize then builds a piano roll and a
 * drum-pad panel; the first one registered, the piano, becomes the current panel.
 */
using System.Collections.Generic;
using SharpDepend.Datatypes;
using SoundEngine3.SequenceContent;
using ValraVo.ApplicationInterface;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Resources;

namespace ValraVo.PageControls
{
    public class DrumPatternRoll : FullGraphicsDevicePageControl
    {
        private List<PanelRoll> mPanels = new List<PanelRoll>();
        IDrumPatternRollInterface mDrumPatternRoll;
        private PanelRoll mCurrentPanelRoll;

        public PanelRoll CurrentPanelRoll
        {
            get
            {
                return mCurrentPanelRoll;
            }
            set
            {
                // Assigning the current panel again does nothing. Otherwise the old panel is
                // detached, and the new one is sized to 100 percent in both directions and added
                // to the main panel.
                if (mCurrentPanelRoll != value)
                {
                    if (mCurrentPanelRoll != null)
                        mCurrentPanelRoll.Detach();
                    mCurrentPanelRoll = value;
                    value.DimensionInProcent = true;
                    value.Width = 100;
                    value.Height = 100;
                    GuiManager.MainPanel.AddComponent(value);

                }
            }
        }

        public PanelRoll DrumPad { get; private set; }
        public PanelRoll Piano { get; private set; }

        public override IGraphicsHostInterface OnInitialize(IValraVoApplication application)
        {
            mDrumPatternRoll = application.Core.ZSController.HostApplication.DrumPatternRollInterface;
            application.Core.ZSController.OnSelectedPattern += ZSController_OnSelectedPattern;
            application.Core.ZSController.OnSelectedTrack += ZSController_OnSelectedTrack;

            return mDrumPatternRoll;
        }

        /// <summary>
        /// The selection handlers reach the panel through CurrentPanelRoll, which is set once
        /// OnGuiInitialize has registered a panel.
        /// </summary>
        private void ZSController_OnSelectedPattern(Pattern selectedPattern)
        {
            CurrentPanelRoll.SelectedPattern = selectedPattern;
        }
        internal void OnPatternUpdated(Pattern pattern)
        {
            CurrentPanelRoll.SelectedPattern = pattern;
        }
        private void ZSController_OnSelectedTrack(Track selectedTrack)
        {
            CurrentPanelRoll.SelectedTrack = selectedTrack;
        }

        public override void OnGuiInitialize(BasicGuiManager gui)
        {
            Piano = RegisterPanel(new PianoRolls(gui, Application));
            DrumPad = RegisterPanel(new DrumPads(gui, Application));

        }

        /// <summary>
        /// Adds the panel to mPanels and makes it current only if no panel is current yet, then
        /// runs its Initialize. The call order in OnGuiInitialize therefore decides which panel is
        /// shown first.
        /// </summary>
        private PanelRoll RegisterPanel(PanelRoll panel)
        {
            mPanels.Add(panel);

            if (CurrentPanelRoll == null)
            {
                CurrentPanelRoll = panel;
            }

            panel.Initialize();
            return panel;
        }

    }
}
