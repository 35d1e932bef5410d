// Stand-in for the OneDrive SDK's ODItemReference (see ODConnection.cs).
namespace OneDrive
{
    /// <summary>
    /// Names an item on the drive by path.
    /// </summary>
    public class ODItemReference
    {
        public string Path { get; set; }
        public string DriveId { get; set; }

        /// <summary>
        /// A path under "/drive/" names the default drive, so it also answers for DriveId.
        /// </summary>
        public bool IsValid(ItemReferenceRequiredField requiredField = ItemReferenceRequiredField.None)
        {
            if (string.IsNullOrEmpty(Path))
                return false;
            return requiredField != ItemReferenceRequiredField.DriveId || DriveId != null || Path.StartsWith("/drive/");
        }
    }
}
