/*
 * Hosts the album solution settings XAML under a fixed Name, which a hosting ZBaseDock copies as
 * its own name.
 */
using System.Windows;
using System.Windows.Controls;
using ValraVo;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZAlbumSolutionSettings.xaml
    /// </summary>
    public partial class ZAlbumSolutionSettings : UserControl
    {
        public ZAlbumSolutionSettings()
        {
            InitializeComponent();
            this.Name = "AlbumSolutionSettings";
        }

        public void Initialize(IValraVoApplication application)
        {

        }
    }
}
