/*
 * Control that exposes whether its button is currently held down.
 */
namespace ValraVo.Graphics.Components
{
    public interface IButton
    {
        bool IsButtonDown { get; }
    }
}
