// Stand-in for the OneDrive SDK's ODFileFacet (see ODConnection.cs).
namespace OneDrive
{
    /// <summary>
    /// Set on an item that is a file.
    /// </summary>
    public class ODFileFacet
    {
    }
}
