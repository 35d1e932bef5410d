// Stand-in for the OneDrive SDK's ODFolderFacet (see ODConnection.cs).
namespace OneDrive
{
    /// <summary>
    /// Set on an item that is a folder.
    /// </summary>
    public class ODFolderFacet
    {
    }
}
