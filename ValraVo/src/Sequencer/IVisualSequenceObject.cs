/*
 * Sequence object that raises mouse down, move and up events carrying a T, and that offers a
 * Deselect call.
 */
using System;
using SoundEngine3.SequenceContent;

namespace ValraVo.Sequencer
{
    public interface IVisualSequenceObject<T>
        : ISequenceObject
    {
        event Action<T> OnMouseDown;
        event Action<T> OnMouseMove;
        event Action<T> OnMouseUp;

        void Deselect();
    }
}
