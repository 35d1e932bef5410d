// Stand-in for the OneDrive SDK's ItemReferenceRequiredField (see ODConnection.cs).
namespace OneDrive
{
    public enum ItemReferenceRequiredField
    {
        None,
        DriveId
    }
}
