namespace SoundEngine3.Internal
{
    /// <summary>
    /// Gives an InternalManager the same ID handling as UniqueIdentity, with one addition: both
    /// SetId paths store the ID first and then call the OnIDChanged hook. So an override that reads
    /// ID inside the hook already sees the new value.
    /// </summary>
    public abstract class UniqueIdentityInternalManager : InternalManager, IUniqueIdentity
    {
        public int ID { get; private set; }

        public UniqueIdentityInternalManager(SoundEngineContext soundEngine)
            : base(soundEngine)
        {
        }

        protected virtual void OnIDChanged(int id)
        {
        }

        internal void SetId(int id)
        {
            this.ID = id;
            this.OnIDChanged(id);
        }

        #region IUniqueIdentity Members

        void IUniqueIdentity.SetId(int id)
        {
            this.SetId(id);
        }

        #endregion
    }
}
