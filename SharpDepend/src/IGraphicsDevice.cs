/*
 * Members group into setup with a display and a viewport size, texture registration and updates, a
 * render pass between BeginRender and EndRender, clipping, drawing calls and DisposeDevice.
 */
using System;
using System.Collections.ObjectModel;
using SharpDepend.Datatypes;

namespace SharpDepend
{
    /// <summary>
    /// A renderer that a graphics display draws through: rectangles, textured rectangles, lines,
    /// circles and triangle lists, with an optional clip rectangle.
    /// </summary>
    public interface IGraphicsDevice
    {
        IGraphicsDisplay GraphicsDisplay { get; }
        ReadOnlyCollection<Texture> Textures { get; }
        bool Ready { get; }
        bool Enable { get; set; }
        bool RenderTextures { get; set; }
        bool ManualRendering { get; }
        int RenderWidth { get; }
        int RenderHeight { get; }

        /// <summary>
        /// Carries no arguments, so handlers read the current size from RenderWidth and
        /// RenderHeight.
        /// </summary>
        event Action ResolutionChanged;
        event Action OnManualRender;

        void Initialize(IGraphicsDisplay graphicsDisplay);
        void SetViewportSize(double width, double height);
        void RegisterTexture(Texture texture);
        void UnregisterTexture(Texture texture);
        void UpdateTexture(Texture texture);
        void BeginRender();
        void EndRender();
        void SetClip(Vector4 plane);
        void ResetClip();
        void Draw(ref Vector4 rectangle, Color color);
        void Draw(ref Vector4 rectangle, Color color, Texture texture, ref Vector4 destinationTextureUV);
        void DrawLine(Vector2 start, Vector2 end, Color color);
        void DrawCircle(Vector2 position, double radius, Color color);
        /// <summary>
        /// Indices are ushort, so one call can address at most 65,536 vertices, numbered 0 to
        /// 65,535.
        /// </summary>
        void DrawTriangles(FastStructList<Vector2> vertices, FastStructList<ushort> indices, FastStructList<Color> colors);
        void DisposeDevice();
    }
}
