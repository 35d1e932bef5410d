using SharpDepend.Classes;

namespace SharpDepend.Android
{
    /// <summary>
    /// The software renderer (BuiltInGraphicsHost) with the frame presented at EndRender, as the
    /// desktop's SoftwareRenderer copies it to the screen there: the display's view is asked to
    /// draw again (PostInvalidate, as a frame may end on any thread) and draws the back buffer.
    /// </summary>
    internal class SoftwareRenderer : BuiltInGraphicsHost, IGraphicsDevice
    {
        public SoftwareRenderer(int width, int height) : base(width, height)
        {
        }

        public new void EndRender()
        {
            base.EndRender();
            ((global::Android.Views.View)GraphicsDisplay).PostInvalidate();
        }
    }
}
