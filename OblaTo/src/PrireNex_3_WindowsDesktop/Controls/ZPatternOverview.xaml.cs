/*
 * Shows the list of pattern groups beside a rendering surface and links both to the core's
 * ZSController. The constructor creates a graphics display, enables multitouch on it and places it
 * in RendererPlaceholder. Initialize stores the application and registers this control as the
 * controller host's PatternOverviewInterface, so added and removed groups can reach the list
 * through OnAddedPatternGroup and OnRemovedPatternGroup. A selection in the list is written back
 * to the controller, a left-button drag starts a copy drag of the pressed pattern's info, and the
 * fill button asks the controller to fill the playing patterns.
 */
using SharpDepend;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.PageControls;

namespace PrireNex_3_WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for ZPatternOverview.xaml
    /// </summary>
    public partial class ZPatternOverview : UserControl, IPatternOverviewInterface, IGraphicsHostInterface, IPage
    {
        /// <summary>
        /// Set only by Initialize, and every event handler below dereferences it, so Initialize
        /// must run before the user can interact with the control.
        /// </summary>
        IValraVoApplication mApplication = null;

        public string Image
        {
            get
            {
                return "Images/Icons/menu_patternoverview.png";
            }
        }

        public ZPatternOverview()
        {
            InitializeComponent();

            base.Name = "PatternOverview";

            this.CurrentGraphicsHost = Manager.GraphicsDisplayManager.CreateGraphicsDisplay();

            Manager.GraphicsDisplayManager.AddMultitouch( this.CurrentGraphicsHost );

            // The cast requires the display from CreateGraphicsDisplay to be a WPF UIElement, or
            // construction throws.
            this.RendererPlaceholder.Content = (UIElement)this.CurrentGraphicsHost;
        }

        public IGraphicsDisplay CurrentGraphicsHost
        {
            get;
            private set;
        }

        public void Initialize( IValraVoApplication application )
        {
            mApplication = application;

            mApplication.Core.ZSController.HostApplication.PatternOverviewInterface = this;
        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }

        public void OnAddedPatternGroup( PatternGroup patternGroup )
        {
            this.PatternGroups.Items.Add( patternGroup );
        }

        public void OnRemovedPatternGroup( PatternGroup patternGroup )
        {
            this.PatternGroups.Items.Remove( patternGroup );
        }

        private void PatternGroups_SelectionChanged( object sender,
                                                     SelectionChangedEventArgs e )
        {
            // The `as` cast yields null when the selection is cleared, so the controller's
            // selected group is cleared as well.
            mApplication.Core.ZSController.SelectedPatterGroup = this.PatternGroups.SelectedItem as PatternGroup;
        }

        private void subitem_MouseMove( object sender, MouseEventArgs e )
        {
            if ( e.LeftButton == MouseButtonState.Pressed )
            {
                var pattern = mApplication.Core.PattarnOverviewManager.PressedPattern;
                if ( pattern != null )
                {
                    var patternInfo = mApplication.Core.PatternGroups.GetPatternInfo( pattern );
                    if ( patternInfo != null )
                    {
                        // Starts a copy-only drag with the pattern info as its data, and WPF's
                        // DoDragDrop returns only when that drag ends.
                        DragDrop.DoDragDrop( this.RendererPlaceholder, patternInfo, DragDropEffects.Copy );
                    }
                }
            }
        }

        private void FillPatternsButton_Click( object sender, RoutedEventArgs e )
        {
            mApplication.Core.ZSController.FillPlayingPatternsFromPatternOverview();
        }
    }
}
