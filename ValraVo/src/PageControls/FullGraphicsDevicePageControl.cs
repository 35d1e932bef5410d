/*
 * Base for full-screen page controls that draw a BasicGuiManager tree on a graphics host.
 * Initialize runs the subclass's OnInitialize to get the host, subscribes to device load/unload
 * and texture events, and registers the track area's existing textures with the host. It then
 * builds the GUI manager and calls OnGuiInitialize, so subclasses build their GUI only after the
 * manager exists. While the device is loaded, pointer input goes to the GUI manager, and each
 * render tick draws the GUI under the display lock.
 */
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using ValraVo.ApplicationInterface;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Misc;

namespace ValraVo.PageControls
{
    public abstract class FullGraphicsDevicePageControl : IInternalEngineClass
    {
        
        private IValraVoApplication mApplication;
        private IGraphicsHostInterface mGraphicsHostInterface;
        private bool mRenderThreadRunning;
        private BasicGuiManager mGuiManager;
        public abstract IGraphicsHostInterface OnInitialize(IValraVoApplication application);
        public abstract void OnGuiInitialize(BasicGuiManager gui);

        protected IValraVoApplication Application
        {
            get
            {
                return mApplication;
            }
        }
        protected BasicGuiManager GuiManager
        {
            get
            {
                return mGuiManager;
            }
        }

        protected IGraphicsDisplay GraphicsDisplay
        {
            get
            {
                // Reads through the host interface, so it is only valid after Initialize has
                // stored it.
                return mGraphicsHostInterface.CurrentGraphicsHost;
            }
        }
        /// <summary>
        /// Stays true until the first render in which RenderHeight is nonzero, so
        /// OnGuiRenderSizeInitialized runs once, and only with a real size.
        /// </summary>
        bool mFirstTimeSizeInit = true;
        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mGraphicsHostInterface = OnInitialize(application);
            mGraphicsHostInterface.CurrentGraphicsHost.DeviceUnloaded += CurrentGraphicsHost_DeviceUnloaded;
            mGraphicsHostInterface.CurrentGraphicsHost.DeviceLoaded += CurrentGraphicsHost_DeviceLoaded;

            application.Core.TrackAreaManager.OnTextureAdded += TrackAreaManager_OnTextureAdded;
            application.Core.TrackAreaManager.OnTextureRemoved += TrackAreaManager_OnTextureRemoved;

            // Textures that already exist are copied to this host here; later ones arrive through
            // the OnTextureAdded and OnTextureRemoved handlers.
            foreach (var item in application.Core.TrackAreaManager.GraphicsHost.GraphicsDevice.Textures)
            {
                mGraphicsHostInterface.CurrentGraphicsHost.RegisterTexture(item);
            }
            mGuiManager = new BasicGuiManager(mGraphicsHostInterface.CurrentGraphicsHost);
            mGuiManager.MainPanel.BackgroundColor = Color.Black;
            OnGuiInitialize(mGuiManager);
        }

        private void TrackAreaManager_OnTextureAdded(Texture texture)
        {
            mGraphicsHostInterface.CurrentGraphicsHost.RegisterTexture(texture);
        }

        private void TrackAreaManager_OnTextureRemoved(Texture texture)
        {
            mGraphicsHostInterface.CurrentGraphicsHost.UnregisterTexture(texture);
        }

        public virtual void OnGuiRenderSizeInitialized()
        {

        }
        private void CurrentGraphicsHost_DeviceLoaded()
        {
            // Devices that render manually drive drawing through their own OnManualRender event;
            // all others draw on the core's GUI update tick.
            if (mGraphicsHostInterface.CurrentGraphicsHost.GraphicsDevice.ManualRendering)
            {
                mGraphicsHostInterface.CurrentGraphicsHost.GraphicsDevice.OnManualRender += Application_OnGUIUpdate;
            }
            else
            {
                mApplication.Core.OnGUIUpdate += Application_OnGUIUpdate;
            }
            // Pointer input is hooked only while the device is loaded, so no input reaches the GUI
            // manager between an unload and the next load.
            mGraphicsHostInterface.CurrentGraphicsHost.PointDown += CurrentGraphicsHost_PointDown;
            mGraphicsHostInterface.CurrentGraphicsHost.PointMove += CurrentGraphicsHost_PointMove;
            mGraphicsHostInterface.CurrentGraphicsHost.PointUp += CurrentGraphicsHost_PointUp;
            mGraphicsHostInterface.CurrentGraphicsHost.PointWheel += CurrentGraphicsHost_PointWheel;
        }



        private void CurrentGraphicsHost_DeviceUnloaded()
        {
            mGraphicsHostInterface.CurrentGraphicsHost.PointDown -= CurrentGraphicsHost_PointDown;
            mGraphicsHostInterface.CurrentGraphicsHost.PointMove -= CurrentGraphicsHost_PointMove;
            mGraphicsHostInterface.CurrentGraphicsHost.PointUp -= CurrentGraphicsHost_PointUp;
            mGraphicsHostInterface.CurrentGraphicsHost.PointWheel -= CurrentGraphicsHost_PointWheel;

            // Checks the same ManualRendering flag as DeviceLoaded, so the handler is removed from
            // the event it was added to.
            if (mGraphicsHostInterface.CurrentGraphicsHost.GraphicsDevice.ManualRendering)
            {
                mGraphicsHostInterface.CurrentGraphicsHost.GraphicsDevice.OnManualRender -= Application_OnGUIUpdate;
            }
            else
            {
                mApplication.Core.OnGUIUpdate -= Application_OnGUIUpdate;
            }
            lock (mGraphicsHostInterface.CurrentGraphicsHost.Locker)
            {
                mRenderThreadRunning = false;
            }
        }

        private bool CurrentGraphicsHost_PointDown(ref TouchLocation location, int id, int touchCount)
        {
            return mGuiManager.OnMouseDown(ref location, id, touchCount);
        }

        private void CurrentGraphicsHost_PointMove(ref TouchLocation location, int id, int touchCount)
        {
            mGuiManager.OnMouseMove(ref location, id, touchCount);
        }

        private void CurrentGraphicsHost_PointUp(ref TouchLocation location, int id, int touchCount)
        {
            mGuiManager.OnMouseUp(ref location, id, touchCount);
        }

        private void CurrentGraphicsHost_PointWheel(ref TouchLocation location)
        {
            mGuiManager.OnMouseWheel(ref location);
        }


        private void Application_OnGUIUpdate()
        {
            // Skips the frame when there is no display or device, or the device is disabled. These
            // checks run before the lock is taken.
            if (mGuiManager.Display == null)
                return;



            var graphicsDevice = mGuiManager.Display.GraphicsDevice;
            if (graphicsDevice == null)
                return;
            if (graphicsDevice.Enable == false)
                return;


            // Drawing happens under the display's lock. The early return when Ready is false still
            // releases it, as lock does on any exit.
            lock (mGuiManager.Display.Locker)
            {

                if (mGuiManager.Display.Ready == false)
                    return;

                // While RenderHeight is 0 the flag stays set and the check repeats on the next
                // frame.
                if (mFirstTimeSizeInit)
                {
                    if (mGuiManager.Display.GraphicsDevice.RenderHeight != 0)
                    {
                        mFirstTimeSizeInit = false;
                        OnGuiRenderSizeInitialized();
                    }
                }

                // BeginRender and EndRender bracket OnDrawGui, so subclasses that override it draw
                // inside the same frame.
                mGraphicsHostInterface.CurrentGraphicsHost.GraphicsDevice.BeginRender();

                OnDrawGui();

                mGraphicsHostInterface.CurrentGraphicsHost.GraphicsDevice.EndRender();

            }
        }

        /// <summary>
        /// By default the whole GUI tree is drawn onto the host's device; overrides can add to this
        /// drawing or replace it.
        /// </summary>
        protected virtual void OnDrawGui()
        {
            mGuiManager.Draw(mGraphicsHostInterface.CurrentGraphicsHost.GraphicsDevice);
        }
    }
}
