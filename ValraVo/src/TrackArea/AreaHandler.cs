/*
 * An abstract base for one scrollable, zoomable sequencer area that maps track space to screen
 * pixels and back. Horizontally, track space is measured in ppq; vertically, it is measured in
 * height indexes. The mapping uses the PinchArea's Scale and Position. Each frame it draws
 * alternating rows, bar/beat grid lines with bar numbers, subclass content, the playhead and cycle
 * markers, and a selection rectangle with rows of buttons laid out under it. Pointer events from
 * the graphics host are taken under SoundEngine.RenderLocker: a pressed or hit selector button
 * gets them first; otherwise they go to OnMouseDown/Move/Up, which fill Editor.SequencerArguments
 * for the Editor, and to the PinchArea. Camera bounds can be set at once, deferred until the
 * device has a size, or animated over 500 ms. Initialize must run before input or drawing, and
 * SetGraphicsHost must run before anything that touches GuiManager or the label.
 */
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using SharpDepend.Utils;
using SoundEngine3;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using ValraVo.Commands;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Resources;
using ValraVo.Sequencer;
using ValraVo.Touch;
using PinchPanel = ValraVo.Touch.PinchPanel;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;
using RaltaTo.Core;
using RaltaTo.Core.Utils;
using Math = System.Math;

namespace ValraVo.TrackArea
{
	/// <summary>
	/// TSequenceType is the object type the Editor picks and edits. TTrackArgs and
	/// TNewOldBasicState are passed through unchanged to BaseSequencerEditor.
	/// </summary>
	public abstract class AreaHandler<TTrackArgs, TSequenceType, TNewOldBasicState> : BaseAreaHandler, IBaseAreaInterface, IDisposable where TTrackArgs : BaseAreaArgs, new() where TSequenceType : class, ITransformSequenceObject where TNewOldBasicState : struct, ISequenceState
	{
		/// <summary>
		/// Handle of the running camera animation, or null when none runs. AnimateCameraPositionTo
		/// only starts one while this is null. Both animation callbacks reset it to null on their
		/// final step.
		/// </summary>
		private CurrentAnimation<CameraViewStates> mCurrentCameraAnimation;
		/// <summary>
		/// True from the start of a camera animation until its finishing callback; read through
		/// IsCameraInAnimation.
		/// </summary>
		private bool mCameraIsInAnimation;

		/// <summary>
		/// Textures owned by this area. They are kept here so SetGraphicsHost can register them
		/// again with a new host; textures added before any host exists are registered at that
		/// point.
		/// </summary>
		private List<Texture> mTextures;

		private TrackAreaHandlerSelector mSelector;

		private bool mRenderThreadRunning = false;

		IThread thread;
		IGraphicsDisplay mGraphicsHost;

		/// <summary>
		/// Selected sequence objects. SelectObject and DeselectObject throw on a duplicate select
		/// or a missing deselect, so callers must check IsObjectSelected first.
		/// </summary>
		private HashSet<ISequenceObject> mSelectedSequenceObjects;
		protected Graphics.GUI.BasicGuiManager GuiManager { get; private set; }

		/// <summary>
		/// Set between BeginProcessScreenMovement and EndProcessScreenMovement; only while set does
		/// ProcessScreenMovement pan the view.
		/// </summary>
		private bool MouseOutsidePan = false;

		protected abstract void OnSelectorInitialized();
		protected abstract BaseSequencerEditor<TTrackArgs, TSequenceType, TNewOldBasicState> OnCreateEditorInstance();
		public bool TouchEnabled { get; set; } = true;
		public HostContext HostContext { get; private set; }
		HostContext IBaseAreaInterface.HostContext
		{
			get { return HostContext; }
		}
		public Snap CurrentSnap { get; set; }
		/// <summary>
		/// The setter runs only once and throws on a second assignment. It hooks device
		/// load/unload, builds the GuiManager and the shared label on the new host, and then calls
		/// OnSelectorInitialized, so subclasses can create selector buttons with a GuiManager
		/// available.
		/// </summary>
		public IGraphicsDisplay GraphicsHost {
			get { return mGraphicsHost; }
			private set {
				if (mGraphicsHost != null) {
					throw new Exception("GraphicsHost can only be set once.");
				}
				mGraphicsHost = value;
				value.DeviceLoaded += GraphicsHost_DeviceLoaded;
				value.DeviceUnloaded += GraphicsHost_DeviceUnloaded;
				GuiManager = new Graphics.GUI.BasicGuiManager(value);
				// mLabel is static, so assigning a host here replaces the label used by every
				// instance of the same closed generic type.
				mLabel = new Graphics.Components.Label(GuiManager);
				OnSelectorInitialized();
			}
		}
		public BaseSequencerEditor<TTrackArgs, TSequenceType, TNewOldBasicState> Editor { get; private set; }
		public PinchPanel PinchArea { get; private set; }
		public bool Active { get; set; } = true;
		public virtual ToolButton Tool { get; set; }
		public bool AutoSnapToGrid {
			get { return Editor.AutoSnapToGrid; }
			set { Editor.AutoSnapToGrid = value; }
		}
		/// <summary>
		/// Turning mobile controls on also turns off CatchLeftOrRightToDrag on the Editor's
		/// selector handler, and turning them off sets it back on.
		/// </summary>
		private bool MobileOptimisedControls {
			get { return Editor.MobileOptimisedControls; }
			set {
				Editor.MobileOptimisedControls = value;
				Editor.SelectorHandler.CatchLeftOrRightToDrag = !value;
			}
		}
		/// <summary>
		/// Range of height indexes the area covers. Rendering truncates both to int. ReverseHeight
		/// mirrors around MaxHeightIndexes, and GetInRangeY clamps to this range.
		/// </summary>
		public double MinHeightIndexes { get; set; } = 1;
		public double MaxHeightIndexes { get; set; } = 10;
		public ISelector Selector { get { return mSelector; } }
		public Color GridColor1 = Resources.GlobalColors.Grid1;
		public Color GridColor2 = Resources.GlobalColors.Grid2;
		public Color GridColor3 = Resources.GlobalColors.Grid3;
		public Color SelectorColor = Resources.GlobalColors.SelectorColor;
		public Color DisabledColor = Resources.GlobalColors.DisabledColor;
		public Color ColumnColor1 = Resources.GlobalColors.ColumnColor1;
		public Color RowColor1 = Resources.GlobalColors.RowColor1;
		public Color TimelineColor = Resources.GlobalColors.TimelineColor;
		private bool mEnable = false;
		public bool Enabled {
			get { return mEnable; }
			// Acts only on a real change. With a host present it adds or removes the four pointer
			// handlers; without one, only the flag changes. When false, Draw also lays
			// DisabledColor over the whole area.
			set {
				if (mEnable != value) {
					mEnable = value;
					IGraphicsDisplay host = GraphicsHost;
					if (host != null) {
						if (value) {
							host.PointDown += GraphicsHost_PointDown;
							host.PointMove += GraphicsHost_PointMove;
							host.PointUp += GraphicsHost_PointUp;
							host.PointWheel += GraphicsHost_PointWheel;
						} else {
							host.PointDown -= GraphicsHost_PointDown;
							host.PointMove -= GraphicsHost_PointMove;
							host.PointUp -= GraphicsHost_PointUp;
							host.PointWheel -= GraphicsHost_PointWheel;
						}
					}
				}
			}
		}

		internal event Action<Texture> OnTextureAdded;
		internal event Action<Texture> OnTextureRemoved;

		public bool RenderTextures {
			get { return GraphicsHost.RenderTextures; }
			set { GraphicsHost.RenderTextures = value; }
		}
		public bool RenderSimpleRows { get; set; }
		public bool ReverseHeight { get; set; }

		/// <summary>
		/// Selector buttons by row: the outer index is the row under the selection rectangle, and
		/// the inner list holds that row's buttons from left to right.
		/// </summary>
		private List<List<ButtonVisibleCondition>> mSelectorButtons = new List<List<ButtonVisibleCondition>>();

		/// <summary>
		/// Pixel size and padding of selector buttons and the edge margin for auto-panning.
		/// GlobalSettings_OnSettingChanged replaces them with mobile or desktop values.
		/// </summary>
		private double mButtonSize = 80;
		private double mButtonPadding = 4;
		private double mMoveOutOfScreenMarginal = 150;

		/// <summary>
		/// Screen-space parent for labels and buttons; its resolution is refreshed from the device
		/// at every Draw.
		/// </summary>
		protected Parent ScreenParent = Parent.Default;

		/// <summary>
		/// Editor is created through the abstract factory while the base constructor runs, so a
		/// subclass's own fields are not yet set inside OnCreateEditorInstance. It must exist
		/// before the settings handler runs, because that handler writes into it. Enabled = true
		/// here only stores the flag, since no host exists yet.
		/// </summary>
		public AreaHandler(double sequenceObjectHeight)
		{
			SequenceObjectHeight = sequenceObjectHeight;

			mTextures = new List<Texture>();
			mSelectedSequenceObjects = new HashSet<ISequenceObject>();
			mSelector = new TrackAreaHandlerSelector();
			CurrentSnap = Sequencer.Snaps.Beat;
			Enabled = true;
			TouchEnabled = true;
			Editor = OnCreateEditorInstance();
			GlobalSettings.OnSettingChanged += GlobalSettings_OnSettingChanged;
			GlobalSettings_OnSettingChanged();
		}

		/// <summary>
		/// Applies the current mobile setting. Mobile uses 80 px buttons, 4 px padding and a 100 px
		/// pan margin. Desktop uses 30 px, 1 px and a 0 margin, so edge panning then fires only
		/// once the pointer is past the render area's edges. The button rows are then laid out
		/// again.
		/// </summary>
		void GlobalSettings_OnSettingChanged()
		{
			MobileOptimisedControls = GlobalSettings.MobileOptimisedControls;
			if (MobileOptimisedControls) {
				UpdateButtonSize(80, 4);
				mMoveOutOfScreenMarginal = 100;
			} else {
				UpdateButtonSize(30, 1);
				mMoveOutOfScreenMarginal = 0;
			}
			UpdateSelectorButtons();
		}
		/// <summary>
		/// Resizes every button already added; their offsets are recomputed only by
		/// UpdateSelectorButtons.
		/// </summary>
		private void UpdateButtonSize(double size, double padding)
		{
			mButtonSize = size;
			mButtonPadding = padding;
			foreach (List<ButtonVisibleCondition> list in mSelectorButtons) {
				foreach (ButtonVisibleCondition button in list) {
					button.Button.Width = mButtonSize;
					button.Button.Height = mButtonSize;
				}
			}
		}

		/// <summary>
		/// Creates the PinchPanel and reads the DPI scale. Pointer handling, drawing and camera
		/// code all use PinchArea and HostContext, so this must run first.
		/// </summary>
		public virtual void Initialize(HostContext application, UndoRedoManager undoRedoManager)
		{
			HostContext = application;
			PinchArea = new PinchPanel(application.Application);
			ScaleFactor = application.Application.GetDPIScale();
			Editor.Initialize(application.Application, undoRedoManager);
		}
		public void BeginProcessScreenMovement(BaseAreaArgs args)
		{
			MouseOutsidePan = true;
		}
		/// <summary>
		/// Each call nudges the view by a tenth of how far the pointer is inside the edge margin.
		/// Example: width 1000, margin 100, pointer X 950 gives f = -(950 - 900) * 0.1 = -5, so
		/// Position.X drops 5 px and later ppq scroll into view. At X 30, f = +7. Holding the
		/// pointer still keeps panning on every call.
		/// </summary>
		public void ProcessScreenMovement(BaseAreaArgs args)
		{
			if (MouseOutsidePan) {
				double width = GraphicsHost.GraphicsDevice.RenderWidth;
				double height = GraphicsHost.GraphicsDevice.RenderHeight;
				if (args.PositionX > width - mMoveOutOfScreenMarginal) {
					double f = -(args.PositionX - (width - mMoveOutOfScreenMarginal));
					f *= 0.1;
					PinchArea.Position.X += f;
				} else if (args.PositionX < mMoveOutOfScreenMarginal) {
					double f = -(args.PositionX - mMoveOutOfScreenMarginal);
					f *= 0.1;
					PinchArea.Position.X += f;
				}
				if (args.PositionY > height - mMoveOutOfScreenMarginal) {
					double f = -(args.PositionY - (height - mMoveOutOfScreenMarginal));
					f *= 0.1;
					PinchArea.Position.Y += f;
				} else if (args.PositionY < mMoveOutOfScreenMarginal) {
					double f = -(args.PositionY - mMoveOutOfScreenMarginal);
					f *= 0.1;
					PinchArea.Position.Y += f;
				}
			}
		}
		public void EndProcessScreenMovement(BaseAreaArgs args)
		{
			MouseOutsidePan = false;
		}
		/// <summary>
		/// Decodes an embedded resource asynchronously. In the completion callback the caller gets
		/// the texture first, then it is registered with the current host. The stream is disposed
		/// only there because decoding still reads from it.
		/// </summary>
		protected void LoadNoteKeyTexture(string filePath, Action<Texture> callback)
		{
			System.IO.Stream stream = EmbeddedResources.GetResource(filePath);
			ImageEncoderDecoder.LoadTextureAsync(stream, (texture) => {
				callback(texture);
				GraphicsHost.RegisterTexture(texture);
				stream.Dispose();
			});
		}

		protected void AddSelectorButton(Panel button, int row)
		{
			AddSelectorButton(button, row, a => true);
		}
		/// <summary>
		/// Rows must be created in order: a row equal to the current count appends a new row, and a
		/// larger or negative row throws. With two rows, row 2 creates a third, while row 3 fails.
		/// </summary>
		protected void AddSelectorButton(Panel button, int row, Func<Panel, bool> visibleCondition)
		{
			if (row == mSelectorButtons.Count) {
				mSelectorButtons.Add(new List<ButtonVisibleCondition>());
			} else if (row > mSelectorButtons.Count || row < 0) {
				throw new ArgumentOutOfRangeException("row must be positive and can only increase row number by +1.");
			}
			button.Width = mButtonSize;
			button.Height = mButtonSize;
			ButtonVisibleCondition condition = new ButtonVisibleCondition();
			condition.Button = button;
			condition.Function = visibleCondition;
			mSelectorButtons[row].Add(condition);
		}
		/// <summary>
		/// Hit test against each visible button's Real rectangle, edges included. IsVisible is
		/// refreshed only by UpdateSelectorButtons, and button positions are set only while
		/// rendering, so the result reflects the last layout and frame.
		/// </summary>
		public bool IsOverButton(double x, double y)
		{
			foreach (List<ButtonVisibleCondition> list in mSelectorButtons) {
				foreach (ButtonVisibleCondition button in list) {
					if (button.IsVisible &&
						x >= button.Button.RealX && x <= button.Button.RealX + button.Button.RealWidth &&
						y >= button.Button.RealY && y <= button.Button.RealY + button.Button.RealHeight) {
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Per-button layout record. Function is evaluated into IsVisible by UpdateSelectorButtons.
		/// Position is the button's offset from the bottom centre of the selection rectangle.
		/// </summary>
		class ButtonVisibleCondition
		{
			public Panel Button;
			public Func<Panel, bool> Function;
			public bool IsVisible;
			public Vector2 Position;
		}
		/// <summary>
		/// Without a host the texture is only stored; SetGraphicsHost registers it later. The
		/// OnTextureAdded listeners are told in either case.
		/// </summary>
		protected void AddTexture(Texture texture)
		{
			if (texture == null) {
				throw new ArgumentNullException("texture");
			}
			mTextures.Add(texture);
			if (GraphicsHost != null) {
				GraphicsHost.RegisterTexture(texture);
			}
			if (OnTextureAdded != null) {
				OnTextureAdded(texture);
			}
		}
		/// <summary>
		/// Throws if the texture was never added. Otherwise it unregisters the texture from the
		/// current host before OnTextureRemoved fires.
		/// </summary>
		protected void RemoveTexture(Texture texture)
		{
			if (texture == null) {
				throw new ArgumentNullException("texture");
			}
			if (!mTextures.Remove(texture)) {
				throw new PrireNexHostException("Texture not existed to remove.");
			}
			GraphicsHost.UnregisterTexture(texture);
			if (OnTextureRemoved != null) {
				OnTextureRemoved(texture);
			}
		}

		/// <summary>
		/// Moves the area's textures and its pointer handlers from the previous host to the new
		/// one. PointHover is handled only here; the Enabled setter does not touch it.
		/// </summary>
		public virtual void SetGraphicsHost(IGraphicsDisplay host)
		{
			if (GraphicsHost != null) {
				for (int i = 0; i < mTextures.Count; i++) {
					GraphicsHost.UnregisterTexture(mTextures[i]);
				}
				GraphicsHost.PointDown -= GraphicsHost_PointDown;
				GraphicsHost.PointMove -= GraphicsHost_PointMove;
				GraphicsHost.PointUp -= GraphicsHost_PointUp;
				GraphicsHost.PointWheel -= GraphicsHost_PointWheel;
				GraphicsHost.PointHover -= GraphicsHost_PointHover;
			}
			GraphicsHost = host;
			GraphicsHost.PointDown += GraphicsHost_PointDown;
			GraphicsHost.PointMove += GraphicsHost_PointMove;
			GraphicsHost.PointUp += GraphicsHost_PointUp;
			GraphicsHost.PointWheel += GraphicsHost_PointWheel;
			GraphicsHost.PointHover += GraphicsHost_PointHover;
			for (int i = 0; i < mTextures.Count; i++) {
				GraphicsHost.RegisterTexture(mTextures[i]);
			}
		}

		/// <summary>
		/// Returns false when the area is inactive or touch is off. While the selector is visible,
		/// the first visible button under the pointer takes the press. It is recorded in
		/// mPressedPanels so later moves and ups go only to it, and the press then returns without
		/// reaching OnMouseDown or the PinchArea. Otherwise OnMouseDown runs under the render lock
		/// and the PinchArea gets the press after the lock is released.
		/// </summary>
		bool GraphicsHost_PointDown(ref TouchLocation location, int id, int touchCount)
		{
			if (!Active) {
				return false;
			}
			if (TouchEnabled) {
				bool b;
				lock (SoundEngine.RenderLocker) {
					if (mSelector.Visible) {
						foreach (List<ButtonVisibleCondition> list in mSelectorButtons) {
							foreach (ButtonVisibleCondition button in list) {
								if (button.IsVisible && button.Button.IsMouseOver(location.X, location.Y, id)) {
									mPressedPanels.Add(button.Button);
									return button.Button.MouseDown(location.X, location.Y, id);
								}
							}
						}
					}
					b = OnMouseDown(ref location, id, touchCount);
				}
				PinchArea.OnMouseDown(ref location, id, touchCount);
				return b;
			}
			return false;
		}

		/// <summary>
		/// While a selector button is pressed, moves go only to that button. Otherwise the editor
		/// and then the PinchArea handle the move, and OnUpdatedAfterMouseMove runs after both,
		/// inside the lock.
		/// </summary>
		void GraphicsHost_PointMove(ref TouchLocation location, int id, int touchCount)
		{
			if (!Active) {
				return;
			}
			if (TouchEnabled) {
				lock (SoundEngine.RenderLocker) {
					if (mSelector.Visible) {
						foreach (List<ButtonVisibleCondition> list in mSelectorButtons) {
							foreach (ButtonVisibleCondition button in list) {
								if (mPressedPanels.Contains(button.Button)) {
									button.Button.MouseMove(location.X, location.Y, id);
									return;
								}
							}
						}
					}
					OnMouseMove(ref location, id, touchCount);
					PinchArea.OnMouseMove(ref location, id, touchCount);
					OnUpdatedAfterMouseMove();
				}
			}
		}

		/// <summary>
		/// Releasing a pressed selector button ends that press and nothing else. Otherwise
		/// OnMouseUp runs and the button rows are laid out again. The PinchArea sees the release
		/// last, outside the lock.
		/// </summary>
		void GraphicsHost_PointUp(ref TouchLocation location, int id, int touchCount)
		{
			if (!Active) {
				return;
			}
			if (TouchEnabled) {
				lock (SoundEngine.RenderLocker) {
					if (mSelector.Visible) {
						foreach (List<ButtonVisibleCondition> list in mSelectorButtons) {
							foreach (ButtonVisibleCondition button in list) {
								if (mPressedPanels.Contains(button.Button)) {
									mPressedPanels.Remove(button.Button);
									button.Button.MouseUp(location.X, location.Y, id);
									return;
								}
							}
						}
					}
					OnMouseUp(ref location, id, touchCount);
					UpdateSelectorButtons(); // selection may changed
				}
				PinchArea.OnMouseUp(ref location, id, touchCount);
			}
		}

		/// <summary>
		/// The PinchArea gets the wheel before the Editor, both under the render lock.
		/// </summary>
		void GraphicsHost_PointWheel(ref TouchLocation location)
		{
			if (!Active) {
				return;
			}
			if (TouchEnabled) {
				lock (SoundEngine.RenderLocker) {
					PinchArea.OnMouseWheel(ref location);
					OnMouseWheel(ref location);
				}
			}
		}

		void GraphicsHost_PointHover(ref TouchLocation location, int id, int touchCount)
		{
			if (!Active) {
				return;
			}
			if (TouchEnabled) {
				lock (SoundEngine.RenderLocker) {
					PinchArea.OnMouseHover(ref location, id, touchCount);
					OnMouseHover(ref location, id, touchCount);
				}
			}
		}

		/// <summary>
		/// Picks what drives rendering. A device with manual rendering raises OnManualRender;
		/// otherwise the core's GUI update event is used. Both end in Application_OnGUIUpdate. The
		/// second path reads HostContext, so Initialize must have run before the device loads.
		/// </summary>
		void GraphicsHost_DeviceLoaded()
		{
			if (mGraphicsHost.GraphicsDevice.ManualRendering) {
				mGraphicsHost.GraphicsDevice.OnManualRender += Application_OnGUIUpdate;
			} else {
				HostContext.Application.Core.OnGUIUpdate += Application_OnGUIUpdate;
			}
			OnGraphicHostLoaded();
		}

		/// <summary>
		/// Detaches from whichever source ManualRendering names at this moment, so that flag must
		/// not change between load and unload.
		/// </summary>
		void GraphicsHost_DeviceUnloaded()
		{
			if (mGraphicsHost.GraphicsDevice.ManualRendering) {
				mGraphicsHost.GraphicsDevice.OnManualRender -= Application_OnGUIUpdate;
			} else {
				HostContext.Application.Core.OnGUIUpdate -= Application_OnGUIUpdate;
			}
			lock (GraphicsHost.Locker) {
				mRenderThreadRunning = false;
			}
			OnGraphicHostUnLoaded();
		}
		protected virtual void OnGraphicHostLoaded()
		{
		}
		protected virtual void OnGraphicHostUnLoaded()
		{
		}

		/// <summary>
		/// Per-frame entry point. It skips when there is no host, no device, or the device is
		/// disabled. It draws with BeginRender/EndRender under the host's Locker.
		/// </summary>
		void Application_OnGUIUpdate()
		{
			if (GraphicsHost == null)
				return;
			IGraphicsDevice device = GraphicsHost.GraphicsDevice;
			if (device == null)
				return;
			if (!device.Enable)
				return;
			lock (GraphicsHost.Locker)
			{
				Draw(true);
			}
		}
		/// <summary>
		/// Draws without calling BeginRender/EndRender, so the caller must already be inside a
		/// render pass.
		/// </summary>
		public void Draw()
		{
			Draw(false);
		}

		/// <summary>
		/// A camera bound requested while the device had no size is applied here, once, on the
		/// first frame with a nonzero size. Layers are drawn in a fixed order: rows, grids,
		/// subclass content, timelines, subclass overlay, selector, and the disabled overlay. Each
		/// later layer paints over the earlier ones. EndRender happens outside the audio render
		/// lock.
		/// </summary>
		internal void Draw(bool beginEnd)
		{
			if (!Active) {
				return;
			}

			IGraphicsDevice device = GraphicsHost.GraphicsDevice;

			if (!GraphicsHost.Ready) {
				return;
			}
			if (mRequestStartupCameraPosition && device.RenderWidth > 0 && device.RenderHeight > 0) {
				AnimateCameraBoundTo(mRequestStartupCameraBound);
				mRequestStartupCameraPosition = false;
			}

			lock (SoundEngine.RenderLocker) {
				ScreenParent.SetResolution(device.RenderWidth, device.RenderHeight);
				if (beginEnd) {
					device.BeginRender();
				}
				RenderRows();
				RenderGrids();
				OnAreaRender();
				RenderTimelines();
				OnAreaRenderLast();
				RenderSelector();
				if (!Enabled) {
					RenderGray();
				}
			}
			if (beginEnd) {
				device.EndRender();
			}
		}

		/// <summary>
		/// Shades every other height index, starting at the screen X of ppq 0 clamped to 0, so
		/// nothing is shaded left of time zero. Example with Min 1 and Max 10: i runs 2, 4, 6, 8,
		/// giving bands over indexes 1–2, 3–4, 5–6 and 7–8.
		/// </summary>
		protected virtual void RenderRows()
		{
			IGraphicsDevice device = GraphicsHost.GraphicsDevice;
			int startIndex = (int)MinHeightIndexes;
			int stopIndex = (int)MaxHeightIndexes;

			double x1 = Math.Max(0, GetScreenPositionX(0));
			// Simple mode draws only a 1 px line at the top of each band instead of filling it.
			if (RenderSimpleRows) {
				Color cRow = RowColor1;
				for (int i = startIndex + 1; i < stopIndex; i += 2) {
					double a = GetScreenPositionY(i - 1);
					double b = a + 1;
					Vector4 row = new Vector4(x1, a, device.RenderWidth, b);
					// With ReverseHeight, GetScreenPositionY shrinks as the index grows, so a can
					// exceed b. SwapNegativeDimensions is applied before the Y tests.
					row.SwapNegativeDimensions();
					device.Draw(ref row, cRow);
				}
			} else {
				Color cRow = RowColor1;
				for (int i = startIndex + 1; i < stopIndex; i += 2) {
					double a = GetScreenPositionY(i - 1);
					double b = GetScreenPositionY(i);
					Vector4 row = new Vector4(x1, a, device.RenderWidth, b);
					row.SwapNegativeDimensions();
					// Bands entirely above the screen are skipped, and the loop ends at the first
					// band that starts below the bottom edge.
					if (row.Y2 < 0) {
						continue;
					} else if (row.Y1 > device.RenderHeight) {
						break;
					} else {
						device.Draw(ref row, cRow);
					}				
				}

				// Column bands repeat every deltaColumn ppq and are delta/2 wide. With
				// PpqResolution 96 in 4/4, delta = 96*4*4*2 = 3072, so each band is 1536 ppq wide.
				// deltaColumn is also 3072, since it always uses 4*4*2 whatever the signature is.
				double delta = HostContext.Application.Core.Time.PpqResolution * HostContext.Application.Core.Time.TimeSignatureNumerator * HostContext.Application.Core.Time.TimeSignatureDenominator * 2;
				Color cColumn = ColumnColor1;
				double start = 0;
				double stop = device.RenderWidth;
				double deltaColumn = HostContext.Application.Core.Time.PpqResolution * 4 * 4 * 2;
				var startColumn = (int)GetTrackPositionX(start, true);
				// Counts the periods across the snapped visible ppq span, plus 3, and aligns the
				// first column down to a multiple of deltaColumn. Starting i at -1 covers a band
				// that begins left of the screen, and columns before ppq 0 are skipped.
				var ColumnCount = (int)(((int)GetTrackPositionX(stop, true) - startColumn) / deltaColumn) + 3;
				var currentColumn = startColumn - startColumn % deltaColumn;
				for (int i = -1; i < ColumnCount; i++) {
					double x = currentColumn + i * deltaColumn;
					if (x < 0)
						continue;
					double x2 = GetScreenPositionX(x);
					double x3 = GetScreenPositionX(x + delta / 2);
					double y1 = GetScreenPositionY(startIndex);
					double y2 = GetScreenPositionY(stopIndex);
					Vector4 column = new Vector4(x2, y1, x3, y2);
					column.SwapNegativeDimensions();
					if (column.Y2 < 0) {
						continue;
					} else if (column.Y1 > device.RenderHeight) {
						break;
					} else {
						device.Draw(ref column, cColumn);
					}
				}
			}
		}
		
		/// <summary>
		/// Covers the whole render area with DisabledColor; it is drawn last so it dims everything
		/// beneath it.
		/// </summary>
		private void RenderGray()
		{
			IGraphicsDevice device = GraphicsHost.GraphicsDevice;
			Vector4 gray = new Vector4(0, 0, device.RenderWidth, device.RenderHeight);
			Color c = DisabledColor;
			device.Draw(ref gray, c);
		}

		protected abstract void OnAreaRender();
		protected virtual void OnAreaRenderLast() 
		{
		}

		/// <summary>
		/// Works in two passes per row: first it evaluates each button's visibility and counts the
		/// visible ones, then it places only the visible ones. Example with 3 visible 80 px buttons
		/// and 4 px padding: hw = 3*84*0.5 = 126, so the X offsets are -126, -42 and 42 from the
		/// selector's centre. Row i sits padding + i*(height + padding) below its bottom edge, so
		/// row 0 is at 4 and row 1 at 88.
		/// </summary>
		protected void UpdateSelectorButtons()
		{
			Vector4 rect = mSelector.Transform;
			for (int i = 0; i < mSelectorButtons.Count; i++) {
				List<ButtonVisibleCondition> list = mSelectorButtons[i];
				int totalButtons = 0;
				int currentDrawingButtons = 0;
				for (int j = 0; j < list.Count; j++) {
					ButtonVisibleCondition buttonSetting = list[j];
					buttonSetting.IsVisible = buttonSetting.Function(buttonSetting.Button);
					if (buttonSetting.IsVisible) {
						totalButtons++;
					}
				}
				for (int j = 0; j < list.Count; j++) {
					ButtonVisibleCondition buttonSetting = list[j];
					Panel button = buttonSetting.Button;
					if (buttonSetting.IsVisible) {
						double hw = totalButtons * (button.Width + mButtonPadding) * 0.5;
						buttonSetting.Position.X = (currentDrawingButtons) * (button.Width + mButtonPadding) + -hw;
						buttonSetting.Position.Y = mButtonPadding + i * (button.Height + mButtonPadding);
						currentDrawingButtons++;
					}
				}
			}
			OnSelectionUpdated();
		}

		protected virtual void OnSelectionUpdated()
		{
		}

		/// <summary>
		/// Fills the selection at half of SelectorColor's alpha, then draws a 3 px full-alpha
		/// border inside each edge. Buttons get their X/Y only here, at the rectangle's bottom
		/// centre plus their stored offset, and are then rendered.
		/// </summary>
		private void RenderSelector()
		{
			IGraphicsDevice device = GraphicsHost.GraphicsDevice;
			if (mSelector.Visible) {
				Color c = SelectorColor;
				c.A /= 2;
				Color c2 = SelectorColor;
				Vector4 selector = mSelector.Transform;
				device.Draw(ref selector, c);
				Vector4 select;
				select = selector;
				select.Y2 = selector.Y1 + 3;
				device.Draw(ref select, c2);
				select = selector;
				select.Y1 = selector.Y2 - 3;
				device.Draw(ref select, c2);
				select = selector;
				select.X2 = selector.X1 + 3;
				device.Draw(ref select, c2);
				select = selector;
				select.X1 = selector.X2 - 3;
				device.Draw(ref select, c2);
				for (int i = 0; i < mSelectorButtons.Count; i++) {
					List<ButtonVisibleCondition> list = mSelectorButtons[i];
					for (int j = 0; j < list.Count; j++) {
						ButtonVisibleCondition buttonSetting = list[j];
						if (buttonSetting.IsVisible) {
							Panel button = buttonSetting.Button;
							button.X = selector.CenterX + buttonSetting.Position.X;
							button.Y = selector.Y2 + buttonSetting.Position.Y;
							button.Render(device, ScreenParent);
						}
					}
				}
			}
		}
		public bool RenderStartStopCycles { get; set; }
		/// <summary>
		/// The playhead is a full-height line from start-1 to start+2 px. When enabled, each cycle
		/// edge gets a red line plus two red bars forming a corner at the top. The start corner
		/// points right and the end corner points left. The bars are 32*ScaleFactor long and
		/// 10*ScaleFactor thick, so 64 and 20 at a scale of 2.
		/// </summary>
		protected virtual void RenderTimelines()
		{
			IGraphicsDevice device = GraphicsHost.GraphicsDevice;

			double height = device.RenderHeight;
			Color c1 = GridColor1;
			double start = GetScreenPositionX(HostContext.Application.Core.Time.PpqPosition);
			Vector4 timeline = new Vector4(0, 0, 0, height);
			if (RenderStartStopCycles) {
				double cycleStart = GetScreenPositionX(HostContext.Application.Core.Time.CycleStartPosition);
				double cycleStop = GetScreenPositionX(HostContext.Application.Core.Time.CycleEndPosition);
				timeline.X1 = cycleStart - 1;
				timeline.X2 = cycleStart + 2;
				device.Draw(ref timeline, Color.Red);
				int trangleSize = (int)(32 * ScaleFactor);
				int trangleThickness = (int)(10 * ScaleFactor);
				Vector4 tri = new Vector4(timeline.X2 + 2, 0, timeline.X2 + trangleSize + 2, trangleThickness);
				device.Draw(ref tri, Color.Red);
				tri = new Vector4(timeline.X2 + 2, 0, timeline.X2 + trangleThickness + 2, trangleSize);
				device.Draw(ref tri, Color.Red);

				timeline.X1 = cycleStop - 1;
				timeline.X2 = cycleStop + 2;
				device.Draw(ref timeline, Color.Red);
				tri = new Vector4(timeline.X1 - trangleSize - 2, 0, timeline.X1 - 2, trangleThickness);
				device.Draw(ref tri, Color.Red);
				tri = new Vector4(timeline.X1 - trangleThickness - 2, 0, timeline.X1 - 2, trangleSize);
				device.Draw(ref tri, Color.Red);
			}
			timeline.X1 = start - 1;
			timeline.X2 = start + 2;
			device.Draw(ref timeline, TimelineColor);
		}

		/// <summary>
		/// Bars are PpqResolution*4 ppq apart, beats are a bar divided by the numerator, and
		/// subdivisions are a beat divided by the denominator. With 96 in 4/4, that is bars every
		/// 384 ppq, beats every 96 and subdivisions every 24. Each line also gets a tick at the
		/// top: full text height for bars, 0.8 for beats and 0.5 for subdivisions.
		/// </summary>
		void RenderGrids()
		{
			IGraphicsDevice device = GraphicsHost.GraphicsDevice;

			Label label = mLabel;

			double start = 0;
			double stop = device.RenderWidth;
			double trueScale = PinchArea.Scale.X;

			int GridCount = (int)GetTrackPositionX(start, true);
			int GridCountEnd = (int)GetTrackPositionX(stop, true);
			double delta_x_4 = HostContext.Application.Core.Time.PpqResolution * 4;

			bool renderSubBeatLines = true;
			bool renderBeatLines = true;

			// Below 0.05 the sub-beat lines and ticks vanish too, since their loop is nested
			// inside the beat loop.
			if (trueScale < 0.05) {
				// beat lines are too dense this far out
				renderBeatLines = false;
			} else if (trueScale < 0.6) {
				// sub-beat lines are too dense this far out
				renderSubBeatLines = false;
			}

			int i0 = 0;
			if (ReverseHeight) {
				i0 = 0;
			}
			int MinIndex2 = (int)(MinHeightIndexes);
			int MaxIndex2 = (int)(MaxHeightIndexes);

			// Screen X of ppq 0; the compact bar strip used for tiny labels starts here.
			double sy = GetScreenPositionX(0);
			// Vertical extent of grid lines, clamped to the screen and swapped under ReverseHeight
			// so y1 stays the top.
			double y1 = Math.Max(0, GetScreenPositionY(MinIndex2 + i0));
			double y4 = Math.Min(device.RenderHeight, GetScreenPositionY(MaxIndex2 + i0));
			if (ReverseHeight) {
				double temp = y4;
				y4 = y1;
				y1 = temp;
			}

			int vertic_lines_Count = (int)((GridCountEnd - GridCount) / delta_x_4) + 3;
			double TextSize = 30 * ScaleFactor;
			double cs = PinchArea.Scale.X;
			label.Y = 0;
			// Below a scale of 0.2*ScaleFactor, the bar numbers shrink by (scale + 1 -
			// minimal)^(9/ScaleFactor) and move down to keep their bottom fixed. At ScaleFactor 1
			// and scale 0.1, 0.9^9 ≈ 0.387 gives text ≈ 11.6 with Y += 18.4. At scale 0.05, 0.85^9
			// ≈ 0.232 gives ≈ 6.9.
			double minimalScale = 0.2 * ScaleFactor;
			if (PinchArea.Scale.X < minimalScale) {
				double x = Math.Pow(cs + (1 - minimalScale), 9 / ScaleFactor);
				double u = TextSize * x;
				label.TextSize = u;
				label.Y += TextSize - label.TextSize;
			} else {
				label.TextSize = TextSize;
			}

			// Aligns the first snapped visible position down to a bar boundary. Starting at i = -1
			// includes the bar that begins left of the screen.
			double start_1_4 = GridCount - (GridCount % delta_x_4);
			Color color_1_4 = GridColor1;
			Color color_1_8 = GridColor2;
			Color color_1_16 = GridColor3;
			for (int i = -1; i < vertic_lines_Count; i++) {
				double x1 = start_1_4 + i * delta_x_4;
				if (x1 < 0)
					continue;
				int x1_2 = (int)GetScreenPositionX(x1);
				Vector4 vline = new Vector4(x1_2, y1, x1_2 + 1, y4);
				Vector4 beatRect = new Vector4(x1_2 - 2, 0, x1_2 + 2, TextSize);

				device.Draw(ref vline, color_1_4);
				double f = Math.Min((trueScale) * 80, color_1_4.A);
				device.Draw(ref beatRect, new Color(70, 123, 123, 123));
				// Under 8 px the numbers become unreadable, so one thin strip from time zero
				// across the screen is drawn in their place. Otherwise each bar shows its
				// zero-based index x1/delta_x_4.
				if (label.TextSize < 8) {
					Vector4 beatUnderSizeRect = new Vector4(sy, label.Y, device.RenderWidth, label.Y + 5);
					device.Draw(ref beatUnderSizeRect, new Color(40, 44, 44, 44));
				} else {
					label.X = beatRect.X;
					label.Width = 500;
					label.Height = TextSize;
					label.Text = SharpDepend.Utils.Math.ToStringFast((int)(x1 / delta_x_4));
					label.TextColor = color_1_4;
					label.Render(device, ScreenParent);
				}

				// Beat j = 0 sits on the bar line already drawn, so only later beats get their own
				// line and tick.
				for (int j = 0; j < HostContext.Application.Core.Time.TimeSignatureNumerator && renderBeatLines; j++) {
					double x2 = x1 + j * delta_x_4 / HostContext.Application.Core.Time.TimeSignatureNumerator;
					x1_2 = (int)GetScreenPositionX(x2);
					vline.X1 = beatRect.X1 = x1_2;
					vline.X2 = beatRect.X2 = x1_2 + 1;
					beatRect.X1--;
					beatRect.X2++;
					beatRect.Y2 = TextSize * 0.8;
					if (j != 0) {
						device.Draw(ref vline, color_1_8);
						device.Draw(ref beatRect, new Color(40, 123, 123, 123));
					}
					// When renderSubBeatLines is false only the lines are skipped; the small ticks
					// at the top are still drawn.
					for (int k = 1; k < HostContext.Application.Core.Time.TimeSignatureDenominator; k++) {
						double x3 = x2 + k * delta_x_4 / HostContext.Application.Core.Time.TimeSignatureNumerator / HostContext.Application.Core.Time.TimeSignatureDenominator;
						x1_2 = (int)GetScreenPositionX(x3);
						vline.X1 = beatRect.X1 = x1_2;
						vline.X2 = beatRect.X2 = x1_2 + 1;
						beatRect.X2++;
						beatRect.Y2 = TextSize * 0.5;
						if (renderSubBeatLines) {
							device.Draw(ref vline, color_1_16);
						}
						device.Draw(ref beatRect, new Color(60, 123, 123, 123));
					}
				}
			}
		}

		public bool IsObjectSelected(ISequenceObject sequenceObject)
		{
			return mSelectedSequenceObjects.Contains(sequenceObject);
		}

		/// <summary>
		/// Throws on an object that is already selected, so a set cannot hold a double entry.
		/// </summary>
		public void SelectObject(SoundEngine3.SequenceContent.ISequenceObject sequenceObject)
		{
			if (mSelectedSequenceObjects.Contains(sequenceObject)) {
				throw new PrireNexHostException("Can not select a selected sequence object.");
			}
			mSelectedSequenceObjects.Add(sequenceObject);
		}
		public void DeselectObject(ISequenceObject sequenceObject)
		{
			if (!mSelectedSequenceObjects.Contains(sequenceObject)) {
				throw new PrireNexHostException("Can not deselect a non-selected sequence object.");
			}
			mSelectedSequenceObjects.Remove(sequenceObject);
		}

		/// <summary>
		/// Places ppq at the left edge of the screen. Example: Scale.X 0.5 and ppq 384 give
		/// Position.X = -192, so GetScreenPositionX(384) = 0.
		/// </summary>
		public void SetCameraPosition(double ppq)
		{
			PinchArea.Position.X = -ppq * PinchArea.Scale.X;
		}

		/// <summary>
		/// Rejects invalid ranges at once. While the device has no size, the bound is retried once
		/// after 100 ms, and dropped if the size is still zero then.
		/// </summary>
		public void SetCameraBound(double startPpq, double stopPpq, double startTrackIndex, double stopTrackIndex)
		{
			Check(startPpq, stopPpq, startTrackIndex, stopTrackIndex);
			if (GraphicsHost.GraphicsDevice.RenderWidth == 0 || GraphicsHost.GraphicsDevice.RenderHeight == 0) {
				_LazySetCameraBound(startPpq, stopPpq, startTrackIndex, stopTrackIndex);
			} else {
				_SetCameraBound(startPpq, stopPpq, startTrackIndex, stopTrackIndex);
			}
		}

		static bool IsValid(ref double value)
		{
			if (double.IsInfinity(value) || double.IsNaN(value)) {
				return false;
			} else {
				return true;
			}
		}

		/// <summary>
		/// Throws on NaN, infinite, equal or reversed ranges, so the widths divided by later are
		/// always positive.
		/// </summary>
		static void Check(double startPpq, double stopPpq, double startTrackIndex, double stopTrackIndex)
		{
			if (!IsValid(ref startPpq)) {
				throw new InvalidOperationException("startPpq is invalid");
			}
			if (!IsValid(ref stopPpq)) {
				throw new InvalidOperationException("stopPpq is invalid");
			}
			if (!IsValid(ref startTrackIndex)) {
				throw new InvalidOperationException("startTrackIndex is invalid");
			}
			if (!IsValid(ref stopTrackIndex)) {
				throw new InvalidOperationException("stopTrackIndex is invalid");
			}
			if (stopPpq - startPpq == 0) {
				throw new InvalidOperationException("startPpq and stopPpq can not be same value.");
			}
			if (stopTrackIndex - startTrackIndex == 0) {
				throw new InvalidOperationException("startTrackIndex and stopTrackIndex can not be same value.");
			}
			if (stopPpq - startPpq < 0d) {
				throw new InvalidOperationException("stopPpq can not be smaller than startPpq.");
			}
			if (stopTrackIndex - startTrackIndex < 0d) {
				throw new InvalidOperationException("stopTrackIndex can not be smaller than startTrackIndex.");
			}
		}

		void _LazySetCameraBound(double startPpq, double stopPpq, double startTrackIndex, double stopTrackIndex)
		{
			HostContext.Application.Core.PoolDelayed.AddPost(() => {
				if (GraphicsHost.GraphicsDevice.RenderWidth != 0 && GraphicsHost.GraphicsDevice.RenderHeight != 0) {
					_SetCameraBound(startPpq, stopPpq, startTrackIndex, stopTrackIndex);
				}
			}, new TimeSpan(0, 0, 0, 0, 100));
		}
		/// <summary>
		/// Scales so the range fills the render area exactly. Example: 1000 px for ppq 384..2384
		/// gives Scale.X 0.5 and Position.X -192. Tracks 2..6 with height 20 on 400 px give wpy 80,
		/// Scale.Y 5 and Position.Y -200.
		/// </summary>
		void _SetCameraBound(double startPpq, double stopPpq, double startTrackIndex, double stopTrackIndex)
		{
			double wpx = stopPpq - startPpq;
			PinchArea.Scale.X = GraphicsHost.GraphicsDevice.RenderWidth / wpx;
			double valueCenterPositionX = (-startPpq * PinchArea.Scale.X);
			PinchArea.Position.X = valueCenterPositionX;

			double wpy = (stopTrackIndex - startTrackIndex) * SequenceObjectHeight;
			PinchArea.Scale.Y = GraphicsHost.GraphicsDevice.RenderHeight / wpy;
			double valueCenterPositionY = (-startTrackIndex * PinchArea.Scale.Y * SequenceObjectHeight);
			PinchArea.Position.Y = valueCenterPositionY;
		}

		public Vector4 GetCameraBound()
		{
			return GetCameraBound(true);
		}

		/// <summary>
		/// Inverse of _SetCameraBound: the visible ppq and height-index ranges. When the flag is
		/// false and ReverseHeight is set, Y is mirrored as Max - Y + 1, so with Max 10, rows 2..6
		/// become 5..9.
		/// </summary>
		public Vector4 GetCameraBound(bool ignoreRReversHeight = true)
		{
			Vector4 cameraBound = new Vector4();
			cameraBound.X1 = GetCameraPosition();
			cameraBound.X2 = cameraBound.X1 + GraphicsHost.GraphicsDevice.RenderWidth / PinchArea.Scale.X;
			cameraBound.Y1 = -(PinchArea.Position.Y / PinchArea.Scale.Y) / SequenceObjectHeight;
			cameraBound.Y2 = cameraBound.Y1 + GraphicsHost.GraphicsDevice.RenderHeight / PinchArea.Scale.Y / SequenceObjectHeight;
			if (!ignoreRReversHeight && ReverseHeight) {
				double py = cameraBound.Y1;
				cameraBound.Y1 = MaxHeightIndexes - cameraBound.Y2 + 1;
				cameraBound.Y2 = MaxHeightIndexes - py + 1;
			}
			return cameraBound;
		}

		/// <summary>
		/// Ignored while the device has no size, and also while any camera animation runs,
		/// including a bound animation. The move runs 500 ms with tanh easing from the current
		/// left-edge ppq.
		/// </summary>
		public void AnimateCameraPositionTo(double ppq)
		{
			if (GraphicsHost.GraphicsDevice.RenderWidth == 0 || GraphicsHost.GraphicsDevice.RenderHeight == 0) {
				return;
			}
			if (mCurrentCameraAnimation == null) {
				mCurrentCameraAnimation = AnimationUtils<CameraViewStates>.Run(TimeSpan.FromMilliseconds(500), CameraAnimation, AnimationBase.Tanh, new CameraViewStates() { OldPPQ = GetCameraPosition(), NewPPQ = ppq, });
				mCameraIsInAnimation = true;
			}
		}

		/// <summary>
		/// Interpolates linearly in the eased value. The final step sets the exact target and
		/// clears the animation state, and the subclass hook runs on every step.
		/// </summary>
		void CameraAnimation(double value, bool finish, CameraViewStates data)
		{
			SetCameraPosition(data.OldPPQ + (data.NewPPQ - data.OldPPQ) * value);
			if (finish) {
				SetCameraPosition(data.NewPPQ);
				mCameraIsInAnimation = false;
				mCurrentCameraAnimation = null;
			}
			OnCameraAnimation();
		}

		public void AnimateCameraBoundTo(Vector4 bound)
		{
			AnimateCameraBoundTo(bound.X1, bound.X2, bound.Y1, bound.Y2);
		}
		/// <summary>
		/// Validation happens before the deferred call. If the device still has no size when the
		/// call runs, the target is stored as X1, Y1, X2, Y2 — the order the Vector4 overload reads
		/// back — for Draw to apply later. Otherwise any running animation is stopped and all four
		/// edges animate from the current bound.
		/// </summary>
		public void AnimateCameraBoundTo(double startPpq, double stopPpq, double startTrackIndex, double stopTrackIndex)
		{
			Check(startPpq, stopPpq, startTrackIndex, stopTrackIndex);
			HostContext.Application.Core.ZSController.InvokeNowOrLater(() => {
				if (GraphicsHost.GraphicsDevice.RenderWidth == 0 || GraphicsHost.GraphicsDevice.RenderHeight == 0) {
					mRequestStartupCameraPosition = true;
					mRequestStartupCameraBound = new Vector4(startPpq, startTrackIndex, stopPpq, stopTrackIndex);
					return;
				}
				if (mCurrentCameraAnimation != null) {
					AnimationUtils<CameraViewStates>.Stop(mCurrentCameraAnimation);
				}
				Vector4 oldBound = GetCameraBound();
				mCurrentCameraAnimation = AnimationUtils<CameraViewStates>.Run(TimeSpan.FromMilliseconds(500), CameraAnimation2, AnimationBase.Tanh, new CameraViewStates() {
					OldPPQ = oldBound.X1,
					NewPPQ = startPpq,
					OldPPQ2 = oldBound.X2,
					NewPPQ2 = stopPpq,
					OldTrack = oldBound.Y1,
					NewTrack = startTrackIndex,
					OldTrack2 = oldBound.Y2,
					NewTrack2 = stopTrackIndex,
				});
				mCameraIsInAnimation = true;
			});
		}
		/// <summary>
		/// Each step goes through SetCameraBound and Check, so every interpolated frame sets both
		/// scale and position, and a step whose size is zero is deferred.
		/// </summary>
		void CameraAnimation2(double value, bool finish, CameraViewStates data)
		{
			SetCameraBound(
				(data.OldPPQ + (data.NewPPQ - data.OldPPQ) * value),
				(data.OldPPQ2 + (data.NewPPQ2 - data.OldPPQ2) * value),
				(data.OldTrack + (data.NewTrack - data.OldTrack) * value),
				(data.OldTrack2 + (data.NewTrack2 - data.OldTrack2) * value)
			);
			if (finish) {
				SetCameraBound(
					data.NewPPQ,
					data.NewPPQ2,
					data.NewTrack,
					data.NewTrack2
				);
				mCameraIsInAnimation = false;
				mCurrentCameraAnimation = null;
			}
			OnCameraAnimation();
		}
		/// <summary>
		/// Position animations use only OldPPQ/NewPPQ; bound animations use all four pairs, one per
		/// edge.
		/// </summary>
		struct CameraViewStates
		{
			public double OldPPQ, NewPPQ;
			public double OldPPQ2, NewPPQ2;
			public double OldTrack, NewTrack;
			public double OldTrack2, NewTrack2;
		}
		protected virtual void OnCameraAnimation()
		{
		}
		/// <summary>
		/// Union of all non-null objects, where each object spans one height index. With no
		/// objects, the fields stay at MaxValue/MinValue; AnimateCameraToFillAllObjects avoids that
		/// by checking the count first. The result is mirrored the same way as GetCameraBound.
		/// </summary>
		public Vector4 GetFilledSequenceObjects()
		{
			Vector4 rect = new Vector4();
			rect.X1 = double.MaxValue;
			rect.X2 = double.MinValue;
			rect.Y1 = double.MaxValue;
			rect.Y2 = double.MinValue;
			int count = SequencerObjectCount();
			for (int i = 0; i < count; i++) {
				ITransformSequenceObject sequenceObject = GetSequencerObject(i);
				if (sequenceObject != null) {
					if (sequenceObject.Start < rect.X1) {
						rect.X1 = sequenceObject.Start;
					}
					if (sequenceObject.Start + sequenceObject.DisplayLength > rect.X2) {
						rect.X2 = sequenceObject.Start + sequenceObject.DisplayLength;
					}
					if (sequenceObject.HeightPosition < rect.Y1) {
						rect.Y1 = sequenceObject.HeightPosition;
					}
					if (sequenceObject.HeightPosition + 1 > rect.Y2) {
						rect.Y2 = sequenceObject.HeightPosition + 1;
					}
				}
			}
			if (ReverseHeight) {
				double py = rect.Y1;
				rect.Y1 = MaxHeightIndexes - rect.Y2 + 1;
				rect.Y2 = MaxHeightIndexes - py + 1;
			}
			return rect;
		}
		/// <summary>
		/// X is fixed to the cycle, and only objects overlapping it widen Y. When none overlap, Y
		/// falls back to 0..16 before mirroring.
		/// </summary>
		public Vector4 GetFilledSequenceObjectsFromCycle()
		{
			Vector4 rect = new Vector4();
			rect.X1 = HostContext.Application.Core.Time.CycleStartPosition;
			rect.X2 = HostContext.Application.Core.Time.CycleEndPosition;
			rect.Y1 = double.MaxValue;
			rect.Y2 = double.MinValue;
			int count = SequencerObjectCount();
			for (int i = 0; i < count; i++) {
				ITransformSequenceObject sequenceObject = GetSequencerObject(i);
				if (sequenceObject.Start + sequenceObject.DisplayLength < rect.X1) {
					continue;
				}
				if (sequenceObject.Start > rect.X2) {
					continue;
				}
				if (sequenceObject.HeightPosition < rect.Y1) {
					rect.Y1 = sequenceObject.HeightPosition;
				}
				if (sequenceObject.HeightPosition + 1 > rect.Y2) {
					rect.Y2 = sequenceObject.HeightPosition + 1;
				}
			}
			if (rect.Y1 == double.MaxValue || rect.Y2 == double.MinValue) {
				rect.Y1 = 0;
				rect.Y2 = 16;
			}
			if (ReverseHeight) {
				double py = rect.Y1;
				rect.Y1 = MaxHeightIndexes - rect.Y2 + 1;
				rect.Y2 = MaxHeightIndexes - py + 1;
			}
			return rect;
		}
		public double CameraFillObjectMarginalHeight { get; set; } = 10;
		public double CameraOutsideBoundMarginal { get; set; } = 10;
		public virtual void AnimateCameraToToggleFillObjects()
		{
			// The assignment flips the flag, so calls alternate: all objects first, then the
			// cycle, then all again.
			if (mAnimateCameraFillToggle = !mAnimateCameraFillToggle) {
				AnimateCameraToFillAllObjects();
			} else {
				AnimateCameraToFillCycledObjects();
			}
		}
		private bool mAnimateCameraFillToggle = false;
		/// <summary>
		/// A rect shorter than CameraFillObjectMarginalHeight gets half that margin added above and
		/// below. Then 96 ppq is added left, 192 right and 1 row on each side. Example: one object
		/// at row 3 spanning 0..384 becomes X -96..576 and Y -3..10.
		/// </summary>
		public void AnimateCameraToFillCycledObjects()
		{
			Vector4 rect = GetFilledSequenceObjectsFromCycle();
			if (rect.Height < CameraFillObjectMarginalHeight) {
				rect.Y1 -= CameraFillObjectMarginalHeight / 2;
				rect.Y2 += CameraFillObjectMarginalHeight / 2;
			}
			rect.X1 -= 96;
			rect.X2 += 192;
			rect.Y1 -= 1;
			rect.Y2 += 1;
			AnimateCameraBoundTo(rect);
		}
		public void AnimateCameraToFillAllObjects()
		{
			AnimateCameraToFillAllObjects(Vector4.Zero);
		}
		/// <summary>
		/// The offsets in add are applied after the margins. Nothing happens when there are no
		/// objects.
		/// </summary>
		public void AnimateCameraToFillAllObjects(Vector4 add)
		{
			if (SequencerObjectCount() > 0) {
				Vector4 rect = GetFilledSequenceObjects();
				if (rect.Height < CameraFillObjectMarginalHeight) {
					rect.Y1 -= CameraFillObjectMarginalHeight / 2;
					rect.Y2 += CameraFillObjectMarginalHeight / 2;
				}
				rect.X1 -= 96;
				rect.X2 += 192;
				rect.Y1 -= 1;
				rect.Y2 += 1;
				AnimateCameraBoundTo(rect + add);
			}
		}
		public void AnimateToValidCameraBound()
		{
			AnimateToValidCameraBound(false);
		}
		public void AnimateToValidCameraBound(bool force)
		{
			AnimateToValidCameraBound(force, false);
		}
		/// <summary>
		/// The left edge may sit at most 192 px before ppq 0, which is -192/Scale.X in ppq. At
		/// scale 0.5, a view of -1000..1000 shifts to -384..1616 with its width kept. Force
		/// overwrites X1 with -100000 so this branch always runs. Vertically, a view past one end
		/// of Min - margin .. Max + margin (+1 under ReverseHeight) is shifted back with its height
		/// kept. Example: Min 1, Max 20, margin 10 turns Y -12..3 into -9..6.
		/// </summary>
		public void AnimateToValidCameraBound(bool force, bool noAnimation)
		{
			Vector4 bound = GetCameraBound();
			bool valid = false;
			if (force) {
				bound.X1 = -100000;
			}
			if (bound.X1 < -192 / PinchArea.Scale.X) {
				double oldX1 = bound.X1;
				bound.X1 = -192 / PinchArea.Scale.X;
				bound.X2 = bound.X1 + (bound.X2 - oldX1);
				valid = true;
			}
			int i0 = 0;
			if (ReverseHeight) {
				i0 = 1;
			}
			double min = MinHeightIndexes - CameraOutsideBoundMarginal + i0;
			double max = MaxHeightIndexes + CameraOutsideBoundMarginal + i0;
			if (bound.Y1 < min && bound.Y2 > max) {
				bound.Y1 = min;
				bound.Y2 = max;
			} else if (bound.Y1 < min) {
				double oldY1 = bound.Y1;
				bound.Y1 = min;
				bound.Y2 = bound.Y1 + (bound.Y2 - oldY1);
				valid = true;
			} else if (bound.Y2 > max) {
				double d = bound.Y2 - bound.Y1;
				bound.Y2 = max;
				bound.Y1 = bound.Y2 - d;
				valid = true;
			}
			if (valid) {
				if (noAnimation) {
					SetCameraBound(bound.X1, bound.X2, bound.Y1, bound.Y2);
				} else {
					AnimateCameraBoundTo(bound);
				}
			}
		}

		public bool IsCameraInAnimation {
			get { return mCameraIsInAnimation; }
		}
		/// <summary>
		/// Ppq at the left edge of the screen.
		/// </summary>
		public double GetCameraPosition()
		{
			return -(PinchArea.Position.X / PinchArea.Scale.X);
		}
		/// <summary>
		/// Returns the Position.X that would put ppq at the left edge, by briefly moving the camera
		/// there and restoring it; this equals -ppq*Scale.X.
		/// </summary>
		public double GetCameraPosition(double ppq)
		{
			var oldCamearaPos = GetCameraPosition();
			SetCameraPosition(ppq);
			var newCameraPos = PinchArea.Position.X;
			SetCameraPosition(oldCamearaPos);
			return newCameraPos;
		}
		public double GetScreenPositionX(double ppq)
		{
			return ppq * PinchArea.Scale.X + PinchArea.Position.X;
		}
		/// <summary>
		/// The argument is a height index. With ReverseHeight, index MaxHeightIndexes sits at
		/// Position.Y and higher indexes go up the screen.
		/// </summary>
		public double GetScreenPositionY(double ppq)
		{
			if (ReverseHeight) {
				return (MaxHeightIndexes - ppq) * SequenceObjectHeight * PinchArea.Scale.Y + PinchArea.Position.Y;
			} else {
				return ppq * SequenceObjectHeight * PinchArea.Scale.Y + PinchArea.Position.Y;
			}
		}
		public double Snap(double ppq)
		{
			return CurrentSnap.Process(HostContext.Application.Core.Time, ppq);
		}
		/// <summary>
		/// Inverse of GetScreenPositionX, snapped to CurrentSnap on request.
		/// </summary>
		public double GetTrackPositionX(double screen, bool snap)
		{
			double pos = (screen - PinchArea.Position.X) / PinchArea.Scale.X;
			if (snap) {
				return CurrentSnap.Process(HostContext.Application.Core.Time, pos);
			}
			return pos;
		}
		public double GetTrackPositionX_NoSnap(double screen)
		{
			double pos = (screen - PinchArea.Position.X) / PinchArea.Scale.X;
			return pos;
		}
		public double GetTrackPositionY(double screen)
		{
			if (ReverseHeight) {
				return MaxHeightIndexes - (screen - PinchArea.Position.Y) / PinchArea.Scale.Y / SequenceObjectHeight;
			} else {
				return (screen - PinchArea.Position.Y) / PinchArea.Scale.Y / SequenceObjectHeight;
			}
		}
		/// <summary>
		/// Screenspace -> Trackspace
		/// </summary>
		public double GetAbsoluteTrackPositionX(double screen)
		{
			// Converts a pixel distance rather than a position, since Position is not subtracted,
			// and always snaps.
			double pos = screen / PinchArea.Scale.X;
			return CurrentSnap.Process(HostContext.Application.Core.Time, pos);
		}
		/// <summary>
		/// Screenspace -> Trackspace
		/// </summary>
		public double GetAbsoluteTrackPositionY(double screen)
		{
			// A pixel distance in height indexes, with its sign flipped under ReverseHeight.
			if (ReverseHeight) {
				return -screen / PinchArea.Scale.Y / SequenceObjectHeight;
			} else {
				return screen / PinchArea.Scale.Y / SequenceObjectHeight;
			}
		}

		public bool IsMouseDown { get; protected internal set; } = false;
		/// <summary>
		/// Screen point of the last primary press; the deltas reported to the Editor are measured
		/// from it.
		/// </summary>
		double mStartX;
		double mStartY;
		/// <summary>
		/// Only pointer id 0 drives the Editor; other touches reach only the PinchArea. The pan
		/// tool makes the PinchArea movable and reports a middle button to the Editor; other tools
		/// lock it. The press is always reported as handled.
		/// </summary>
		public virtual bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
		{
			if (id == 0) {
				IsMouseDown = true;
				Editor.SequencerArguments.DeltaPositionX = 0;
				Editor.SequencerArguments.DeltaPositionY = 0;
				mStartX = Editor.SequencerArguments.PositionX = location.X;
				mStartY = Editor.SequencerArguments.PositionY = location.Y;
				Editor.SequencerArguments.MouseButton = location.MouseButton;

				SequenceObjectPickResult pickType;
				HoveredInfo<TSequenceType> hoveredObject;
				Editor.PickObject(location.X, location.Y, out pickType, out hoveredObject);

				switch (Tool) {
					case ToolButton.Pan:
						PinchArea.Movable = true;
						Editor.SequencerArguments.MouseButton = MouseButton.Middle;
						break;
					default:
						PinchArea.Movable = false;
						break;
				}
				Editor.MouseDown(Tool, Editor.SequencerArguments);
			}
			return true;
		}
		public virtual void OnMouseMove(ref TouchLocation location, int id, int touchCount)
		{
			if (id == 0) {
				// The delta is computed before PositionX/Y are replaced, so it runs from the press
				// point to the position stored by the previous event.
				Editor.SequencerArguments.DeltaPositionX = Editor.SequencerArguments.PositionX - mStartX;
				Editor.SequencerArguments.DeltaPositionY = Editor.SequencerArguments.PositionY - mStartY;
				Editor.SequencerArguments.PositionX = location.X;
				Editor.SequencerArguments.PositionY = location.Y;
				Editor.SequencerArguments.MouseButton = location.MouseButton;
				switch (Tool) {
					case ToolButton.Pan:
						Editor.SequencerArguments.MouseButton = MouseButton.Middle;
						break;
				}
				Editor.MouseMove(Tool, Editor.SequencerArguments);
			}
		}
		public virtual void OnMouseUp(ref TouchLocation location, int id, int touchCount)
		{
			if (id == 0) {
				IsMouseDown = false;
				Editor.SequencerArguments.DeltaPositionX = Editor.SequencerArguments.PositionX - mStartX;
				Editor.SequencerArguments.DeltaPositionY = Editor.SequencerArguments.PositionY - mStartY;
				Editor.SequencerArguments.PositionX = location.X;
				Editor.SequencerArguments.PositionY = location.Y;
				Editor.SequencerArguments.MouseButton = location.MouseButton;
				switch (Tool) {
					case ToolButton.Pan:
						Editor.SequencerArguments.MouseButton = MouseButton.Middle;
						break;
				}
				Editor.MouseUp(Tool, Editor.SequencerArguments);
			}
			// Runs after every pointer up, whatever its id, pulling the camera back inside its
			// allowed bounds.
			AnimateToValidCameraBound();
		}
		public virtual void OnMouseWheel(ref TouchLocation location)
		{

			Editor.MouseWheel(ref location);
		}
		public virtual void OnMouseHover(ref TouchLocation location, int id, int touchCount)
		{
			MouseHover(location.X, location.Y);
		}
		public abstract void MouseHover(double x, double y);
		public abstract void MouseLeave();

		/// <summary>
		/// Stops rendering on the host; the event subscriptions stay in place.
		/// </summary>
		public void Dispose()
		{
			mRenderThreadRunning = false;
			GraphicsHost.Enable = false;
			// A camera animation still running would go on moving this area after its core is gone.
			if (mCurrentCameraAnimation != null)
				AnimationUtils<CameraViewStates>.Stop(mCurrentCameraAnimation);
		}

		protected abstract void OnUpdatedAfterMouseMove();

		public abstract int SequencerObjectCount();
		public abstract ITransformSequenceObject GetSequencerObject(int index);

		/// <summary>
		/// By default every object counts as visible.
		/// </summary>
		public virtual bool IsSequenceObjectVisible(ITransformSequenceObject obj)
		{
			return true;
		}
		protected double SequenceObjectHeight;
		protected static ValraVo.Graphics.Components.Label mLabel;

		/// <summary>
		/// DPI scale read in Initialize; it scales grid text and the cycle markers.
		/// </summary>
		protected double ScaleFactor = 1;
		/// <summary>
		/// Set when a bound animation is asked for before the device has a size; Draw consumes it
		/// once and animates to mRequestStartupCameraBound.
		/// </summary>
		bool mRequestStartupCameraPosition;
		Vector4 mRequestStartupCameraBound;

		/// <summary>
		/// Selector buttons currently held down; while a button is listed here, moves and ups go
		/// only to it.
		/// </summary>
		private HashSet<Panel> mPressedPanels = new HashSet<Panel>();

		/// <summary>
		/// Clamps negative ppq to 0; positive values pass unchanged.
		/// </summary>
		public double GetInRangeX(double position)
		{
			if (position < 0) {
				return 0;
			} else {
				return position;
			}
		}
		/// <summary>
		/// Clamps a height to the area's range, so with Min 1 and Max 10, 12 becomes 10.
		/// </summary>
		public double GetInRangeY(double height)
		{
			if (height < MinHeightIndexes) {
				return MinHeightIndexes;
			} else if (height > MaxHeightIndexes) {
				return MaxHeightIndexes;
			} else {
				return height;
			}
		}
	}
}
