/*
 * Hosts the drum pattern roll page. The constructor creates a multitouch graphics display and
 * places it in RendererPlaceholder. Initialize registers this control as the host's drum pattern
 * roll interface and then builds the DrumPatternRollController with this control as its viewer.
 * The pattern callbacks mirror the host's patterns in PatternList, and the track callbacks do
 * nothing here.
 */
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RaltaTo.Core.Utils;
using ValraVo;
using ValraVo.ApplicationInterface;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZDrumPatternRoll.xaml
    /// </summary>
    public partial class ZDrumPatternRoll : UserControl, IDrumPatternRollInterface, IGraphicsHostInterface, IPage, IViewer<DrumPatternRollController>
    {
        public string Image
        {
            get
            {
                return "Images/Icons/menu_drumpads.png";
            }
        }
        private IValraVoApplication mApplication;

        public ZDrumPatternRoll()
        {
            InitializeComponent();

            this.Name = "DrumPatternRoll";
            // The display is created in the constructor, so CurrentGraphicsHost is already set
            // before Initialize hands this control to the controller.
            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);
            RendererPlaceholder.Children.Add(CurrentGraphicsHost as UIElement);

        }

        public IGraphicsDisplay CurrentGraphicsHost { get; private set; }


        public DrumPatternRollController Controller { get; private set; }
        public void Initialize(IValraVoApplication application)
        {
            this.mApplication = application;
            // The host registration comes first, and only then is the controller constructed.
            mApplication.Core.ZSController.HostApplication.DrumPatternRollInterface = this;
            Controller = new DrumPatternRollController(this, application);


        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }
        public void OnAddTrack(Track instrument)
        {

        }
        public void OnRemoveTrack(Track instrument)
        {
        }

        public void OnSelectTrack(SoundEngine3.SequenceContent.Track instrument)
        {
        }

        public void OnTrackIndexChanged(Track track, int newIndex)
        {
        }

        public void OnAddPattern(Pattern pattern)
        {
            this.PatternList.Items.Add(pattern);
        }

        public void OnRemovePattern(Pattern pattern)
        {
            this.PatternList.Items.Remove(pattern);
        }

        public void OnPatternSelected(Pattern pattern)
        {
            this.PatternList.SelectedItem = pattern;
        }

        public void OnPatternUpdated(Pattern pattern)
        {
            // Removing and reinserting the pattern at its old index makes the list redraw its
            // entry. The selection is saved first because the removal can clear or shift it. For
            // example, with A, B, C in the list and B selected at index 1, updating B removes it,
            // inserts it back at 1, and selects index 1 again.
            int selectedIndex = this.PatternList.SelectedIndex;
            // If the pattern is not in the list, IndexOf returns -1 and the Insert below throws.
            int id = this.PatternList.Items.IndexOf(pattern);
            this.PatternList.Items.Remove(pattern);
            this.PatternList.Items.Insert(id, pattern);
            this.PatternList.SelectedIndex = selectedIndex;



        }

        public void OnPatternIndexChanged(Pattern pattern, int newIndex)
        {

        }
    }
}
