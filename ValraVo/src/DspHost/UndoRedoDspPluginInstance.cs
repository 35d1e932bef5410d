using SharpDepend.Storage;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using System;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins;
using ValraVo.Commands;

namespace ValraVo.DspHost
{
    /// <summary>
    /// Dsp plugins that must support undo/redo funtionallity must inherit from this
    /// class.
    /// </summary>
	public abstract class UndoRedoDspPluginInstance : BaseDspUIPluginAdapter
    {
        /// <summary>
        /// The HostContext application.
        /// </summary>
		protected HostContext Application { get; private set; }

        /// <summary>
        /// Undo redo manager used by Dsp plugins.
        /// </summary>
        public UndoRedoManager UndoRedo { get; private set; }
        
        /// <summary>
        /// A new UndoRedoDspPluginInstance.
        /// </summary>
		public UndoRedoDspPluginInstance()
		{
			// Each plugin instance gets its own manager, so its parameter history is kept apart
			// from other plugins.
			UndoRedo = new UndoRedoManager();
		}

		/// <summary>
		/// Command for the parameter gesture in progress. It stays null until a user change arrives
		/// during a gesture.
		/// </summary>
		private DspParameterChangedCommand mCurrentChaningParameter;

		bool mMouseDown = false;
		ParameterProperties mCurrentChangingParameter = null;

        /// <inheritdoc/>
		protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
		{
			((ParameterizedAudioInstance)dsp).OnParameterChanged += dsp_OnParameterChanged;
		}
        
        /// <inheritdoc/>
		public override void InitializeHostContext(object context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			
			// Any other context type is ignored and leaves Application as it was. Recording a
			// parameter change needs a HostContext to have been set.
			if (context is HostContext)
				Application = (HostContext)context;
		}

		/// <summary>
		/// Gets the custom data count that will be stored for the UI.
		/// </summary>
		public override int UIDataCount { get { return 1; } }

        /// <inheritdoc/>
		public override void SaveDataUI(CustomNode toNode)
		{
			OnSaveDataUI(toNode);
		}

        /// <inheritdoc/>
		public override void LoadDataUI(CustomNode fromNode)
		{
			OnLoadDataUI(fromNode);
		}

		/// <summary>
		/// When overriden and implemented this can save data specific for the UI and rendering
		/// information.
		/// </summary>
		/// <param name="node">The node to save to.</param>
		protected virtual void OnSaveDataUI(CustomNode node)
		{
		}

		/// <summary>
		/// When overriden and implemented this can load data specific for the UI and rendering
		/// information.
		/// </summary>
		/// <param name="node">The node to load from.</param>
		protected virtual void OnLoadDataUI(CustomNode node)
		{
		}

		/// <summary>
		/// You need to manually call MouseDown/MouseUp on the UndoRedoDspPlugin.
		/// This allow to see when the user actually changes a parameter.
		/// MouseDown means that we assume a New Parameter change may start.
		/// </summary>
		public void MouseDown()
		{
			// Starts a gesture. A command left from an earlier gesture that had no MouseUp is
			// dropped here and never recorded.
			mMouseDown = true;

			if (mCurrentChaningParameter != null)
			{
				mCurrentChaningParameter = null;
			}
		}

		void dsp_OnParameterChanged(ParameterProperties parameter)
		{
			// Changes outside a mouse gesture are never recorded.
			if (!mMouseDown)
				return;

			// Changes not flagged ChangedByUser are ignored, even during a gesture.
			if (!((ParameterizedAudioInstance)BaseDsp).ChangedByUser)
				return;

			// Only the first change of a gesture creates the command, so one drag becomes one undo
			// step that holds the value from before the drag.
			if (mCurrentChaningParameter == null)
			{
				// Needs Application, so InitializeHostContext must have received a HostContext
				// first.
				mCurrentChaningParameter = new DspParameterChangedCommand(Application.Application, parameter);
				mCurrentChangingParameter = parameter;

				SoundEngine3.Debug.Log.Debug(this, "Chaning parameter " + parameter.ID + ", old: " + parameter.PreviousRawValue + ", new: " + parameter.RawValue);
				return;
			}
		}

        /// <summary>
        /// Mouse up has been invoked.
        /// </summary>
		public void MouseUp()
		{
			if (mMouseDown)
			{
				if (mCurrentChaningParameter != null)
				{
					// Finished before adding, so the command holds the final value that
					// AddAndRunCommand applies again.
					mCurrentChaningParameter.ChangedFinished();
					UndoRedo.AddAndRunCommand(mCurrentChaningParameter);
					
					SoundEngine3.Debug.Log.Debug(this, "Chaning parameter Done " + mCurrentChaningParameter.Parameter.ID + ", old: " + mCurrentChaningParameter.Parameter.PreviousRawValue + ", new: " + mCurrentChaningParameter.Parameter.RawValue);

					mCurrentChaningParameter = null;
				}
			}
			// Cleared even without a matching MouseDown, so a stray MouseUp records nothing.
			mMouseDown = false;
		}

        /// <inheritdoc/>
		public override void Dispose()
		{
			((ParameterizedAudioInstance)BaseDsp).OnParameterChanged -= dsp_OnParameterChanged;
			// Reset disposes every stored command, and the manager is no longer reachable from
			// this instance afterwards.
			UndoRedo.Reset();
			UndoRedo = null;
		}
	}
}
