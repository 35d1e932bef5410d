/*
 * Which drives GetDrives lists: all of them, local ones or cloud ones.
 */
namespace SharpDepend
{
    public enum DriveType
    {
        All,
        Local,
        Cloud
    }
}
