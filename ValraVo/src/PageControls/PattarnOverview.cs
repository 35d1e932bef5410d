/*
 * Shows the patterns of the current pattern group as a scrolling grid of play/stop buttons, with a
 * miniature of each pattern drawn over its button. OnInitialize stores the application and the
 * pattern overview host that the other members use, and OnGuiInitialize creates the scroll panel
 * that AddPattern fills. Each pattern's button and render Reference are kept in dictionaries that
 * AddPattern and RemovePattern change together. UpdateButtons lays the buttons out, and OnDrawGui
 * draws each reference inside its button. Activating or deactivating a button starts or stops its
 * pattern through PatternGroups, while sequencer stops and the song sync method push state back
 * onto the buttons.
 */
namespace ValraVo.PageControls
{
    using System;
    using System.Collections.Generic;

    using ValraVo.Graphics;
    using ValraVo.Graphics.Components;
    using ValraVo.Touch.Events;

    using SoundEngine3;
    using SoundEngine3.SequenceContent;
    using SoundEngine3.Internal;
    using ValraVo.ApplicationInterface;
    using SharpDepend.Classes.Threading;
    using SharpDepend.Datatypes;

    public class PattarnOverview : FullGraphicsDevicePageControl
    {
        private const string MUSICMENU_STOP =
            "Images/Icons/musicmenu_stop.png";

        private const string MUSICMENU_PLAY = 
            "Images/Icons/musicmenu_play.png";

        private IValraVoApplication mApplication;
        private IPatternOverviewInterface mPatternOverview;

        /// <summary>
        /// Reference per pattern that OnDrawGui renders into the pattern's button. FromSong
        /// patterns get a reference to their real pattern, others to their dummy pattern.
        /// </summary>
        private Dictionary<PatternInfo, Reference> m_fakeReferenceForPatterns;
        private Dictionary<PatternInfo, Button> m_buttonsForPatterns;
        /// <summary>
        /// m_buttons keeps insertion order, which sets each button's grid slot in UpdateButtons.
        /// m_buttonsForPatterns maps a pattern to its button.
        /// </summary>
        private List<Button> m_buttons = new List<Button>();

        private ScrollPanel m_scrollPanel;
        private SequencerState mLastState;

        /// <summary>
        /// Dummy pattern of the button under the latest touch down, cleared on every touch up.
        /// </summary>
        public Pattern PressedPattern { get; private set; }

        SharpDepend.Classes.Threading.ThreadChecker mThreadCheck;

        public PattarnOverview()
        {
            m_fakeReferenceForPatterns = new Dictionary<PatternInfo,Reference>();
            m_buttonsForPatterns = new Dictionary<PatternInfo,Button>();
            mThreadCheck = new ThreadChecker();
        }

        /// <summary>
        /// Follows the tag chain set up in AddPattern, from button to background panel to active
        /// panel to PatternInfo, to find the pattern under the touch. It returns false whether or
        /// not a button was hit.
        /// </summary>
        private bool GraphicsDisplay_PointDown(ref TouchLocation location, int id, int touchCount)
        {
            foreach (Button btn in m_buttons)
            {
                if(btn.IsMouseOver(location.X, location.Y, id))
                {
                    Panel panel = (Panel)btn.Tag;
                    Panel panel2 = (Panel)panel.Tag;
                    PatternInfo info = (PatternInfo)panel2.Tag;

                    PressedPattern = info.DummyPattern;

                    return false;
                }
            }

            return false;
        }

        private void GraphicsDisplay_PointUp(ref TouchLocation location, int id, int touchCount)
        {
            PressedPattern = null;
        }

        /// <summary>
        /// The scroll panel fills the main panel by percentage and has a fixed area height of 1000.
        /// Rescaling the main panel runs the grid layout again.
        /// </summary>
        public override void OnGuiInitialize(ValraVo.Graphics.GUI.BasicGuiManager gui)
        {
            gui.MainPanel.Events.OnScaleChanged += 
                Events_OnScaleChanged;

            m_scrollPanel = new ScrollPanel(gui, true);
            m_scrollPanel.DimensionInProcent = true;
            m_scrollPanel.Width = 100;
            m_scrollPanel.Height = 100;
            m_scrollPanel.setLockedWidth(true);
            m_scrollPanel.setAreaHeight(1000);
            m_scrollPanel.setBackgroundColor(new Color(255, 15, 16, 14));
            
            gui.MainPanel.AddPart(m_scrollPanel);

            GraphicsDisplay.PointDown +=
                GraphicsDisplay_PointDown;

            this.GraphicsDisplay.PointUp +=
                GraphicsDisplay_PointUp;
        }

        private void Events_OnScaleChanged()
        {
            UpdateButtons();
        }

        public override IGraphicsHostInterface OnInitialize(IValraVoApplication application)
        {
            mApplication = application;
            mPatternOverview = application.Core.ZSController.HostApplication.PatternOverviewInterface;

            application.Core.SoundEngine.OnSequencerStateChanged +=
                SoundEngine_OnSequencerStateChanged;

            return mPatternOverview;
        }

        /// <summary>
        /// The check runs inside InvokeLater, so mLastState is read and written there. All buttons
        /// are switched off only when a Stop arrives while the previous state was also Stop, so a
        /// single Stop after playing leaves them as they are.
        /// </summary>
        private void SoundEngine_OnSequencerStateChanged(SequencerState state)
        {
            mApplication.Core.ZSController.InvokeLater(
                () => 
                {
                    if( state == SequencerState.Stop &&
                        mLastState == SequencerState.Stop)
                    {
                        StopAllPatterns();
                    }

                    mLastState = state;
                    
                });
        }

        /// <summary>
        /// Sets IsActivated to false on each button. It changes no icon and makes no call to
        /// PatternGroups.
        /// </summary>
        internal void StopAllPatterns()
        {
            mThreadCheck.Check();

            foreach (var item in m_buttonsForPatterns)
            {
                item.Value.IsActivated = false;
            }
        }

        internal void AddPattern(PatternInfo patternInfo)
        {
            mThreadCheck.Check();

            // Changes to the button collections are made while holding the display's Locker.
            lock (this.GuiManager.Display.Locker)
            {
                // Adding the same PatternInfo twice throws. For this reason
                // RefreshCurrentPatternGroup removes each pattern before adding it again.
                if (m_buttonsForPatterns.ContainsKey(patternInfo))
                    throw new Exception("This pattern already exist.");

                Button button = new Button(GuiManager);
                button.ActiveButton = true;
                button.SetButtonColor(Color.Transparent);

                Panel backgroundPanel = new Panel(GuiManager);
                backgroundPanel.DimensionInProcent = true;
                backgroundPanel.Width = 100;
                backgroundPanel.Height = 100;
                backgroundPanel.BackgroundColor = Color.Transparent;

                button.AddPart(backgroundPanel);

                // A thin strip, 3 percent wide and full height, shown only while the pattern is
                // activated.
                Panel activePanel = new Panel(GuiManager);
                activePanel.DimensionInProcent = true;
                activePanel.Width = 3;
                activePanel.Height = 100;

                activePanel.BackgroundColor = Color.LightSkyBlue;
                activePanel.Visible = false;

                button.AddPart(activePanel);
  
                // The tag chain lets the touch and activation handlers get from a button to its
                // active strip and PatternInfo without a separate lookup.
                button.Tag = backgroundPanel;
                backgroundPanel.Tag = activePanel;
                activePanel.Tag = patternInfo;

                // A pattern that is already playing starts out activated with the stop icon.
                if (mApplication.Core.PatternGroups.IsPlaying(patternInfo))
                {
                    button.setTextureIcon(MUSICMENU_STOP);
                    button.IsActivated = true;
                }
                else
                {
                    button.setTextureIcon(MUSICMENU_PLAY);
                }

                button.OnActivate += Button_OnActivate;
                button.OnDeactivate += Button_OnDeactivate;

                m_buttons.Add(button);

                m_scrollPanel.AddComponent(button);

                m_buttonsForPatterns.Add(patternInfo, button);

                Reference reference = null; 

                if( patternInfo.FromSong)
                {
                    reference = _HiddenFeatures.CreateReference(
                    mApplication.Core.SoundEngine,
                    patternInfo.RealPattern);
                }
                else
                {
                    reference = _HiddenFeatures.CreateReference(
                        mApplication.Core.SoundEngine,
                        patternInfo.DummyPattern);
                }

                m_fakeReferenceForPatterns.Add(
                    patternInfo, 
                    reference);

                // Each add lays out every button again, so adding n patterns runs n layouts.
                UpdateButtons();
            }
        }

        /// <summary>
        /// Removing an unknown pattern throws. The button, its dictionary entry and its reference
        /// are dropped together, so OnDrawGui never looks up a missing reference.
        /// </summary>
        internal void RemovePattern(PatternInfo pattern)
        {
            mThreadCheck.Check();

            lock (this.GuiManager.Display.Locker)
            {
                if (m_buttonsForPatterns.ContainsKey(pattern))
                {
                    Button button = m_buttonsForPatterns[pattern];
                    m_buttons.Remove(button);
                    m_scrollPanel.RemoveComponent(button);
                    m_buttonsForPatterns.Remove(pattern);
                    m_fakeReferenceForPatterns.Remove(pattern);

                    UpdateButtons();
                }
                else
                    throw new Exception("This pattern do not exist exist.");
            }
        }

        /// <summary>
        /// Lays buttons out five per row. Each is a fifth of the render width and a quarter of the
        /// render height, with row and column taken from the button's index in m_buttons. With a
        /// 1000 by 800 render size, each button is 200 by 200, and the button at index 7 sits at
        /// column 2, row 1, so X = 400 and Y = 200.
        /// </summary>
        private void UpdateButtons()
        {
            int patterns = m_buttonsForPatterns.Count;
 
            float xbtn = 5;

            float width = mPatternOverview.CurrentGraphicsHost.GraphicsDevice.RenderWidth;
            float height = mPatternOverview.CurrentGraphicsHost.GraphicsDevice.RenderHeight;

            for (int i = 0; i < m_buttons.Count; i++)
            {
                Button btn = m_buttons[i];

                btn.Width = (width / xbtn);
                btn.Height = height / 4;
                
                btn.X = btn.Width * (i % (int)xbtn) + 0;
                btn.Y = btn.Height * (i / (int)xbtn) + 0;
            }
        }

        /// <summary>
        /// Keys are copied into patternInfos first because RemovePattern changes the dictionary
        /// that would otherwise be enumerated. Removing and re-adding every pattern rebuilds each
        /// button, so its icon and activation come again from PatternGroups.IsPlaying, and
        /// m_buttons order follows the order the keys were copied in.
        /// </summary>
        internal void RefreshCurrentPatternGroup()
        {
            mThreadCheck.Check();

            patternInfos.AddRange(m_buttonsForPatterns.Keys);

            foreach (var item in patternInfos)
            {
                RemovePattern(item);
            }

            foreach (var item in patternInfos)
            {
                AddPattern(item);
            }

            // Clearing the shared list leaves it empty for the next call.
            patternInfos.Clear();
        }

        List<PatternInfo> patternInfos = new List<PatternInfo>();

        /// <summary>
        /// The strip and stop icon are shown before PlayPattern is called. When PlayPattern returns
        /// false, both are reverted and the button is switched back through
        /// UnActivateWithoutEvents.
        /// </summary>
        private void Button_OnActivate(object sender, double x, double y, int id)
        {
            Button button = (Button)sender;
            Panel activePanel = (Panel)((Panel)button.Tag).Tag;
            PatternInfo info = (PatternInfo)activePanel.Tag;

            activePanel.Visible = true;
            button.setTextureIcon(MUSICMENU_STOP);

            if (!mApplication.Core.PatternGroups.PlayPattern(info))
            {
                activePanel.Visible = false;
                button.setTextureIcon(MUSICMENU_PLAY);
                button.UnActivateWithoutEvents();
            }
        }

        /// <summary>
        /// Hides the strip, restores the play icon and stops the pattern through PatternGroups.
        /// </summary>
        private void Button_OnDeactivate(object sender, double x, double y, int id)
        {
            Button button = (Button)sender;
            Panel activePanel = (Panel)((Panel)button.Tag).Tag;
            PatternInfo info = (PatternInfo)activePanel.Tag;

            activePanel.Visible = false;
            button.setTextureIcon(MUSICMENU_PLAY);

            mApplication.Core.PatternGroups.StopPattern(info);
        }

        /// <summary>
        /// After the base GUI is drawn, each pattern's reference is rendered within the screen
        /// bounds of its button.
        /// </summary>
        protected override void OnDrawGui()
        {
            base.OnDrawGui();


            foreach (var item in m_buttonsForPatterns)
            {
                Panel panel = item.Value;

                Reference fakeRef = m_fakeReferenceForPatterns[item.Key];

                mApplication.Core.TrackAreaManager.RenderReferenceVirtual(
                    fakeRef,
                    mPatternOverview.CurrentGraphicsHost.GraphicsDevice,
                    panel.RealX,
                    panel.RealX + panel.RealWidth,
                    panel.RealY,
                    panel.RealY + panel.RealHeight);
            }
        }

        /// <summary>
        /// Only FromSong patterns are synchronised. Each such button is set activated with the stop
        /// icon, or deactivated with the play icon, to match PatternGroups.IsPlaying.
        /// </summary>
        internal void UpdateInSongPatternSates()
        {
            mThreadCheck.Check();

            foreach (var item in m_buttonsForPatterns)
            {
                // Get pattern from buttons
                var pattern = item.Key;

                // Only for song from song patterns.
                if (!pattern.FromSong)
                    continue;
 
                var button = item.Value;

                if (mApplication.Core.PatternGroups.IsPlaying(pattern))
                {
                    button.ActivateWithoutEvents();
                    button.setTextureIcon(MUSICMENU_STOP);
                }
                else
                {
                    button.UnActivateWithoutEvents();
                    button.setTextureIcon(MUSICMENU_PLAY);
                }

            }
        }
    }
}
