// Stand-in for the OneDrive SDK's request options (see ODConnection.cs); the local drive needs
// none but the upload's name conflict rule.
namespace OneDrive
{
    public class ChildrenRetrievalOptions
    {
        public static ChildrenRetrievalOptions Default { get { return new ChildrenRetrievalOptions(); } }
    }

    public class ItemRetrievalOptions
    {
        public static ItemRetrievalOptions Default { get { return new ItemRetrievalOptions(); } }
    }

    public class StreamDownloadOptions
    {
        public static StreamDownloadOptions Default { get { return new StreamDownloadOptions(); } }
    }

    public class ItemUploadOptions
    {
        public NameConflictBehavior NameConflict { get; set; }

        /// <summary>
        /// A new instance on each read: callers change it.
        /// </summary>
        public static ItemUploadOptions Default { get { return new ItemUploadOptions(); } }
    }

    public enum NameConflictBehavior
    {
        Fail,
        Replace
    }
}
