/*
 * A camera service interface that declares no members.
 */
namespace SharpDepend
{
    public interface ICameraManager
    {
    }
}
