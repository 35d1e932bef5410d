/*
 * Hosts the track area's graphics display inside a WPF control and connects its surrounding
 * toolbar to the application core. Pointer entry and exit, tool choice, snap choice, pattern
 * choice and drag-and-drop are forwarded to the track area manager or the controller. In the other
 * direction, the controller calls the OnXxx members to keep the snap and pattern lists in step
 * once Initialize has registered this control. Initialize must run before the surface gets mouse
 * input or either list changes selection, because those handlers read mApplication.
 */
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RaltaTo.Core.Album;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.PageControls;
using ValraVo.Sequencer;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;
using static ValraVo.TrackArea.AreaHandler<ValraVo.TrackArea.Events.TrackAreaArgs, SoundEngine3.SequenceContent.Reference, ValraVo.Commands.BuiltInCommands.SequenceReferenceState>;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZTrackAreaOpenGL.xaml
    /// </summary>
    public partial class ZTrackAreaOpenGL : UserControl, ITrackAreaInterface
    {
        /// <summary>
        /// Created by the display manager in the constructor and placed inside RendererPlaceholder.
        /// </summary>
        public IGraphicsDisplay CurrentGraphicsHost { get; private set; }

        private IValraVoApplication mApplication;
        /// <summary>
        /// The three tool buttons, filled in Initialize, that Tool_MouseDown treats as one group.
        /// </summary>
        private List<System.Windows.Controls.Primitives.ToggleButton> mToolButtons;

        public string Image
        {
            get
            {
                return "Images/Icons/menu_trackarea.png";
            }
        }

        public ZTrackAreaOpenGL()
        {
            mToolButtons = new List<System.Windows.Controls.Primitives.ToggleButton>();
            InitializeComponent();
            Name = "TrackArea";

            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);

            // The display is cast to UIElement, so the manager must return a WPF element here or
            // the cast throws.
            RendererPlaceholder.Children.Add((UIElement)CurrentGraphicsHost);
            UIElement surface = (UIElement)CurrentGraphicsHost;
            // Entering the surface reports the pointer position at once through the hover handler.
            surface.MouseEnter += RenderTarget_MouseMove;
            surface.MouseLeave += RendererPlaceholder_MouseLeave;
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;

            mToolButtons.Add(Pointer);
            mToolButtons.Add(Pen);
            mToolButtons.Add(Erase);
            SnapVariable.SelectionChanged += SnapVariable_SelectionChanged;
            PatternList.SelectionChanged += PatternList_SelectionChanged;
            // After this assignment the controller can call back into this control to update the
            // pattern and snap lists.
            mApplication.Core.ZSController.HostApplication.TrackAreaInterface = this;
        }

        private void PatternList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives null, which is ignored so the controller keeps its current
            // pattern.
            Pattern newPattern = (Pattern)PatternList.SelectedItem;
            if (newPattern != null)
            {
                mApplication.Core.ZSController.SelectedPattern = newPattern;
            }
        }

        public void OnBeatSnapAdded(Snap snap)
        {
            SnapVariable.Items.Add(snap);
        }

        public void OnBeatSnapSelected(Snap snap)
        {
            SnapVariable.SelectedItem = snap;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        public void OnFocus()
        {

        }

        public void OnUnfocus()
        {

        }

        public void OnMouseCursorChange(MouseCursor cursor)
        {
            switch(cursor)
            {
                case MouseCursor.Normal:
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    break;
                case MouseCursor.ArrowLeftRight:
                    Cursor = System.Windows.Input.Cursors.SizeWE;
                    break;
                case MouseCursor.ArrowAll:
                    Cursor = System.Windows.Input.Cursors.SizeAll;
                    break;
                case MouseCursor.Stop:
                    Cursor = System.Windows.Input.Cursors.No;
                    break;
                case MouseCursor.Pen:
                    Cursor = System.Windows.Input.Cursors.Pen;
                    break;
            }
        }

        private void SnapVariable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection passes null on to the manager as the current snap.
            mApplication.Core.TrackAreaManager.CurrentSnap = (Snap)SnapVariable.SelectedItem;
        }

        /// <summary>
        /// Reads the cursor's screen position from Windows Forms, in physical pixels, instead of
        /// from the WPF event arguments.
        /// </summary>
        private static System.Windows.Point GetMousePositionWindowsForms()
        {
            System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;
            return new System.Windows.Point(point.X, point.Y);
        }

        private void RenderTarget_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            double DPIScale = mApplication.GetDPIScale();

            // The offset is taken from the drop placeholder's screen origin, not from the surface
            // that raised the event.
            System.Windows.Point renderpoint = RendererPlaceholder_Dropable.PointToScreen(new System.Windows.Point(0, 0));

            System.Windows.Point p = GetMousePositionWindowsForms();
            p.X -= renderpoint.X;
            p.Y -= renderpoint.Y;

            // For example, at DPI scale 1.5 with the cursor at (450, 300) and the origin at (150,
            // 0), the offset gives (300, 300) and the division gives (200, 200).
            p.X /= DPIScale;
            p.Y /= DPIScale;

            mApplication.Core.TrackAreaManager.MouseHover(p.X, p.Y);
        }

        private void RendererPlaceholder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            mApplication.Core.TrackAreaManager.MouseLeave();
        }

        private void Tool_MouseDown(object sender, RoutedEventArgs e)
        {
            // Unchecks every button except the sender, so at most one stays checked; if the click
            // unchecked the sender, the tool becomes None.
            foreach (System.Windows.Controls.Primitives.ToggleButton button in mToolButtons)
            {
                if (sender != button)
                {
                    button.IsChecked = false;
                }
            }

            // The Pointer button maps to the Pan tool.
            if(Pointer.IsChecked ?? false)
            {
                mApplication.Core.TrackAreaManager.Tool = ToolButton.Pan;
            }
            else if (Pen.IsChecked ?? false)
            {
                mApplication.Core.TrackAreaManager.Tool = ToolButton.Pen;
            }
            else if(Erase.IsChecked ?? false)
            {
                mApplication.Core.TrackAreaManager.Tool = ToolButton.Erase;
            }
            else
            {
                mApplication.Core.TrackAreaManager.Tool = ToolButton.None;
            }
        }

        private void VirtualTarget_Drop(object sender, DragEventArgs e)
        {
            // Every known payload type is read, and the first non-null one in the order below
            // decides how the pattern is obtained.
            Track t = e.Data.GetData(typeof(Track)) as Track;
            FileItem item = e.Data.GetData(typeof(FileItem)) as FileItem;
            ContentFile audioFile = e.Data.GetData(typeof(ContentFile)) as ContentFile;
            PatternInfo info = e.Data.GetData(typeof(PatternInfo)) as PatternInfo;
            Pattern p = e.Data.GetData(typeof(Pattern)) as Pattern;
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];

            Pattern pattern = null;

            if (t != null)
            {
                pattern = mApplication.Core.ZSController.GetAudioPatternFromDsp(t);
            }
            else if(item != null)
            {
                pattern = mApplication.Core.ZSController.GetAudioPatternFrom(item);
            }
            else if(audioFile != null)
            {
                pattern = mApplication.Core.ZSController.GetAudioPatternFrom(audioFile);
            }
            else if(info != null)
            {
                pattern = mApplication.Core.ZSController.CreatePattern(info);
            }
            else if(p != null)
            {
                pattern = p;
            }
            else if(files != null && files.Length > 0)
            {
                // Only the first dropped file is used.
                pattern = mApplication.Core.ZSController.GetAudioPatternAndCreateContentFromExternalFile(files[0]);
            }
            else
            {
                // A payload of none of these types ends the drop with NotSupportedException.
                throw new NotSupportedException();
            }

            // If the controller returns no pattern, no reference is created.
            if (pattern != null)
            {
                // The drop point is taken relative to the drop placeholder and is not divided by
                // the DPI scale, unlike the hover position.
                System.Windows.Point point = e.GetPosition(RendererPlaceholder_Dropable);
                mApplication.Core.ZSController.CreateReferenceFromPoint(pattern, point.X, point.Y);
            }
        }

        public void OnAddPattern(Pattern pattern)
        {
            PatternList.Items.Add(pattern);
        }

        public void OnRemovePattern(Pattern pattern)
        {
            PatternList.Items.Remove(pattern);
        }

        public void OnPatternSelected(Pattern pattern)
        {
            PatternList.SelectedItem = pattern;
        }

        public void OnPatternUpdated(Pattern pattern)
        {
            // The pattern is removed and reinserted at the same index so the list shows its new
            // state. The selected index is saved first and restored afterwards because removing
            // the item can change the selection. The pattern must already be in the list, since an
            // index of -1 makes Insert throw.
            int ind = PatternList.SelectedIndex;
            int index = PatternList.Items.IndexOf(pattern);
            PatternList.Items.Remove(pattern);
            PatternList.Items.Insert(index, pattern);
            PatternList.SelectedIndex = ind;
        }

        private void FillScreen_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.TrackAreaManager.AnimateCameraToToggleFillObjects();
        }

        public void OnPatternIndexChanged(Pattern pattern, int newIndex)
        {

        }

        private void AutoSnapToGrid_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as off, and the sender is expected to be a ToggleButton.
            mApplication.Core.TrackAreaManager.AutoSnapToGrid = (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked ?? false;
        }
    }
}
