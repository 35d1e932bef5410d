/*
 * Batches 2D rectangles, lines, circles and indexed triangle meshes for OpenGL ES 2.0, drawing
 * them with one shader that multiplies a sampled texel by a per-vertex color. The Draw methods
 * only record work: each takes a pooled batch item, fills it, and appends it to mReadyItems in the
 * order of the calls. Update flattens every ready item into shared position, color, texcoord and
 * index buffers and uploads them. EndRender applies queued texture loads, unloads and re-uploads,
 * issues one DrawElements per item at its running index offset, and then returns the items to
 * their pools. A frame is BeginRender, any Draw calls, Update, then EndRender, with the GL calls
 * made on the thread that owns the context after InitialiseData has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SharpDepend.Datatypes;
using OpenTK.Graphics.ES20;
using SharpDepend.Classes;

namespace BeltaNix
{
    class OpenGLRendererShared
    {
        /// <summary>
        /// GL texture name for each uploaded texture; ReAddTextures also uses this to know which
        /// textures to rebuild. AddTextureToOpenGL uses Dictionary.Add, so a texture must be
        /// removed before it can be loaded again.
        /// </summary>
        private Dictionary<Texture, int> textures = new Dictionary<Texture, int>();
        /// <summary>
        /// Maps each loaded texture to the image actually uploaded: the same object when
        /// non-power-of-two sizes are supported or no resize was needed, otherwise a power-of-two
        /// copy.
        /// </summary>
        private Dictionary<Texture, Texture> textures_rescaled = new Dictionary<Texture, Texture>();

        /// <summary>
        /// Shader program and the locations of its inputs, looked up by name once in
        /// InitialiseData.
        /// </summary>
        private int pgmID;
        private int vsID;
        private int fsID;
        private int attribute_vpos;
        private int attribute_texcoord;
        private int attribute_vcol;
        private int uniform_mview;
        private int mytexture;

        /// <summary>
        /// GL buffer names created in InitialiseData; Update refills the position, texcoord, color
        /// and element buffers every frame.
        /// </summary>
        private int vbo_position;
        private int vbo_texcoord;
        private int vbo_color;
        private int vbo_mview;

        /// <summary>
        /// Flat per-frame arrays built by Update: two floats per vertex for positions and
        /// texcoords, four per vertex for colors, plus ushort indices. CAPACITY is only their
        /// starting size.
        /// </summary>
        private FastStructList<float> texcoords = new FastStructList<float>(CAPACITY);
        private FastStructList<float> vertdata = new FastStructList<float>(CAPACITY);
        private FastStructList<float> coldata = new FastStructList<float>(CAPACITY);
        private FastStructList<ushort> inds = new FastStructList<ushort>(CAPACITY);

        /// <summary>
        /// Each item kind has an active list for the current frame and a pool of items from earlier
        /// frames. EndRender moves the active items into the pool, and the Get...BatchItem methods
        /// pop from it, so items are reused rather than allocated every frame.
        /// </summary>
        private List<RectangleSpriteBatchItem> m_spriteBatchItems = new List<RectangleSpriteBatchItem>();
        private List<RectangleSpriteBatchItem> m_spriteBatchItemsOld = new List<RectangleSpriteBatchItem>();

        private List<LineSpriteBatchItem> m_spriteBatchItems_line = new List<LineSpriteBatchItem>();
        private List<LineSpriteBatchItem> m_spriteBatchItemsOld_line = new List<LineSpriteBatchItem>();

        private List<RectangleTrianglesBatchItem> m_spriteBatchItems_triangles = new List<RectangleTrianglesBatchItem>();
        private List<RectangleTrianglesBatchItem> m_spriteBatchItemsOld_triangles = new List<RectangleTrianglesBatchItem>();

        /// <summary>
        /// Every item of the current frame, in request order across all kinds; this order sets both
        /// each item's place in the shared buffers and the draw order.
        /// </summary>
        private List<BatchItem> mReadyItems = new List<BatchItem>();

        public float RenderWidth { get; private set; }
        public float RenderHeight { get; private set; }

        private Texture defaultTexture;

        /// <summary>
        /// Projection uploaded to the mvp uniform; UpdateViewport builds it.
        /// </summary>
        private OpenTK.Matrix4 mviewdata;

        private int ibo_elements;

        private const int CAPACITY = 1024;

        /// <summary>
        /// Scratch lists that DrawCircle clears and refills on every call.
        /// </summary>
        private FastStructList<Vector2> mVertices = new FastStructList<Vector2>();
        private FastStructList<ushort> mIndices = new FastStructList<ushort>();
        private FastStructList<Color> mColors = new FastStructList<Color>();

        /// <summary>
        /// Needs a current GL context. Sets GL state and the viewport, compiles and links the
        /// program, looks up its inputs, creates the buffers, uploads the default texture and
        /// builds the projection. EndRender binds textures[defaultTexture] for untextured items, so
        /// it relies on this having run.
        /// </summary>
        public void InitialiseData(float width, float height, float dpiScale)
        {
            InitOpenGL(width, height, dpiScale);
            string vertexShaderSource = @"
    attribute vec2 v_coord;
    attribute vec4 v_color;
    attribute vec2 v_texcoord;

    varying vec4 f_color;
    varying vec2 f_texcoord;

    uniform mat4 mvp;

    void main()
    {
        gl_Position = mvp * vec4(v_coord,1.0,1.0);
        f_color = v_color;
        f_texcoord = v_texcoord;
    }							
    ".Replace("\r", "");


            // GLSL ES fragment shaders have no default float precision, so the first line sets
            // one. The output is the texel tinted by the vertex color, so a white texel yields the
            // plain vertex color.
            string fragment_shader_source = @"precision mediump float;
    varying vec2 f_texcoord;
    varying vec4 f_color;

    uniform sampler2D mytexture;

    void main(void)
    {
        gl_FragColor = texture2D(mytexture, f_texcoord) * f_color;
    }														
    ".Replace("\r", "");

            pgmID = GL.CreateProgram();
            int vertexShaderId;
            LoadShader(vertexShaderSource, ShaderType.VertexShader, pgmID, out vertexShaderId);
            int fragmentShaderId;
            LoadShader(fragment_shader_source, ShaderType.FragmentShader, pgmID, out fragmentShaderId);
            // Linking has to follow both attachments, which LoadShader performs. The attribute and
            // uniform locations read below are only valid after the link.
            GL.LinkProgram(pgmID);
            GL.GetProgramInfoLog(pgmID);

            attribute_vpos = GL.GetAttribLocation(pgmID, "v_coord");
            attribute_vcol = GL.GetAttribLocation(pgmID, "v_color");
            uniform_mview = GL.GetUniformLocation(pgmID, "mvp");
            attribute_texcoord = GL.GetAttribLocation(pgmID, "v_texcoord");
            mytexture = GL.GetUniformLocation(pgmID, "mytexture");

            GL.GetProgramInfoLog(pgmID);
            GL.GetError();
            GL.GenBuffers(1, out vbo_position);
            GL.GenBuffers(1, out vbo_texcoord);
            GL.GenBuffers(1, out vbo_color);
            GL.GenBuffers(1, out vbo_mview);
            GL.GenBuffers(1, out ibo_elements);
            // One-pixel texture for items without a texture, so the same shader serves them. It
            // goes straight to the GL rather than through the RegisterTexture queue.
            defaultTexture = new Texture(1, 1);
            defaultTexture.Data[0] = -1;
            AddTextureToOpenGL(defaultTexture);
            UpdateViewport();
        }

        /// <summary>
        /// Keeps the logical size, which is used for culling and the projection, but sets the
        /// viewport in physical pixels. For example, width 360 with dpiScale 3 gives a 1080-pixel
        /// viewport while drawing coordinates still run from 0 to 360. The shader gives every
        /// vertex the same z, so Lequal rather than Less is what lets later items draw over earlier
        /// ones.
        /// </summary>
        public void InitOpenGL(double width, double height, double dpiScale)
        {
            RenderWidth = (float)width;
            RenderHeight = (float)height;
            GL.ClearDepth(1.0f);
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Enable(EnableCap.Blend);
            GL.Viewport(0, 0, (int)(width * dpiScale), (int)(height * dpiScale));
        }
        /// <summary>
        /// Creates, compiles and attaches a shader to the program; the caller must link the program
        /// afterwards.
        /// </summary>
        private void LoadShader(string source, ShaderType type, int program, out int address)
        {
            address = GL.CreateShader(type);
            GL.ShaderSource(address, source);
            GL.CompileShader(address);
            GL.AttachShader(program, address);

            GL.GetShaderInfoLog(address);
        }
        /// <summary>
        /// Orthographic projection in logical units with top 0 and bottom RenderHeight, so y grows
        /// downward: (0,0) maps to the top-left corner and (RenderWidth, RenderHeight) to the
        /// bottom-right. InitOpenGL does not rebuild this, so call it after a size change.
        /// </summary>
        public void UpdateViewport()
        {
            mviewdata = OpenTK.Matrix4.CreateOrthographicOffCenter(0, RenderWidth, RenderHeight, 0, -1, 1);
        }
        /// <summary>
        /// Takes the last pooled item if there is one, since removing from the end of a List avoids
        /// shifting. The item is recorded both in its kind's active list, so it can return to the
        /// pool, and in mReadyItems, so it gets drawn. A reused item keeps last frame's field
        /// values until the caller overwrites them.
        /// </summary>
        private RectangleSpriteBatchItem GetSpriteBatchItem()
        {
            RectangleSpriteBatchItem result;
            var oldItemsCount = m_spriteBatchItemsOld.Count;
            if (oldItemsCount > 0)
            {
                result = m_spriteBatchItemsOld[oldItemsCount - 1];
                m_spriteBatchItems.Add(result);
                m_spriteBatchItemsOld.RemoveAt(oldItemsCount - 1);
            }
            else
            {
                result = new RectangleSpriteBatchItem();
                m_spriteBatchItems.Add(result);
            }
            mReadyItems.Add(result);

            return result;
        }
        /// <summary>
        /// Same pooling as GetSpriteBatchItem, for line items.
        /// </summary>
        private LineSpriteBatchItem GetLineSpriteBatchItem()
        {
            LineSpriteBatchItem result;
            var oldItemsCount = m_spriteBatchItemsOld_line.Count;
            if (oldItemsCount > 0)
            {
                result = m_spriteBatchItemsOld_line[oldItemsCount - 1];
                m_spriteBatchItems_line.Add(result);
                m_spriteBatchItemsOld_line.RemoveAt(oldItemsCount - 1);
            }
            else
            {
                result = new LineSpriteBatchItem();
                m_spriteBatchItems_line.Add(result);
            }
            mReadyItems.Add(result);
            return result;
        }
        /// <summary>
        /// Same pooling as GetSpriteBatchItem, for triangle-mesh items, which DrawCircle and
        /// DrawTriangles both use.
        /// </summary>
        private RectangleTrianglesBatchItem GetSTrianglespriteBatchItem()
        {
            RectangleTrianglesBatchItem result;
            var oldItemsCount = m_spriteBatchItemsOld_triangles.Count;
            if (oldItemsCount > 0)
            {
                result = m_spriteBatchItemsOld_triangles[oldItemsCount - 1];
                m_spriteBatchItems_triangles.Add(result);
                m_spriteBatchItemsOld_triangles.RemoveAt(oldItemsCount - 1);
            }
            else
            {
                result = new RectangleTrianglesBatchItem();
                m_spriteBatchItems_triangles.Add(result);
            }
            mReadyItems.Add(result);
            return result;
        }
        /// <summary>
        /// Creates a GL texture and uploads the image at once, so it needs the GL context. If
        /// neither NPOT extension is advertised, an image whose sides are not powers of two is
        /// resized with Rescale, and that copy is what gets uploaded now and re-uploaded later.
        /// Wrapping is clamp-to-edge; the filters set last, linear with linear mipmaps, are the
        /// ones in force, and GenerateMipmap builds the levels they sample.
        /// </summary>
        void AddTextureToOpenGL(Texture texture)
        {
            int t;
            GL.GenTextures(1, out t);
            ThownOnError();

            textures.Add(texture, t);

            var extensions = GL.GetString(StringName.Extensions);

            // Either extension name anywhere in the extension string counts as support; the string
            // is queried again for every texture.
            bool AllowNonPowerOfTwo = extensions.IndexOf("GL_OES_texture_npot") != -1;
            if (!AllowNonPowerOfTwo)
                AllowNonPowerOfTwo = extensions.IndexOf("GL_ARB_texture_non_power_of_two") != -1;

            int width = texture.Width;
            int height = texture.Height;


            Texture rescaled = texture;
            if (AllowNonPowerOfTwo)
            {
                textures_rescaled.Add(texture, texture);
            }
            else
            {
                var rwidth = (int)PeformanceHelper.NearestPowerOfTwo((uint)texture.Width);
                var rheight = (int)PeformanceHelper.NearestPowerOfTwo((uint)texture.Height);

                if (!texture.IsPowerOfTwo)
                {
                    rescaled = texture.Rescale(rwidth, rheight);
                }


                // For a texture that is already power-of-two, rescaled is still the original, so
                // the size stays unchanged.
                width = rescaled.Width;
                height = rescaled.Height;

                textures_rescaled.Add(texture, rescaled);
            }
            GL.BindTexture(TextureTarget.Texture2D, t);
            ThownOnError();
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, rescaled.Data);
            ThownOnError();
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            ThownOnError();
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            ThownOnError();
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            ThownOnError();
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
            ThownOnError();
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            ThownOnError();
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
            ThownOnError();

            GL.GenerateMipmap(TextureTarget.Texture2D);
            ThownOnError();
        }

        /// <summary>
        /// Loops because GL can hold several error flags, logging each under the tag OpenGLES. It
        /// never throws, so rendering continues after an error.
        /// </summary>
        private void ThownOnError()
        {
            ErrorCode error;
            while ((error = GL.GetError()) != ErrorCode.NoError)
            {
                Android.Util.Log.Error("OpenGLES", error.ToString());
            }
        }
        /// <summary>
        /// Deletes and recreates every loaded texture, including the default one, from its current
        /// Data. The keys are copied first because RemoveTextureToOpenGL changes the dictionary.
        /// All removals finish before any re-add, so Dictionary.Add never meets a leftover key.
        /// </summary>
        internal void ReAddTextures()
        {
            var textures_L = new List<Texture>(this.textures.Keys);
            for (var i = textures_L.Count - 1; i >= 0; i--)
                RemoveTextureToOpenGL(textures_L[i]);
            for (var i = textures_L.Count - 1; i >= 0; i--)
            {
                AddTextureToOpenGL(textures_L[i]);
            }
        }

        /// <summary>
        /// Handler for a texture's OnEndUpdate. It only queues the texture, so the upload happens
        /// in EndRender; a texture updated twice in one frame is queued and uploaded twice.
        /// </summary>
        private void Texture_OnUpdated(Texture texture)
        {
            mReadyToUpdate.Add(texture);
        }

        /// <summary>
        /// The texture must be loaded, because the indexer throws KeyNotFoundException otherwise.
        /// Binding 0 afterwards leaves no texture bound, and both maps drop the entry.
        /// </summary>
        void RemoveTextureToOpenGL(Texture texture)
        {
            GL.DeleteTexture(textures[texture]);
            ThownOnError();
            GL.BindTexture(TextureTarget.Texture2D, 0);
            ThownOnError();
            textures.Remove(texture);
            textures_rescaled.Remove(texture);
        }

        /// <summary>
        /// Only queues the texture; the GL texture is created at the next EndRender, and until then
        /// Draw gives its items a TextureID of -1.
        /// </summary>
        public void RegisterTexture(Texture texture)
        {
            mReadyToLoad.Add(texture);
        }
        /// <summary>
        /// Only queues the texture; deletion happens at the next EndRender, after that frame's
        /// loads.
        /// </summary>
        public void UnregisterTexture(Texture texture)
        {
            mReadyToUnload.Add(texture);
        }

        /// <summary>
        /// Queues a rectangle; nothing is drawn until Update and EndRender. Rectangles with
        /// negative size, or lying wholly outside 0..RenderWidth by 0..RenderHeight, are dropped.
        /// destinationTextureUV is a pixel region of the texture, and when its width and height are
        /// both zero the whole texture.Dimension is used.
        /// </summary>
        public void Draw(ref Vector4 rectangle, Color color, Texture texture, ref Vector4 destinationTextureUV)
        {

            var dest = destinationTextureUV;

            if (rectangle.Width < 0 || rectangle.Height < 0 ||
                rectangle.X2 <= 0 || rectangle.X1 > RenderWidth ||
                rectangle.Y2 <= 0 || rectangle.Y1 > RenderHeight)
            {
                return;
            }


            if (texture != null && destinationTextureUV.Width == 0 && destinationTextureUV.Height == 0)
            {
                dest = texture.Dimension;
            }
            var spritebatch_item = GetSpriteBatchItem();

            // Set depth
            spritebatch_item.Depth = 9;

            // Setup textures
            spritebatch_item.Texture = texture;

            // If there is a texture provided, figure out where to get the texel data for this item from
            if (texture != null)
            {
                // Converts the pixel region to 0..1 coordinates using the texture's own size. With
                // a 64-pixel-wide texture, dest.X 16 and dest.X2 48 give u from 0.25 to 0.75.
                spritebatch_item.TexCoordTL = new OpenTK.Vector2((float)(1.0 / (double)(texture.Width) * (double)(dest.X)), (float)(1.0 / (double)(texture.Height) * (double)(dest.Y)));
                spritebatch_item.TexCoordBR = new OpenTK.Vector2((float)(1.0 / (double)(texture.Width) * (double)(dest.X2)), (float)(1.0 / (double)(texture.Height) * (double)(dest.Y2)));
                // -1 marks a texture with no GL name yet, such as one registered but not yet
                // processed by EndRender.
                spritebatch_item.TextureID = -1;
                if (textures.ContainsKey(texture))
                    spritebatch_item.TextureID = textures[texture];
            }

            spritebatch_item.Texture = texture;
            // Setup color
            spritebatch_item.Color =
                new OpenTK.Vector4((((float)color.R) / 255f),
                    (((float)color.G) / 255f),
                    (((float)color.B) / 255f),
                    (((float)color.A) / 255f));

            // Setup vertices (for convienience, convert from doubles to floats).
            spritebatch_item.vertexTL =
                new OpenTK.Vector2((float)rectangle.X, (float)rectangle.Y);
            spritebatch_item.vertexTR =
                new OpenTK.Vector2((float)rectangle.X2, (float)rectangle.Y);
            spritebatch_item.vertexBR =
                new OpenTK.Vector2((float)rectangle.X2, (float)rectangle.Y2);
            spritebatch_item.vertexBL =
                new OpenTK.Vector2((float)rectangle.X, (float)rectangle.Y2);
        }


        /// <summary>
        /// Builds a fan in the scratch lists: the center first, then res + 1 rim points whose first
        /// and last share the same angle. Indices start at 0 because the lists were just cleared.
        /// Update passes each item the count of vertices already queued so they can be placed after
        /// earlier items.
        /// </summary>
        public void DrawCircle(Vector2 center, double radius, Color color)
        {
            mVertices.Clear();
            mIndices.Clear();
            mColors.Clear();

            var spritebatch_item = GetSTrianglespriteBatchItem();
            // Set depth
            spritebatch_item.Depth = 9;

            var start = mVertices.Count;

            // The drawn radius is 2 smaller but never below 1: radius 10 gives 8, and radius 2
            // gives 1.
            double r = Math.Max(1, radius - 2);
            mVertices.Add(center);
            mColors.Add(color);
            var res = 12;
            for (int i = 0; i < res + 1; i++)
            {
                // With res 12 the step is 30 degrees. Using sine for x and cosine for y puts the
                // first rim point directly below the center in this y-down projection.
                var angle = Math.PI * 2.0f / res * i;

                var x = Math.Sin(angle) * r;
                var y = Math.Cos(angle) * r;

                var p = new Vector2(x, y) + center;
                mVertices.Add(p);
                mColors.Add(color);

                if (i != 0)
                {
                    mIndices.Add((ushort)start);
                    mIndices.Add((ushort)((i - 1) + start));
                    mIndices.Add((ushort)(i + start));
                }
            }

            mIndices.Add((ushort)start);
            mIndices.Add((ushort)((1) + start));
            mIndices.Add((ushort)(res + start));

            spritebatch_item.SetVertices(mVertices);
            spritebatch_item.SetIndices(mIndices);
            spritebatch_item.SetColors(mColors);

        }

        /// <summary>
        /// Records only the endpoints and color; the line item produces its own vertices and
        /// indices when Update asks for them.
        /// </summary>
        public void DrawLine(Vector2 start, Vector2 end, Color color)
        {
            var spritebatch_item = GetLineSpriteBatchItem();
            // Set depth
            spritebatch_item.Depth = 9;

            // Setup color
            spritebatch_item.Color =
                new OpenTK.Vector4((((float)color.R) / 255f),
                    (((float)color.G) / 255f),
                    (((float)color.B) / 255f),
                    (((float)color.A) / 255f));

            // Setup line points (for convienience, convert from doubles to floats).
            spritebatch_item.Start = new OpenTK.Vector2((float)start.X, (float)start.Y);
            spritebatch_item.Stop = new OpenTK.Vector2((float)end.X, (float)end.Y);
        }

        /// <summary>
        /// Takes caller-built geometry as it is; unlike the other draw methods, which use depth 9,
        /// it sets depth 10.
        /// </summary>
        public void DrawTriangles(FastStructList<Vector2> vertices, FastStructList<ushort> indices, FastStructList<Color> colors)
        {
            var triangles = GetSTrianglespriteBatchItem();
            triangles.Depth = 10;
            triangles.SetVertices(vertices);
            triangles.SetIndices(indices);
            triangles.SetColors(colors);
        }

        /// <summary>
        /// Clears color and depth so each frame starts empty and the depth test starts fresh.
        /// </summary>
        public void BeginRender()
        {
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.Enable(OpenTK.Graphics.ES20.EnableCap.DepthTest);
            GL.ClearColor(0, 0, 0, 1);
            ThownOnError();
        }

        /// <summary>
        /// Must run after the frame's Draw calls and before EndRender, which draws from these
        /// buffers in the same item order. Each item adds its indices first, given the vertices
        /// queued so far (vertdata.Count / 2, since a position is two floats), then its positions,
        /// colors and texcoords.
        /// </summary>
        public void Update()
        { 
            texcoords.Clear();
            vertdata.Clear();
            coldata.Clear();
            inds.Clear();

            int items_length = mReadyItems.Count;
            for (int i = 0; i < items_length; i++)
            {
                var o = mReadyItems[i];

                int returnedcount = 0;

                inds.AddRange(o.AddIndices((ushort)(vertdata.Count / 2), ref returnedcount), returnedcount);

                vertdata.AddRange(o.GetVertices(ref returnedcount), returnedcount);

                coldata.AddRange(o.GetColors(ref returnedcount), returnedcount);

                texcoords.AddRange(o.GetTextureCoords(ref returnedcount), returnedcount);
            }

            // get the location (index) of the buffers that will contain the vertex data)
            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo_position);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(vertdata.Count * sizeof(float)), vertdata.ToArray(), BufferUsage.StaticDraw);
            // VertexAttribPointer captures the buffer bound at that moment, so each attribute
            // keeps its own buffer after ArrayBuffer is unbound below.
            GL.VertexAttribPointer(attribute_vpos, 2, VertexAttribPointerType.Float, false, 0, 0);
            ThownOnError();


            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo_color);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(coldata.Count * sizeof(float)), coldata.ToArray(), BufferUsage.StaticDraw);
            GL.VertexAttribPointer(attribute_vcol, 4, VertexAttribPointerType.Float, true, 0, 0);
            ThownOnError();

            GL.BindBuffer(BufferTarget.ArrayBuffer, vbo_texcoord);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(texcoords.Count * sizeof(float)), texcoords.ToArray(), BufferUsage.StaticDraw);
            GL.VertexAttribPointer(attribute_texcoord, 2, VertexAttribPointerType.Float, true, 0, 0);
            ThownOnError();
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            ThownOnError();

            // The element buffer is left bound, because DrawElements in EndRender reads indices
            // from it.
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, ibo_elements);
            GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(inds.Count * sizeof(ushort)), inds.ToArray(), BufferUsage.StaticDraw);
            ThownOnError();
        }

        /// <summary>
        /// Handles the texture queues before drawing, so textures requested during the frame are
        /// ready. Loads run before unloads, so a texture registered and unregistered in the same
        /// frame ends up removed.
        /// </summary>
        public void EndRender()
        {
            GL.UseProgram(pgmID);
            ThownOnError();


            var check1 = mReadyToLoad.Count;
            if (check1 > 0)
            {
                for (int i = 0; i < check1; i++)
                {
                    var tex = mReadyToLoad[i];
                    tex.OnEndUpdate += Texture_OnUpdated;
                    AddTextureToOpenGL(tex);
                }
                mReadyToLoad.Clear();
            }
            check1 = mReadyToUnload.Count;
            if (check1 > 0)
            {
                for (int i = 0; i < check1; i++)
                {
                    var tex = mReadyToUnload[i];
                    tex.OnEndUpdate -= Texture_OnUpdated;
                    // RemoveAll takes out every queued copy, since a texture can be queued more
                    // than once.
                    mReadyToUpdate.RemoveAll(x => x == tex);
                    RemoveTextureToOpenGL(tex);
                }
                mReadyToUnload.Clear();
            }


            check1 = mReadyToUpdate.Count;
            if (check1 > 0)
            {
                for (int i = 0; i < check1; i++)
                {
                    var texture1 = mReadyToUpdate[i];
                    // Unloaded textures were dropped from this queue above, so each entry is
                    // still in textures_rescaled.
                    var rescaled = textures_rescaled[texture1];
                    if (rescaled != texture1)
                    {
                        // Passes the stored power-of-two copy to Rescale, because that copy, not
                        // the original, is what gets uploaded.
                        texture1.Rescale(rescaled);
                    }
                    var t = textures[texture1];
                    GL.BindTexture(TextureTarget.Texture2D, t);
                    // TexSubImage2D writes into the storage that AddTextureToOpenGL allocated, so
                    // the copy's size must match it. Mipmaps are regenerated because the base
                    // level changed.
                    GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, rescaled.Width, rescaled.Height, PixelFormat.Rgba, PixelType.UnsignedByte, rescaled.Data);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                    GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);

                    GL.GenerateMipmap(TextureTarget.Texture2D);
                    ThownOnError();
                }
                mReadyToUpdate.Clear();
            }

            GL.EnableVertexAttribArray(attribute_vpos);
            GL.EnableVertexAttribArray(attribute_vcol);
            GL.EnableVertexAttribArray(attribute_texcoord);

            // offset counts the indices already drawn, and DrawElements takes a byte offset into
            // the element buffer. After an item with 6 indices, the next item starts at byte 12.
            var readyItemsLenght = mReadyItems.Count;
            var offset = 0;
            GL.UniformMatrix4(uniform_mview, false, ref mviewdata);
            GL.ActiveTexture(TextureUnit.Texture0);

            for (var i = 0; i < readyItemsLenght; i++)
            {
                var item = mReadyItems[i];
                var indexCount = item.Indices;

                if (item.Texture == null)
                {
                    // Untextured items bind the one-pixel default texture so the shader still has
                    // something to sample.
                    GL.BindTexture(TextureTarget.Texture2D, textures[defaultTexture]);
                }
                else
                {
                    GL.BindTexture(TextureTarget.Texture2D, item.TextureID);
                }

                GL.DrawElements(BeginMode.Triangles, indexCount, DrawElementsType.UnsignedShort, (IntPtr)(offset * sizeof(ushort)));

                offset += indexCount;
            }

            GL.DisableVertexAttribArray(attribute_vpos);
            GL.DisableVertexAttribArray(attribute_vcol);
            GL.DisableVertexAttribArray(attribute_texcoord);

            ThownOnError();
            // Returns this frame's items to the pools and empties mReadyItems, so the next frame
            // starts with nothing queued.
            m_spriteBatchItemsOld.AddRange(m_spriteBatchItems);
            m_spriteBatchItems.Clear();

            m_spriteBatchItemsOld_line.AddRange(m_spriteBatchItems_line);
            m_spriteBatchItems_line.Clear();

            m_spriteBatchItemsOld_triangles.AddRange(m_spriteBatchItems_triangles);
            m_spriteBatchItems_triangles.Clear();
            mReadyItems.Clear();
        }

        /// <summary>
        /// Texture work requested between frames, applied at the start of EndRender in the order
        /// load, unload, update.
        /// </summary>
        private List<Texture> mReadyToLoad = new List<Texture>();
        private List<Texture> mReadyToUnload = new List<Texture>();
        private List<Texture> mReadyToUpdate = new List<Texture>();


    }
}
