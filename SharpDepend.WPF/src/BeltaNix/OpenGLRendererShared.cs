/*
 * Queues 2D draws as pooled batch items, packs their position, colour, texture-coordinate and
 * index streams into GL buffers, and draws them with one DrawElements call each. A frame runs
 * BeginRender, then Draw, DrawLine, DrawCircle or DrawTriangles, then Update, then EndRender,
 * after InitialiseData has run once. Texture registration, removal and content changes are only
 * queued when they are asked for. EndRender applies them first, then draws and returns the items
 * to their pools. The three pools and mReadyItems are the state shared between the queueing calls
 * and the two passes that pack and draw.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using SharpDepend.Classes;
using SharpDepend.Datatypes;

namespace BeltaNix
{
    /// <summary>
    /// Batched 2D renderer on desktop OpenGL (the desktop twin of the GLES one in SharpDepend.Android): Draw*
    /// calls queue batch items, Update packs them into one set of GL buffers, EndRender issues one
    /// DrawElements per item in queue order. Every call needs the caller's GL context current.
    /// </summary>
    class OpenGLRendererShared
    {
        private const int CAPACITY = 1024;

        /// <summary>
        /// Maps each registered texture to its GL texture name; mRescaled maps it to the texture
        /// actually uploaded (itself or a power-of-two copy).
        /// </summary>
        private Dictionary<Texture, int> mTextures = new Dictionary<Texture, int>();
        private Dictionary<Texture, Texture> mRescaled = new Dictionary<Texture, Texture>();
        /// <summary>
        /// The three pending lists are filled by RegisterTexture, UnregisterTexture and
        /// Texture_OnUpdated. EndRender drains them in the order load, unload, update, so a texture
        /// registered and then unregistered before the same EndRender is uploaded and then deleted
        /// in that one call.
        /// </summary>
        private List<Texture> mReadyToLoad = new List<Texture>();
        private List<Texture> mReadyToUnload = new List<Texture>();
        private List<Texture> mReadyToUpdate = new List<Texture>();

        private int mProgram;
        private int mAttributePosition;
        private int mAttributeColor;
        private int mAttributeTexCoord;
        private int mUniformMvp;
        private int mVboPosition;
        private int mVboColor;
        private int mVboTexCoord;
        private int mIboElements;
        private OpenTK.Matrix4 mMvp;
        /// <summary>
        /// Bound by EndRender for every item whose Texture is null.
        /// </summary>
        private Texture mDefaultTexture;

        /// <summary>
        /// Rebuilt by every Update. mVertexData holds 2 floats a vertex, so half its Count is the
        /// number of vertices packed so far.
        /// </summary>
        private FastStructList<float> mVertexData = new FastStructList<float>(CAPACITY);
        private FastStructList<float> mColorData = new FastStructList<float>(CAPACITY);
        private FastStructList<float> mTexCoordData = new FastStructList<float>(CAPACITY);
        private FastStructList<ushort> mIndexData = new FastStructList<ushort>(CAPACITY);

        /// <summary>
        /// Items are kept after a frame and handed out again, instead of allocated each frame.
        /// </summary>
        private Pool<RectangleSpriteBatchItem> mRectangles = new Pool<RectangleSpriteBatchItem>();
        private Pool<LineSpriteBatchItem> mLines = new Pool<LineSpriteBatchItem>();
        private Pool<RectangleTrianglesBatchItem> mTriangles = new Pool<RectangleTrianglesBatchItem>();
        private List<BatchItem> mReadyItems = new List<BatchItem>();

        /// <summary>
        /// Scratch lists reused by every DrawCircle call, which clears them first.
        /// </summary>
        private FastStructList<Vector2> mCircleVertices = new FastStructList<Vector2>(16);
        private FastStructList<ushort> mCircleIndices = new FastStructList<ushort>(48);
        private FastStructList<Color> mCircleColors = new FastStructList<Color>(16);

        /// <summary>
        /// Logical size set by InitOpenGL, and used both by Draw's culling and by the projection.
        /// </summary>
        public float RenderWidth { get; private set; }
        public float RenderHeight { get; private set; }

        /// <summary>
        /// Get takes the last free item, or makes a new one. It records the item as used and
        /// appends it to readyItems, so draw order is call order. Recycled items keep their old
        /// field values, so each Draw* method sets the fields it relies on again.
        /// </summary>
        private class Pool<T> where T : BatchItem, new()
        {
            private List<T> mUsed = new List<T>();
            private List<T> mFree = new List<T>();

            public T Get(List<BatchItem> readyItems)
            {
                T item;
                if (mFree.Count > 0)
                {
                    item = mFree[mFree.Count - 1];
                    mFree.RemoveAt(mFree.Count - 1);
                }
                else
                {
                    item = new T();
                }
                mUsed.Add(item);
                readyItems.Add(item);
                return item;
            }

            public void Recycle()
            {
                mFree.AddRange(mUsed);
                mUsed.Clear();
            }
        }

        /// <summary>
        /// Compiles the shader, creates the buffers, uploads the 1x1 white default texture and
        /// builds the projection.
        /// </summary>
        public void InitialiseData(float width, float height, float dpiScale)
        {
            // Runs first, because UpdateViewport at the end reads the RenderWidth and RenderHeight
            // it sets.
            InitOpenGL(width, height, dpiScale);
            // Every vertex gets the same z. With the Lequal depth test each fragment therefore
            // passes, and later items cover earlier ones.
            const string vertexShader = @"
attribute vec2 v_coord;
attribute vec4 v_color;
attribute vec2 v_texcoord;
varying vec4 f_color;
varying vec2 f_texcoord;
uniform mat4 mvp;
void main()
{
    gl_Position = mvp * vec4(v_coord, 1.0, 1.0);
    f_color = v_color;
    f_texcoord = v_texcoord;
}";
            const string fragmentShader = @"
varying vec2 f_texcoord;
varying vec4 f_color;
uniform sampler2D mytexture;
void main(void)
{
    gl_FragColor = texture2D(mytexture, f_texcoord) * f_color;
}";
            // The program must exist before LoadShader attaches shaders to it. Compile and link
            // messages only go to the log, and nothing is thrown.
            mProgram = GL.CreateProgram();
            LoadShader(vertexShader, ShaderType.VertexShader);
            LoadShader(fragmentShader, ShaderType.FragmentShader);
            GL.LinkProgram(mProgram);
            ReportInfoLog(GL.GetProgramInfoLog(mProgram));

            // These names must match the attributes and the uniform declared in the shader source
            // above.
            mAttributePosition = GL.GetAttribLocation(mProgram, "v_coord");
            mAttributeColor = GL.GetAttribLocation(mProgram, "v_color");
            mAttributeTexCoord = GL.GetAttribLocation(mProgram, "v_texcoord");
            mUniformMvp = GL.GetUniformLocation(mProgram, "mvp");

            GL.GenBuffers(1, out mVboPosition);
            GL.GenBuffers(1, out mVboColor);
            GL.GenBuffers(1, out mVboTexCoord);
            GL.GenBuffers(1, out mIboElements);

            // All bits set is opaque white, so an untextured item gets just its vertex colour.
            mDefaultTexture = new Texture(1, 1);
            mDefaultTexture.Data[0] = -1;
            // Uploaded at once rather than queued, so it exists before the first EndRender. It is
            // not subscribed to OnEndUpdate.
            AddTextureToOpenGL(mDefaultTexture);
            UpdateViewport();
        }

        /// <summary>
        /// The viewport is in device pixels (size times dpiScale); RenderWidth and RenderHeight
        /// stay in the logical units the projection uses.
        /// </summary>
        public void InitOpenGL(double width, double height, double dpiScale)
        {
            RenderWidth = (float)width;
            RenderHeight = (float)height;
            GL.ClearDepth(1.0);
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Enable(EnableCap.Blend);
            // The cast truncates: a width of 800 at dpiScale 1.5 gives a 1200-pixel viewport.
            GL.Viewport(0, 0, (int)(width * dpiScale), (int)(height * dpiScale));
        }

        private void LoadShader(string source, ShaderType type)
        {
            // Each compiled shader is attached to mProgram, so mProgram must be created before
            // this runs.
            int shader = GL.CreateShader(type);
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);
            ReportInfoLog(GL.GetShaderInfoLog(shader));
            GL.AttachShader(mProgram, shader);
        }

        /// <summary>
        /// (0,0) is the top-left corner and y grows downward.
        /// </summary>
        public void UpdateViewport()
        {
            mMvp = OpenTK.Matrix4.CreateOrthographicOffCenter(0, RenderWidth, RenderHeight, 0, -1, 1);
        }

        private static void ReportInfoLog(string log)
        {
            if (!string.IsNullOrEmpty(log))
                SharpDepend.Log.Error(typeof(OpenGLRendererShared), log);
        }

        /// <summary>
        /// Reports every queued GL error to the log; nothing is thrown.
        /// </summary>
        private void ReportErrors()
        {
            ErrorCode error;
            // GL keeps a queue of error flags, so this loops until GetError returns NoError.
            while ((error = GL.GetError()) != ErrorCode.NoError)
                SharpDepend.Log.Error(this, "OpenGL: " + error);
        }

        /// <summary>
        /// Without a non-power-of-two extension the image is uploaded as a power-of-two copy.
        /// </summary>
        private void AddTextureToOpenGL(Texture texture)
        {
            int name;
            GL.GenTextures(1, out name);
            // Dictionary.Add throws if the texture is already present, so registering a texture
            // twice without unregistering it in between throws in EndRender.
            mTextures.Add(texture, name);

            // The null check lets an absent extension string count as no support.
            string extensions = GL.GetString(StringName.Extensions) ?? string.Empty;
            Texture uploaded = texture;
            if (extensions.IndexOf("GL_ARB_texture_non_power_of_two") == -1 && !texture.IsPowerOfTwo)
            {
                uploaded = texture.Rescale((int)PeformanceHelper.NearestPowerOfTwo((uint)texture.Width),
                    (int)PeformanceHelper.NearestPowerOfTwo((uint)texture.Height));
            }
            // The copy is kept so that later updates upload at the size first used for TexImage2D.
            mRescaled.Add(texture, uploaded);

            GL.BindTexture(TextureTarget.Texture2D, name);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, uploaded.Width, uploaded.Height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, uploaded.Data);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            // Filter settings and mipmap generation act on the currently bound texture, so this
            // must follow BindTexture.
            SetFilterAndMipmaps();
        }

        private void SetFilterAndMipmaps()
        {
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            // The min filter samples mipmaps, so they are generated again after every upload.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            ReportErrors();
        }

        private void RemoveTextureFromOpenGL(Texture texture)
        {
            // The indexer throws KeyNotFoundException for a texture that is not in mTextures.
            GL.DeleteTexture(mTextures[texture]);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            ReportErrors();
            mTextures.Remove(texture);
            mRescaled.Remove(texture);
        }

        private void Texture_OnUpdated(Texture texture)
        {
            // Subscribed in EndRender. It only queues the texture, and the pixels are uploaded at
            // the next EndRender.
            mReadyToUpdate.Add(texture);
        }

        /// <summary>
        /// Uploads wait for EndRender, where the render thread has the context.
        /// </summary>
        public void RegisterTexture(Texture texture)
        {
            mReadyToLoad.Add(texture);
        }

        public void UnregisterTexture(Texture texture)
        {
            mReadyToUnload.Add(texture);
        }

        private static OpenTK.Vector4 ToVector(Color color)
        {
            // Maps byte channels to 0..1: 255 becomes 1.0 and 128 about 0.502.
            return new OpenTK.Vector4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }

        /// <summary>
        /// Rectangles of negative size or wholly outside the render area are skipped. A zero-sized
        /// texture area means the whole texture.
        /// </summary>
        public void Draw(ref Vector4 rectangle, Color color, Texture texture, ref Vector4 destinationTextureUV)
        {
            // With RenderWidth 800, a rectangle with X1 900 or with X2 0 is skipped, but one with
            // X1 exactly 800 is still queued.
            if (rectangle.Width < 0 || rectangle.Height < 0 ||
                rectangle.X2 <= 0 || rectangle.X1 > RenderWidth ||
                rectangle.Y2 <= 0 || rectangle.Y1 > RenderHeight)
            {
                return;
            }

            Vector4 uv = destinationTextureUV;
            RectangleSpriteBatchItem item = mRectangles.Get(mReadyItems);
            item.Depth = 9;
            item.Texture = texture;
            if (texture != null)
            {
                // Example: a uv of 0,0,0,0 becomes the texture's whole Dimension, which gives
                // coordinates from 0 to 1.
                if (uv.Width == 0 && uv.Height == 0)
                    uv = texture.Dimension;
                // Divides by the registered texture's own size, so a uv X1 of 32 on a 128-wide
                // texture gives 0.25. A power-of-two copy keeps the same relative coordinates.
                item.TexCoordTL = new OpenTK.Vector2((float)(uv.X1 / texture.Width), (float)(uv.Y1 / texture.Height));
                item.TexCoordBR = new OpenTK.Vector2((float)(uv.X2 / texture.Width), (float)(uv.Y2 / texture.Height));
                // -1 marks a texture that is registered but not uploaded yet.
                int name;
                item.TextureID = mTextures.TryGetValue(texture, out name) ? name : -1;
            }
            // When texture is null, TextureID and the texture coordinates keep whatever a recycled
            // item had. EndRender binds the 1x1 default texture instead, so any coordinate samples
            // white.
            item.Color = ToVector(color);
            item.vertexTL = new OpenTK.Vector2((float)rectangle.X1, (float)rectangle.Y1);
            item.vertexTR = new OpenTK.Vector2((float)rectangle.X2, (float)rectangle.Y1);
            item.vertexBR = new OpenTK.Vector2((float)rectangle.X2, (float)rectangle.Y2);
            item.vertexBL = new OpenTK.Vector2((float)rectangle.X1, (float)rectangle.Y2);
        }

        /// <summary>
        /// A fan of 12 triangles around the centre; the radius is shrunk by 2, but not below 1.
        /// </summary>
        public void DrawCircle(Vector2 center, double radius, Color color)
        {
            const int SEGMENTS = 12;
            mCircleVertices.Clear();
            mCircleIndices.Clear();
            mCircleColors.Clear();

            // Example: a radius of 10 draws at 8, and a radius of 2 or less draws at 1.
            double r = Math.Max(1, radius - 2);
            mCircleVertices.Add(center);
            mCircleColors.Add(color);
            // The loop runs 13 times, and the last rim point repeats the first to close the ring.
            // The centre sits at index 0, so rim point i is at index i+1, and triangle (0, i, i+1)
            // joins rim points i-1 and i. That gives 12 triangles and 36 indices. Angle 0 lies at
            // +r on y, below the centre.
            for (int i = 0; i <= SEGMENTS; i++)
            {
                double angle = Math.PI * 2.0 / SEGMENTS * i;
                mCircleVertices.Add(new Vector2(Math.Sin(angle) * r, Math.Cos(angle) * r) + center);
                mCircleColors.Add(color);
                if (i != 0)
                {
                    mCircleIndices.Add(0);
                    mCircleIndices.Add((ushort)i);
                    mCircleIndices.Add((ushort)(i + 1));
                }
            }
            DrawTriangles(mCircleVertices, mCircleIndices, mCircleColors);
        }

        public void DrawLine(Vector2 start, Vector2 end, Color color)
        {
            // Lines get no culling, unlike rectangles.
            LineSpriteBatchItem item = mLines.Get(mReadyItems);
            item.Depth = 9;
            item.Texture = null;
            item.Color = ToVector(color);
            item.Start = new OpenTK.Vector2((float)start.X, (float)start.Y);
            item.Stop = new OpenTK.Vector2((float)end.X, (float)end.Y);
        }

        public void DrawTriangles(FastStructList<Vector2> vertices, FastStructList<ushort> indices, FastStructList<Color> colors)
        {
            RectangleTrianglesBatchItem item = mTriangles.Get(mReadyItems);
            item.Depth = 10;
            item.Texture = null;
            item.SetVertices(vertices);
            item.SetIndices(indices);
            item.SetColors(colors);
        }

        public void BeginRender()
        {
            // Clears to opaque black and resets depth to the 1.0 set by ClearDepth.
            GL.ClearColor(0, 0, 0, 1);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            // Enabled again each frame, in case the caller's code has changed the GL state between
            // frames.
            GL.Enable(EnableCap.DepthTest);
            ReportErrors();
        }

        /// <summary>
        /// Packs the queued items into the buffers; call after the Draw* calls and before
        /// EndRender. Indices are ushort, so a frame addresses at most 65536 vertices.
        /// </summary>
        public void Update()
        {
            mVertexData.Clear();
            mColorData.Clear();
            mTexCoordData.Clear();
            mIndexData.Clear();

            for (int i = 0; i < mReadyItems.Count; i++)
            {
                BatchItem item = mReadyItems[i];
                int count = 0;
                // Indices are taken before the item's vertices are added, so the offset is the
                // item's first vertex. After two quads (8 vertices, 16 floats) the third item's
                // indices start at 8. count is overwritten by each call before its AddRange reads
                // it.
                mIndexData.AddRange(item.AddIndices((ushort)(mVertexData.Count / 2), ref count), count);
                mVertexData.AddRange(item.GetVertices(ref count), count);
                mColorData.AddRange(item.GetColors(ref count), count);
                mTexCoordData.AddRange(item.GetTextureCoords(ref count), count);
            }

            // VertexAttribPointer records the array buffer bound at the time of the call. Each
            // attribute therefore stays tied to its own buffer after the unbind below.
            Upload(mVboPosition, mVertexData, mAttributePosition, 2);
            Upload(mVboColor, mColorData, mAttributeColor, 4);
            Upload(mVboTexCoord, mTexCoordData, mAttributeTexCoord, 2);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            // The element buffer stays bound, and EndRender's DrawElements offsets are byte
            // offsets into it.
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, mIboElements);
            // Only Count elements are sent, though the backing array may be longer.
            GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(mIndexData.Count * sizeof(ushort)), mIndexData.mInternalList, BufferUsageHint.StreamDraw);
            ReportErrors();
        }

        private void Upload(int buffer, FastStructList<float> data, int attribute, int size)
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, buffer);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(data.Count * sizeof(float)), data.mInternalList, BufferUsageHint.StreamDraw);
            GL.VertexAttribPointer(attribute, size, VertexAttribPointerType.Float, false, 0, 0);
        }

        /// <summary>
        /// Uploads, removes and refreshes the textures asked for since the last frame, then draws
        /// the items packed by Update.
        /// </summary>
        public void EndRender()
        {
            // The program must be in use before the matrix uniform is set below.
            GL.UseProgram(mProgram);

            foreach (Texture texture in mReadyToLoad)
            {
                texture.OnEndUpdate += Texture_OnUpdated;
                AddTextureToOpenGL(texture);
            }
            mReadyToLoad.Clear();

            foreach (Texture texture in mReadyToUnload)
            {
                texture.OnEndUpdate -= Texture_OnUpdated;
                RemoveTextureFromOpenGL(texture);
            }
            mReadyToUnload.Clear();

            // Textures absent from mRescaled, because they were unregistered or never loaded, are
            // skipped.
            foreach (Texture texture in mReadyToUpdate)
            {
                Texture uploaded;
                if (!mRescaled.TryGetValue(texture, out uploaded))
                    continue;
                if (uploaded != texture)
                    texture.Rescale(uploaded);
                GL.BindTexture(TextureTarget.Texture2D, mTextures[texture]);
                // Replaces level 0 at the size allocated by TexImage2D, which is why the uploaded
                // copy rather than the source texture gives the dimensions.
                GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, uploaded.Width, uploaded.Height, PixelFormat.Rgba, PixelType.UnsignedByte, uploaded.Data);
                SetFilterAndMipmaps();
            }
            mReadyToUpdate.Clear();

            GL.EnableVertexAttribArray(mAttributePosition);
            GL.EnableVertexAttribArray(mAttributeColor);
            GL.EnableVertexAttribArray(mAttributeTexCoord);
            // Sent every frame, so a new projection from UpdateViewport takes effect at the next
            // EndRender.
            GL.UniformMatrix4(mUniformMvp, false, ref mMvp);
            GL.ActiveTexture(TextureUnit.Texture0);

            int offset = 0;
            // offset counts indices: after a rectangle (6) a circle starts at index 6, a byte
            // offset of 12. It stays in step with Update only if no item is queued between Update
            // and EndRender.
            for (int i = 0; i < mReadyItems.Count; i++)
            {
                BatchItem item = mReadyItems[i];
                // Untextured items draw with the white default texture, so only their vertex
                // colour shows.
                GL.BindTexture(TextureTarget.Texture2D, item.Texture == null ? mTextures[mDefaultTexture] : item.TextureID);
                GL.DrawElements(PrimitiveType.Triangles, item.Indices, DrawElementsType.UnsignedShort, (IntPtr)(offset * sizeof(ushort)));
                offset += item.Indices;
            }

            GL.DisableVertexAttribArray(mAttributePosition);
            GL.DisableVertexAttribArray(mAttributeColor);
            GL.DisableVertexAttribArray(mAttributeTexCoord);
            ReportErrors();

            // All items go back to their pools after drawing, and mReadyItems is cleared, so the
            // next frame starts with an empty queue.
            mRectangles.Recycle();
            mLines.Recycle();
            mTriangles.Recycle();
            mReadyItems.Clear();
        }
    }
}
