// Stand-in for the OneDrive SDK's ODItemCollection (see ODConnection.cs).
namespace OneDrive
{
    public class ODItemCollection
    {
        public ODItem[] Collection { get; set; }
    }
}
