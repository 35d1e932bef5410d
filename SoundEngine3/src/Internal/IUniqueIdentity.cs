/*
 * Object carrying an integer ID that SetId assigns after construction.
 */
namespace SoundEngine3.Internal
{
    public interface IUniqueIdentity
    {
        int ID { get; }
        void SetId(int id);
    }
}
