namespace SoundEngine3.SequenceContent
{
    /// <summary>
    /// Must have
    /// </summary>
    public interface ISequenceObject
    {
        /// <summary>
        /// Called when the object is taken out of a sequence.
        /// </summary>
        void Removed();
    }
}
