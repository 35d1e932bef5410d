/*
 * Track metadata window that holds its track and is told of colour changes.
 */
using SoundEngine3.SequenceContent;
using SharpDepend.Datatypes;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowTrackEditMeta
        : IWindowContent
    {
        Track Track { get; }
        void OnColorChanged(Color color);
    }
}
