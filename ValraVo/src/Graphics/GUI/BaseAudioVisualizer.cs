/*
 * Clamps a value into the range given at construction and keeps a subclass's OnRender hooked to a
 * per-frame source while rendering is enabled. The graphics display is created in the constructor.
 * If its device renders manually, OnRender follows the device's OnManualRender event; otherwise it
 * follows the application core's OnGUIUpdate event. RenderEnable switches that subscription and
 * the display's Enable flag together. The device load and unload handlers re-attach or detach
 * OnRender when the device changes.
 */
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.GUI
{
    public abstract class BaseAudioVisualizer<TUIElement>
        where TUIElement : class
    {
        private double mValue;
        private double mMaxValue;
        private double mMinValue;
        public IGraphicsDisplay Graphics { get; private set; }
        public double Value
        {
            get
            {
                return mValue;
            }
            set
            {
                // Values above max become max, then values below min become min: with min 0 and
                // max 1, 1.5 gives 1 and -0.2 gives 0.
                mValue = value > mMaxValue ? mMaxValue : value < mMinValue ? mMinValue : value;
            }
        }
        public Color MarkerColor { get; set; }
        public Color VisualColor { get; set; }
        private bool mRenderEnable = false;
        /// <summary>
        /// Its Core supplies OnGUIUpdate, which is the render source when the device does not
        /// render manually.
        /// </summary>
        private IValraVoApplication mApplication;
        public bool RenderEnable
        {
            get
            {
                return mRenderEnable;
            }
            set
            {
                // Only a real change touches the events, so setting the same value twice cannot
                // subscribe OnRender twice.
                if (mRenderEnable != value)
                {
                    if (Graphics.GraphicsDevice.ManualRendering)
                    {
                        if (value)
                            Graphics.GraphicsDevice.OnManualRender += OnRender;
                        else
                            Graphics.GraphicsDevice.OnManualRender -= OnRender;
                    }
                    else
                    {
                        if (value)
                            mApplication.Core.OnGUIUpdate += OnRender;
                        else
                            mApplication.Core.OnGUIUpdate -= OnRender;
                    }
                    Graphics.Enable = value;
                    mRenderEnable = value;
                }
            }
        }

        public BaseAudioVisualizer(IValraVoApplication application, TUIElement element, double maxValue, double minValue)
        {
            mMaxValue = maxValue;
            mMinValue = minValue;
            mApplication = application;
            Graphics = SharpDepend.Manager.GraphicsDisplayManager.CreateGraphicsDisplay();
            Graphics.DeviceLoaded += Graphics_DeviceLoaded;
            Graphics.DeviceUnloaded += Graphics_DeviceUnloaded;
            VisualColor = Resources.GlobalColors.BaseAudioColor;
            MarkerColor = new Color(140, 70, 150, 255);
            // mRenderEnable starts false, so this assignment takes the change branch and attaches
            // OnRender right away; the device's ManualRendering is read at this moment.
            RenderEnable = true;
        }

        /// <summary>
        /// The manual-render hook and the GUI update hook are each attached only when rendering
        /// is enabled, and each at most once.
        /// </summary>
        private void Graphics_DeviceLoaded()
        {
            if(Graphics.GraphicsDevice.ManualRendering)
            {
                Graphics.GraphicsDevice.OnManualRender -= OnRender;
                if (mRenderEnable)
                    Graphics.GraphicsDevice.OnManualRender += OnRender;
            }
            else
            {
                mApplication.Core.OnGUIUpdate -= OnRender;
                if (mRenderEnable)
                    mApplication.Core.OnGUIUpdate += OnRender;
            }
        }

        private void Graphics_DeviceUnloaded()
        {
            if (Graphics.GraphicsDevice.ManualRendering)
                Graphics.GraphicsDevice.OnManualRender -= OnRender;
            else if(mRenderEnable)
                mApplication.Core.OnGUIUpdate -= OnRender;
        }

        /// <summary>
        /// Called on each OnManualRender or OnGUIUpdate event, whichever one the device mode
        /// selected.
        /// </summary>
        protected abstract void OnRender();
    }
}
