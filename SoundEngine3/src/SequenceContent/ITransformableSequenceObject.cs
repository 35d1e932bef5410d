using System;

namespace SoundEngine3.SequenceContent
{
    /// <summary>
    /// Sortable sequence object that can be moved and resized.
    /// </summary>
    public interface ITransformableSequenceObject<T> : IComparable<T>, ITransformSequenceObject
    {
        /// <summary>
        /// Which I update at a different rate
        /// </summary>
        void Update();
    }
}
