/*
 * Anything that owns plugins, identified by its name.
 */
namespace SoundEngine3.Internal
{
    public interface IPuginOwner
    {
        string Name { get; }
    }
}
