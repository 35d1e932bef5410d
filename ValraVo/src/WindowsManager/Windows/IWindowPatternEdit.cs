using SoundEngine3.SequenceContent;
using SharpDepend.Datatypes;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowPatternEdit
        : IWindowContent
    {
        Pattern Pattern { get; }
        void OnColorChanged(Color color);
    }
}
