/*
 * A song-properties user control whose constructor loads its XAML layout and then fills the Genres
 * list with a fixed set of genre names.
 */
namespace OblaTo.Controls.AlbumProperties.SongProperties
{
    using System.Windows;
    using System.Windows.Controls;
    using RaltaTo.Core.Album;
    using RaltaTo.Core.Utils;

    /// <summary>
    /// Interaction logic for SongProperties.xaml
    /// </summary>
    public partial class SongProperties : UserControl
    {
        public SongProperties()
        {
            InitializeComponent();

            // Genres exists only after InitializeComponent, so the names are added after it. Item
            // indices follow this order, and nothing here selects a genre.
            Genres.Items.Add("Alternative Music");
            Genres.Items.Add("Blues");
            Genres.Items.Add("Classical Music");
            Genres.Items.Add("Country Music");
            Genres.Items.Add("Dance Music");
            Genres.Items.Add("Easy Listening");
            Genres.Items.Add("Electronic Music");
            Genres.Items.Add("European Music (Folk / Pop)");
            Genres.Items.Add("Hip Hop / Rap");
            Genres.Items.Add("Indie Pop");
            Genres.Items.Add("Inspirational (incl. Gospel)");
            Genres.Items.Add("Asian Pop (J-Pop, K-pop)");
            Genres.Items.Add("Jazz");
            Genres.Items.Add("Latin Music");
            Genres.Items.Add("New Age");
            Genres.Items.Add("Opera");
            Genres.Items.Add("Pop (Popular music)");
            Genres.Items.Add("R&B / Soul");
            Genres.Items.Add("Reggae");
            Genres.Items.Add("Rock");
            Genres.Items.Add("Singer / Songwriter (inc; Folk)");
            Genres.Items.Add("World Music / Beats");
        }
    }
}
