/*
 * Holds an integer ID that code in the assembly can set through the internal SetId, or that other
 * code can set through IUniqueIdentity; the explicit interface method just forwards to SetId.
 */
namespace SoundEngine3.Internal
{
    public abstract class UniqueIdentity : IUniqueIdentity
    {
        public int ID { get; private set; }

        internal void SetId(int id)
        {
            this.ID = id;
        }

        #region IUniqueIdentity Members

        void IUniqueIdentity.SetId(int id)
        {
            this.SetId(id);
        }

        #endregion
    }
}
