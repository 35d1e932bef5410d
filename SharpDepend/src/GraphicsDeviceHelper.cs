/*
 * Extension overloads take rectangles by value and pass them to IGraphicsDevice.Draw by reference.
 * The ref points at the local parameter, so a reassignment inside Draw doesn't reach the caller's
 * variable. The textured overload uses the texture's whole Dimension as the source rectangle.
 */
using SharpDepend.Datatypes;
namespace SharpDepend {
    public static class GraphicsDeviceHelper {
        public static void Draw(this IGraphicsDevice gd, Vector4 rectangle, Color color) {
            gd.Draw(ref rectangle, color);
        }
        public static void Draw(this IGraphicsDevice gd, Vector4 rectangle, Color color, Texture texture) {
            Vector4 sourceRectangle = texture.Dimension;
            gd.Draw(ref rectangle, color, texture, ref sourceRectangle);
        }
    }
}
