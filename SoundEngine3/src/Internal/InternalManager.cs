/*
 * Base classes for engine managers, which either receive the engine context at construction or get
 * it later through SetSoundEngineLazy.
 */
namespace SoundEngine3.Internal
{
    public abstract class InternalManager
    {
        public SoundEngineContext SoundEngineContext { get; protected set; }

        internal InternalManager(SoundEngineContext engine)
        {
            this.SoundEngineContext = engine;
        }
    }

    /// <summary>
    /// Starts with a null context until SetSoundEngineLazy runs.
    /// </summary>
    public abstract class InternalManagerLazy : InternalManager
    {
        internal InternalManagerLazy() : base(null)
        {
        }

        public virtual void SetSoundEngineLazy(SoundEngineContext engine)
        {
            this.SoundEngineContext = engine;
        }
    }

}
