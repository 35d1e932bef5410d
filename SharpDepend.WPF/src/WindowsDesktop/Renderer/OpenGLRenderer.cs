/*
 * Hosts an OpenTK GLControl inside WPF through WindowsFormsHost and exposes it as an
 * IGraphicsDevice. The GL control and the OpenGLRendererShared drawer are created on the first
 * Loaded event. Textures registered before then are queued and handed to the drawer at that point.
 * A resize only records the new bounds and sets a flag, and the drawer is reinitialised at the
 * next BeginRender. EndRender makes the context current, lets the drawer flush, swaps buffers and
 * releases the context again. Mouse and key input arriving on the WinForms control is translated
 * into WPF routed events and raised on the parent element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SharpDepend.Datatypes;
using System.Collections.ObjectModel;
using BeltaNix;
using Color = SharpDepend.Datatypes.Color;
using Vector2 = SharpDepend.Datatypes.Vector2;
using Vector4 = SharpDepend.Datatypes.Vector4;
using MouseButton = System.Windows.Input.MouseButton;
using KeyPressEventArgs = System.Windows.Forms.KeyPressEventArgs;

namespace SharpDepend.WindowsDesktop.Renderer
{
    using Key = System.Windows.Input.Key;
    public class OpenGLRenderer : WindowsFormsHost, IGraphicsDevice
    {
        // ==============================================================================
        // ==================================IGraphicsDisplay============================
        // ==============================================================================
        public IGraphicsDisplay GraphicsDisplay { get; private set; }
        /// <summary>
        /// DisposeDevice locks on this display's Locker, so this must run before the device is
        /// disposed.
        /// </summary>
        public void Initialize(IGraphicsDisplay graphicsDisplay)
        {
            GraphicsDisplay = graphicsDisplay;
        }
        /// <summary>
        /// Forwards a translated input event to the parent element, so WPF handlers above this host
        /// receive input that the WinForms child consumed.
        /// </summary>
        [DebuggerStepThrough]
        private void RaiseToParent(RoutedEventArgs args)
        {
            // Any exception is caught and discarded, including the null reference raised when
            // Parent is not a FrameworkElement, so input forwarding never throws back into the
            // WinForms handler.
            try
            {
                (Parent as FrameworkElement).RaiseEvent(args);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Control keys, Menu and Shift are mapped explicitly to the left-hand WPF variants before
        /// the general name lookup below.
        /// </summary>
        public static Key ConvertToWpf(System.Windows.Forms.Keys inputKey)
        {
            switch (inputKey)
            {
                case System.Windows.Forms.Keys.ControlKey:
                case System.Windows.Forms.Keys.LControlKey:
                case System.Windows.Forms.Keys.Control:
                    return Key.LeftCtrl;
                case System.Windows.Forms.Keys.RControlKey:
                    return Key.RightCtrl;
            }

            if (inputKey == System.Windows.Forms.Keys.ControlKey)
                return Key.LeftCtrl;

            if (inputKey == System.Windows.Forms.Keys.Menu)
                return Key.LeftAlt;

            if (inputKey == System.Windows.Forms.Keys.ShiftKey)
                return Key.LeftShift;

            Key convertedKey;
            try
            {
                // Every other key is matched by enum name: Keys.A gives "A", which parses to
                // Key.A. A name that WPF's Key lacks throws and yields Key.None.
                convertedKey = (Key)Enum.Parse(typeof(Key), inputKey.ToString());
            }
            catch
            {
                convertedKey = Key.None;
            }

            return convertedKey;
        }

        /// <summary>
        /// Returns null for no button, and for a combination, such as Left and Right held together,
        /// which matches no single member.
        /// </summary>
        private MouseButton? ConvertToWpf(System.Windows.Forms.MouseButtons winformButton)
        {
            switch (winformButton)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    return MouseButton.Left;
                case System.Windows.Forms.MouseButtons.None:
                    return null;
                case System.Windows.Forms.MouseButtons.Right:
                    return MouseButton.Right;
                case System.Windows.Forms.MouseButtons.Middle:
                    return MouseButton.Middle;
                case System.Windows.Forms.MouseButtons.XButton1:
                    return MouseButton.XButton1;
                case System.Windows.Forms.MouseButtons.XButton2:
                    return MouseButton.XButton2;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the horizontal scale of the composition target's device transform, for example 1.5
        /// at 144 DPI. Returns 0 while the control is not connected to a presentation source.
        /// </summary>
        private double GetDPIScale()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
                return source.CompositionTarget.TransformToDevice.M11;
            return 0;
        }

        /// <summary>
        /// Stays null until OpenGLRenderer_Loaded creates it, and every draw and render call checks
        /// it first.
        /// </summary>
        private OpenGLRendererShared gl = null;

        private class Apan : GLControl
        {
            public Apan(GraphicsMode mode, int major, int minor, GraphicsContextFlags flags)
                : base(mode, major, minor, flags) {
            }

            protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
            {
                base.OnMouseWheel(e);
            }

            protected override void OnScroll(System.Windows.Forms.ScrollEventArgs se)
            {
                base.OnScroll(se);
            }
        }

        private void GlControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyCode carries the key without modifier bits, so Ctrl+A arrives here as A.
            Key key = ConvertToWpf(e.KeyCode);
            
            // The event uses timestamp 0 and the presentation source this element currently
            // belongs to.
            System.Windows.Input.KeyEventArgs arg = new System.Windows.Input.KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(this), 0, key);
            arg.RoutedEvent = Keyboard.KeyDownEvent;
            arg.Source = this;
            RaiseToParent(arg);
        }

        void glControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A press with no single mapped button, meaning none or several held together, is
            // dropped.
            MouseButton? key = ConvertToWpf(e.Button);
            if (key == null) return;
            MouseButtonEventArgs arg = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, key.Value);
            // It is raised as the tunnelling preview event, so ancestors of the host see it first.
            arg.RoutedEvent = Mouse.PreviewMouseDownEvent;
            arg.Source = this;
            RaiseToParent(arg);
        }

        /// <summary>
        /// Shared by every renderer instance, it holds whichever renderer last saw the pointer
        /// hover or move over its GL control.
        /// </summary>
        internal static UIElement MouseOverElement;

        private void GlControl_MouseHover(object sender, System.EventArgs e)
        {
            MouseOverElement = this;
            System.Windows.Input.MouseEventArgs arg = new System.Windows.Input.MouseEventArgs(Mouse.PrimaryDevice, 0);
            arg.RoutedEvent = Mouse.MouseEnterEvent;
            arg.Source = this;
            RaiseToParent(arg);
        }

        private void glControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            MouseOverElement = this;
            MouseButton? key = ConvertToWpf(e.Button);
            // A move with no single button is reported as a hover, which raises MouseEnter. A move
            // with one button raises PreviewMouseMove carrying that button.
            if (key == null)
            {
                GlControl_MouseHover(sender, e);
                return;
            }
            MouseButtonEventArgs arg = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, key.Value);
            arg.RoutedEvent = Mouse.PreviewMouseMoveEvent;
            arg.Source = this;
            RaiseToParent(arg);
        }

        void glControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            MouseButton? key = ConvertToWpf(e.Button);
            if (key == null) return;
            MouseButtonEventArgs arg = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, key.Value);
            arg.RoutedEvent = Mouse.PreviewMouseUpEvent;
            arg.Source = this;
            RaiseToParent(arg);
        }

        private void GlControl_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The wheel delta passes through unchanged, for example 120 per notch.
            MouseWheelEventArgs arg = new MouseWheelEventArgs(Mouse.PrimaryDevice, 0, e.Delta);
            arg.RoutedEvent = Mouse.PreviewMouseWheelEvent;
            arg.Source = this;

            RaiseToParent(arg);
        }

        /// <summary>
        /// Set once the first Loaded has finished creating the control and drawer; Enable reports
        /// it.
        /// </summary>
        private bool mHasInit = false;
        /// <summary>
        /// Holds every registered texture, whether already given to the drawer or still queued.
        /// Textures is a live read-only view over this list.
        /// </summary>
        private List<Datatypes.Texture> mTextures;
        private ReadOnlyCollection<Datatypes.Texture> mTexturesReadonly;
        public ReadOnlyCollection<Datatypes.Texture> Textures { get { return mTexturesReadonly; } }

        public OpenGLRenderer()
            : base()
        {
            mTextures = new List<Datatypes.Texture>();
            mTexturesReadonly = new ReadOnlyCollection<Datatypes.Texture>(mTextures);
            // GL setup waits for Loaded. Size changes before then only update bounds.
            this.Loaded += OpenGLRenderer_Loaded;
            this.SizeChanged += OpenGLRenderer_SizeChanged;
        }

        private void OpenGLRenderer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This only records the size. The GL viewport changes at the next BeginRender.
            SetViewportSize(e.NewSize.Width, e.NewSize.Height);
        }

        OpenTK.GLControl glControl;
        private Rect bounds;
        /// <summary>
        /// Holds textures registered while the control or drawer did not exist. LoadQueuedTextures
        /// hands them to the drawer and empties this list.
        /// </summary>
        private List<Datatypes.Texture> mLoadedTextures = new List<Datatypes.Texture>();

        private void GlControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            
        }

        private void OpenGLRenderer_Loaded(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            // The first Loaded creates everything. Any later Loaded only flushes textures queued
            // since then.
            if (glControl == null)
            {
                CaptureMouseWheelWhenUnfocusedBehavior.SetIsEnabled(this, true);
                var winFormHost1 = (WindowsFormsHost)sender;

                GraphicsContextFlags contextFlags = GraphicsContextFlags.Default;
                // Requests 32-bit colour, a 24-bit depth buffer, no stencil, 2 samples and an
                // OpenGL 2.0 context. The context is made current so the drawer setup below issues
                // its GL calls against it.
                glControl = new Apan(new GraphicsMode(32, 24, 0, 2), 2, 0, contextFlags);
                glControl.MakeCurrent();

                glControl.Paint += GLControl_Paint;

                glControl.Dock = System.Windows.Forms.DockStyle.Fill;

                glControl.MouseDown += glControl_MouseDown;
                glControl.MouseMove += glControl_MouseMove;
                glControl.MouseUp += glControl_MouseUp;
                glControl.MouseHover += GlControl_MouseHover;
                glControl.MouseWheel += GlControl_MouseWheel;

                glControl.KeyDown += GlControl_KeyDown;
                glControl.KeyPress += GlControl_KeyPress;
                
                // Hosting the control as the child places it in the WPF layout, and Fill docking
                // makes it cover the host.
                winFormHost1.Child = glControl;
                DependencyObject parent = Parent;

                double w = 0;
                double h = 0;

                // The initial size comes from the parent's actual size when the parent is a
                // FrameworkElement, otherwise from this host's own.
                if (parent is FrameworkElement)
                {
                    w = ((Parent as FrameworkElement).ActualWidth);
                    h = ((Parent as FrameworkElement).ActualHeight);
                } else
                {
                    w = ActualWidth;
                    h = ActualHeight;
                }

                bounds.Width = w;
                bounds.Height = h;

                gl = new OpenGLRendererShared();
                gl.InitialiseData((float)bounds.Width, (float)bounds.Height, (float)GetDPIScale());

                // Queued textures are uploaded while the context is still current, before it is
                // released below.
                LoadQueuedTextures();
                mHasInit = true;
                // Releasing the context lets EndRender make it current on the rendering thread,
                // since a GL context can be current on only one thread at a time.
                glControl.Context.MakeCurrent(null);
                Ready = true;
            }
            else
            {
                LoadQueuedTextures();
            }
        }

        private void LoadQueuedTextures()
        {
            foreach (Datatypes.Texture texture in mLoadedTextures)
            {
                InternalAddTexture(texture);
            }

            mLoadedTextures.Clear();
        }

        /// <summary>
        /// Stores the size and DPI scale and sets LazyUpdateGL. No GL call happens here;
        /// BeginRender applies the change through LazyChangeSize.
        /// </summary>
        public void SetViewportSize(double width, double height)
        {
            bounds.Width = width;
            bounds.Height = height;
            dpiScale = GetDPIScale();
            LazyUpdateGL = true;
        }

        /// <summary>
        /// Makes the context current, passes the stored size and DPI scale to the drawer, updates
        /// its viewport, then releases the context. When no control exists yet the flag stays set,
        /// so the resize is retried at a later BeginRender.
        /// </summary>
        private void LazyChangeSize()
        {
            if (glControl != null)
            {
                glControl.MakeCurrent();
                if (gl != null)
                {
                    gl.InitOpenGL(bounds.Width, bounds.Height, dpiScale);
                    gl.UpdateViewport();
                }
                
                glControl.Context.MakeCurrent(null);
                LazyUpdateGL = false;
            }
        }

        /// <summary>
        /// A WinForms paint only raises RaiseOnRender. Drawing happens solely through its
        /// subscribers.
        /// </summary>
        private void GLControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (RaiseOnRender != null)
            {
                RaiseOnRender();
            }
        }  

        /// <summary>
        /// Transforms the element's top-left and bottom-right corners into the container's
        /// coordinates and spans a rectangle between them. An element 100x50 offset by (10,20)
        /// gives (10,20) to (110,70).
        /// </summary>
        private static Rect GetBoundingBox(FrameworkElement element, FrameworkElement containerWindow)
        {
            System.Windows.Media.GeneralTransform foregroundTransform = element.TransformToAncestor(containerWindow);
            System.Windows.Point foregroundPosition = foregroundTransform.Transform(new System.Windows.Point(0, 0));
            System.Windows.Point foregroundEndPos = foregroundTransform.Transform(new System.Windows.Point(element.ActualWidth, element.ActualHeight));

            return new Rect(foregroundPosition, foregroundEndPos);
        }

        public event Action RaiseOnRender;

        public bool ManualRender
        {
            get { return true; }
        }

        /// <summary>
        /// Reports whether first-time setup has completed. The setter ignores its value.
        /// </summary>
        public bool Enable
        {
            get { return mHasInit; }
            set { }
        }

        /// <summary>
        /// Truncates the stored WPF width, so 640.7 becomes 640.
        /// </summary>
        public int RenderWidth
        {
            get { return (int)bounds.Width; }
        }

        public int RenderHeight
        {
            get { return (int)bounds.Height; }
        }

        public bool RenderTextures { get; set; }

        public bool ManualRendering => false;

        public bool Ready { get; private set; }
        
        /// <summary>
        /// Throws for a texture that is already registered. Before the control and drawer exist,
        /// the texture is queued instead of uploaded; either way it joins mTextures.
        /// </summary>
        public void RegisterTexture(Datatypes.Texture texture)
        {
            if (mTextures.Contains(texture))
                throw new Exception("Texture already added.");


            if (glControl != null && gl != null)
                InternalAddTexture(texture);
            else
                mLoadedTextures.Add(texture);
            mTextures.Add(texture);
        }

        /// <summary>
        /// Throws for a texture that was never registered. Otherwise it is removed from the drawer
        /// or from the pending queue, depending on whether GL is set up.
        /// </summary>
        public void UnregisterTexture(Datatypes.Texture texture)
        {
            if (!mTextures.Contains(texture))
                throw new Exception("Texture can not be removed. It do not exist.");

            if (glControl != null && gl != null)
                InternalRemoveTexture(texture);
            else
                mLoadedTextures.Remove(texture);
            mTextures.Remove(texture);
        }


        public void UpdateTexture(Datatypes.Texture texture)
        {
            
        }
        private void InternalAddTexture(Datatypes.Texture texture)
        {
            gl.RegisterTexture(texture);
        }
        private void InternalRemoveTexture(Datatypes.Texture texture)
        {
            gl.UnregisterTexture(texture);
        }

        /// <summary>
        /// This untextured overload forwards with no texture and Vector4.Default as the UV
        /// rectangle.
        /// </summary>
        public void Draw(ref SharpDepend.Datatypes.Vector4 rectangle, SharpDepend.Datatypes.Color color)
        {
            Vector4 defaultUV = Vector4.Default;
            Draw(ref rectangle, color, null, ref defaultUV);
        }

        public void Draw(ref SharpDepend.Datatypes.Vector4 rectangle, SharpDepend.Datatypes.Color color, SharpDepend.Datatypes.Texture texture, ref SharpDepend.Datatypes.Vector4 destinationTextureUV)
        {
            // Draw calls before the first Loaded, or after DisposeDevice has cleared glControl,
            // are ignored.
            if (glControl == null || gl == null)
                return;

            gl.Draw(ref rectangle, color, texture, ref destinationTextureUV);
        }

        public void DrawLine(SharpDepend.Datatypes.Vector2 start, SharpDepend.Datatypes.Vector2 end, SharpDepend.Datatypes.Color color)
        {
            if (glControl == null || gl == null)
                return;
            gl.DrawLine(start, end, color);
        }

        public void DrawCircle(Vector2 position, double radius, Color color)
        {
            if (glControl == null || gl == null)
                return;
            gl.DrawCircle(position, radius, color);
        }

        public event Action ResolutionChanged;
        public event Action OnManualRender;

        public void DrawTriangles(FastStructList<Vector2> vertices, FastStructList<ushort> indices, FastStructList<Color> color)
        {
            if (glControl == null || gl == null)
                return;
            gl.DrawTriangles(vertices,indices, color);
        }

        public void SetClip(Vector4 plane)
        {
            
        }

        /// <summary>
        /// Applies a pending resize, if any, before the frame is drawn.
        /// </summary>
        public void BeginRender()
        {
            if (LazyUpdateGL)
                LazyChangeSize();
        }

        /// <summary>
        /// Because this lock is static, EndRender is serialised across all OpenGLRenderer
        /// instances. Each instance takes and releases its context inside the lock.
        /// </summary>
        static volatile object SLock = new object();
        public void EndRender()
        {
            var control = this.glControl;
            var renderer = this.gl;
            // Nothing is presented until Loaded has created both the control and the drawer.
            if (control == null || renderer == null)
                return;

            lock (SLock)
            {
                try
                {
                    // The order is make current, drawer begin, update, end, swap, then release.
                    // Any exception in this sequence is caught and that frame is dropped.
                    control.MakeCurrent();
                    renderer.BeginRender();
                    renderer.Update();
                    renderer.EndRender();
                    glControl.SwapBuffers();
                    control.Context.MakeCurrent(null);
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Runs under the display's Locker, with Ready cleared first. The drawer object is kept,
        /// but with glControl null every draw and render call returns early.
        /// </summary>
        public void DisposeDevice()
        {
            lock (GraphicsDisplay.Locker)
            {
                Ready = false;
                if (glControl != null)
                {
                    glControl.Dispose();
                    glControl = null;
                }
            }
        }

        public void ResetClip()
        {
            
        }

        /// <summary>
        /// Captured by SetViewportSize and passed to the drawer by LazyChangeSize.
        /// </summary>
        private double dpiScale;

        /// <summary>
        /// Set by SetViewportSize, and cleared only after LazyChangeSize has applied the size to an
        /// existing control.
        /// </summary>
        private bool LazyUpdateGL = false;
    }
}
