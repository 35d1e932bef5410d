using System;

using SharpDepend.Datatypes;
using SharpDepend.Storage;

namespace SoundEngine3.DspPlugins
{
    /// <summary>
    /// Base for a plugin editor. It wraps the DSP instance set through SetDspPlugin.
    /// </summary>
    public abstract class BaseDspUIPluginAdapter : IDisposable
    {
        protected BaseDspPluginInstance BaseDsp { get; private set; }
        public bool ChangedByUser
        {
            // Reads and writes the flag on the DSP instance, so it throws if called before
            // SetDspPlugin.
            get { return BaseDsp.ChangedByUser; }
            set { BaseDsp.ChangedByUser = value; }
        }

        internal void SetDspPlugin(BaseDspPluginInstance dsp)
        {
            BaseDsp = dsp;
            // BaseDsp is set before the callback, so overrides can already use it.
            OnSetDspPlugin(dsp);
        }

        protected abstract void OnSetDspPlugin(BaseDspPluginInstance dsp);

        #region IDspUIPluginAdapter impl

        /// <summary>
        /// Plugins can call this to initialize Gui based on a host context.
        /// </summary>
        /// <param name="hostContext">Context that should be use as host for UIs.</param>
        public virtual void InitializeHostContext(object hostContext) { }

        /// <summary>
        /// Get the count number of float values that need to be saved for stand alone usage of saving and loading of UI.
        /// If this number is different from resulted saved value it will assume that the saved node is corrupt.
        /// A no restore invokation of load will be called so that it will use default values.
        /// </summary>
        /// <returns>Number of values that this plugin will save.</returns>
        public virtual int UIDataCount { get { return 0; } }

        /// <summary>
        /// The adapter most save it's UI data for the next save/load operation.
        /// </summary>
        /// <param name="toNode">Node that this UI can use for save its data.</param>
        public virtual void SaveDataUI(CustomNode toNode) { }

        /// <summary>
        /// The adapter most load it's UI data based on the saved node.
        /// </summary>
        /// <param name="fromNode">Node that this UI can use for load its data.</param>
        public virtual void LoadDataUI(CustomNode fromNode) { }

        /// <summary>
        /// The UI can specify if it is resizable.
        /// Be careful and do not disable this property while the UI is being shown
        /// </summary>
        public virtual bool EditorResizeable { get { return true; } }

        /// <summary>
        /// UI can specify it's dimension.
        /// This value will be assigned if and only if the method returns true
        /// </summary>
        /// <returns>If this UI can provide informations about its size</returns>
        public virtual bool EditorGetRect(out Vector4 wndRect)
        {
            // The default size is 512 by 512 at the origin, and the method always reports that a
            // size is available.
            wndRect = new Vector4(0, 0, 512, 512);
            return true;
        }

        /// <summary>
        /// Whether the UI supports mobile screens.
        /// </summary>
        public static bool MobileScreenSupport { get; set; }

        #endregion

        #region IDisposable impl

        /// <summary>
        /// IDisposable implementation.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Lets the engine raise the public OnParametersLoaded hook after a restore.
        /// </summary>
        internal void RaiseParametersLoaded()
        {
            OnParametersLoaded();
        }

        /// <summary>
        ///  Implement this method to gain informations about a restore.
        ///  Called after the parameters of the plugin have been loaded.
        /// </summary>
        public virtual void OnParametersLoaded() { }

        /// <summary>
        /// Loading finished
        /// </summary>
        public virtual void EndLoadData() { }

        /// <summary>
        /// Loading begin
        /// </summary>
        public virtual void BeginLoadData() { }
    }
}
