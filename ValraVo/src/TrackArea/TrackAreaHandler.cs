/*
 * Drives the sequencer's track area: it draws each reference of the sound engine's sequencer as a
 * block with its pattern's events and notes, and turns touches and mouse input into editor calls
 * and undoable reference transforms. Input flows from OnMouseDown, OnMouseMove and OnMouseUp into
 * the TrackAreaEditor made in OnCreateEditorInstance, and the editor's SequencerArguments serve as
 * the one shared record of position, delta and button. Selector buttons built in
 * OnSelectorInitialized open a TransformReferenceCommand on press, feed it snapped deltas while
 * dragging and hand it to undo/redo on release, so a press must come before any move. Rendering
 * runs through OnAreaRender, RenderReferences and RenderReferenceVirtual, with timelines,
 * recording rows and profiler bars drawn around the reference blocks.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using System;
using System.Collections.ObjectModel;
using RaltaTo.Core.Utils;
using ValraVo.Resources;
using ValraVo.DspPlugins;
using ValraVo.Graphics.Components;
using ValraVo.Touch.Events;
using SoundEngine3;
using SoundEngine3.SequenceContent;
using ValraVo.Commands;
using ValraVo.Commands.BuiltInCommands;
using SoundEngine3.AudioContent;
using ValraVo.Graphics;

namespace ValraVo.TrackArea
{
    /// <summary>
    /// Supplies the base area handler with sequencer references as its objects and
    /// SequenceReferenceState as their state; hover, pick and drag logic is delegated to the
    /// TrackAreaEditor it creates.
    /// </summary>
    public sealed class TrackAreaHandler : AreaHandler<Events.TrackAreaArgs, Reference, SequenceReferenceState>
    {
        /// <summary>
        /// Passed both to the base constructor and to the TrackAreaEditor, so changing it affects
        /// both.
        /// </summary>
        public static readonly double ReferenceHeight = 80;

        /// <summary>
        /// Circle radii given to DrawCircle in RenderEvents: 12 for the picked event point, 8 for
        /// other points and 5 for the closest-line marker.
        /// </summary>
        internal const int ReferenceEventPointSelected = 12;
        internal const int ReferenceEventPointNormal = 8;
        internal const int ReferenceEventPointClosesstLine = 5;

        /// <summary>
        /// Set on each primary press from the picked hover info; when false and no tool is active,
        /// press, move and release all reach the editor as right-button input.
        /// </summary>
        private bool mCycleStartStopTouch;
        private Vector2 mMousePosition;
        private TransformReferenceCommand mOngoingReferenceTransforming;
        /// <summary>
        /// Screen position of the primary press; move and release compute their deltas against it.
        /// </summary>
        private double mStartX;
        private double mStartY;
        private SequenceObjectPickResult mLastReferenceEventPickResult;
        /// <summary>
        /// Index of the event point under the cursor, which RenderEvents treats as none when it is
        /// -1; written by MouseHover only while the Pen or Brush tool is active.
        /// </summary>
        private int mLastReferenceEventPickIndex;
        private Reference mLastHoveredReference;
        /// <summary>
        /// Closest point on an event line and whether it applies; RenderEvents draws it as a blue
        /// dot only when no event point is picked.
        /// </summary>
        private Vector2 mLastEventClosestLinePoint;
        private bool mLastEventClosestLinePointEnabled;
        private Button left;
        private Button move;
        private Button right;
        private TrackAreaEditor mEditor;
        private Texture mSpeakerTexture;
        private Texture mPianoTexture;
        /// <summary>
        /// Track-space position of a press on a drag selector button; each move sends the
        /// difference from it to the ongoing transform.
        /// </summary>
        private double mTrackXStart;
        private double mTrackYStart;
        /// <summary>
        /// Text for the keyboard recording row, set by RefreshRecordGraphics.
        /// </summary>
        private string mRecordingStateMessage;
        /// <summary>
        /// Row rectangle reused for every row in RenderRecordInfo and shifted after each row's
        /// background is drawn to place that row's text.
        /// </summary>
        private Vector4 mRecordingStateMarker;

        /// <summary>
        /// Pixel height of each note bar in RenderNotes, and part of the minimum body height
        /// RenderReferenceVirtual needs before it shows events and notes.
        /// </summary>
        private double noteHeight = 10.0;
        public TrackAreaHandler() : base (ReferenceHeight)
        {
            // Turns on the one-beat highlight that RenderTimelines draws at the playback cursor.
            this.ShowBeatHighlighter = true;
            this.MinHeightIndexes = 0;
            // Also the divisor of RenderEvents' vertical scale, so changing it moves where event
            // lines are drawn.
            this.MaxHeightIndexes = 500;

            // Both icons load asynchronously; each callback stores its texture and registers it
            // with AddTexture, and RenderRecordInfo reads these fields when it draws the recording
            // rows.
            ImageEncoderDecoder.LoadTextureAsync(EmbeddedResources.GetResource("Images/Icons/speaker.png"), (texture) =>
            {
                this.mSpeakerTexture = texture;
                AddTexture(mSpeakerTexture);
            });
            ImageEncoderDecoder.LoadTextureAsync(EmbeddedResources.GetResource("Images/Icons/piano.png"), (texture) =>
            {
                this.mPianoTexture = texture;
                AddTexture(mPianoTexture);
            });
        }

        /// <summary>Gets a value indicating if mouse button is down.</summary>
        /// <value>A boolean value.</value>
        public bool IsMouseDown { get; private set; }

        /// <summary>Gets or sets a value indicating if ShowBeatHighlighter.</summary>
        /// <value>A boolean value.</value>
        public bool ShowBeatHighlighter { get; set; }

        //*****************************************************************************
        //*
        //*	Initiate
        //*
        //*****************************************************************************

        protected override BaseSequencerEditor<Events.TrackAreaArgs, Reference, SequenceReferenceState> OnCreateEditorInstance()
        {
            // Kept in mEditor as well as returned, so SetAutoStartStopCycling can reach members of
            // the concrete editor type.
            return this.mEditor = new TrackAreaEditor(this, ReferenceHeight);
        }


        //*****************************************************************************
        //*
        //*	Select buttons
        //*
        //*****************************************************************************
        protected override void OnSelectorInitialized()
        {
            CameraFillObjectMarginalHeight = 2.0;
            // Dark gray made semi-transparent with alpha 180, shared by every selector button.
            Color whiteish = Color.DarkGray;
            whiteish.A = 180;

            this.left = new Button(this.GuiManager);
            this.left.SetButtonColor(whiteish);
            this.left.setTextureIcon("Images/Icons/arrow_left.png");
            // A press on any of the three drag buttons records the start in screen and track
            // space, begins screen movement and opens a transform command over the current
            // selection.
            this.left.Events.OnMousePressing += (object sender, double x, double y, int id) =>
            {
                this.mTrackXStart = this.GetTrackPositionX(x, false);
                this.mTrackYStart = this.GetTrackPositionY(y);

                // The shared arguments carry the press point so BeginProcessScreenMovement and
                // later ProcessScreenMovement calls see the same position data as the editor.
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.BeginProcessScreenMovement(this.Editor.SequencerArguments);
                this.SelectorButtonMouseStart(x, y);
            };
            this.left.Events.OnMouseMoving += (object sender, double x, double y, int id) =>
            {
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.ProcessScreenMovement(this.Editor.SequencerArguments);

                // The snapped horizontal change since the press moves the left edge of the
                // selected references; each move passes the total difference from the press, not a
                // step from the previous move.
                this.mOngoingReferenceTransforming.DeltaMoveLeft(this.Snap(
                    this.GetTrackPositionX(x, false) - this.mTrackXStart));
                this.Editor.SelectorHandler.Update();
            };
            // Release ends screen movement first, then commits or drops the transform.
            this.left.Events.OnMouseUnpressing += (object a, double b, double c, int d) =>
            {
                this.EndProcessScreenMovement(this.Editor.SequencerArguments);
                this.SelectorButtonMouseRelease();
            };
            // The second argument groups buttons: the three drag buttons share 0, the selection
            // actions 1 and the single-reference editors 2.
            AddSelectorButton((Panel)this.left, 0);

            this.move = new Button(this.GuiManager);
            this.move.SetButtonColor(whiteish);
            this.move.setTextureIcon("Images/Icons/move.png");
            this.move.Events.OnMousePressing += (object sender, double x, double y, int id) =>
            {
                this.mTrackXStart = this.GetTrackPositionX(x, false);
                this.mTrackYStart = this.GetTrackPositionY(y);

                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.BeginProcessScreenMovement(this.Editor.SequencerArguments);
                this.SelectorButtonMouseStart(x, y);
            };
            this.move.Events.OnMouseMoving += (object sender, double x, double y, int id) =>
            {
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.ProcessScreenMovement(this.Editor.SequencerArguments);

                // Only X is snapped; Y passes the raw track-space difference, so a vertical drag
                // hands the command fractional track units.
                this.mOngoingReferenceTransforming.DeltaMove(
                    this.Snap(this.GetTrackPositionX(x, false) - this.mTrackXStart),
                    this.GetTrackPositionY(y) - this.mTrackYStart);
                this.Editor.SelectorHandler.Update();
            };
            this.move.Events.OnMouseUnpressing += (object a, double b, double c, int d) =>
            {
                this.EndProcessScreenMovement(this.Editor.SequencerArguments);
                this.SelectorButtonMouseRelease();
            };
            AddSelectorButton((Panel)this.move, 0);

            this.right = new Button(this.GuiManager);
            this.right.SetButtonColor(whiteish);
            this.right.setTextureIcon("Images/Icons/arrow_right.png");
            this.right.Events.OnMousePressing += (object sender, double x, double y, int id) =>
            {
                this.mTrackXStart = this.GetTrackPositionX(x, false);
                this.mTrackYStart = this.GetTrackPositionY(y);

                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.BeginProcessScreenMovement(this.Editor.SequencerArguments);
                this.SelectorButtonMouseStart(x, y);
            };
            this.right.Events.OnMouseMoving += (object sender, double x, double y, int id) =>
            {
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.ProcessScreenMovement(this.Editor.SequencerArguments);

                // Moves the right edge of the selection by the snapped horizontal difference since
                // the press.
                this.mOngoingReferenceTransforming.DeltaMoveRight(this.Snap(
                    this.GetTrackPositionX(x, false) - this.mTrackXStart));
                this.Editor.SelectorHandler.Update();
                // Unlike the left and move handlers, the right handler also refreshes the selector
                // buttons after each step.
                this.UpdateSelectorButtons();
            };
            this.right.Events.OnMouseUnpressing += (object a, double b, double c, int d) =>
            {
                this.EndProcessScreenMovement(this.Editor.SequencerArguments);
                this.SelectorButtonMouseRelease();
            };
            AddSelectorButton((Panel)this.right, 0);


            //##############
            Button unmark = new Button(this.GuiManager);
            unmark.SetButtonColor(whiteish);
            unmark.setTextureIcon("Images/Icons/icon_unmark.png");
            // Clears the selection without changing any reference.
            unmark.OnClicked += (a, b, c, d) => Editor.SelectorHandler.ClearSelection();
            AddSelectorButton(unmark, 1);


            //##############
            Button duplicate = new Button(this.GuiManager);
            duplicate.SetButtonColor(whiteish);
            duplicate.setTextureIcon("Images/Icons/icon_x2.png");
            duplicate.OnClicked += (a, b, c, d) =>
            {
                ReadOnlyCollection<Reference> selectedReferences = Editor.SelectorHandler.SelectedObjects;
                // Duplicates the whole selection in one call.
                HostContext.Application.Core.ZSController.DuplicateReferences(selectedReferences);
            };
            AddSelectorButton(duplicate, 1);


            //##############
            Button mknew = new Button(this.GuiManager);
            mknew.SetButtonColor(whiteish);
            mknew.setTextureIcon("Images/Icons/icon_new.png");
            mknew.OnClicked += (a, b, c, d) =>
            {
                // Deferred with InvokeLater, so the selection is read when the action runs rather
                // than at the click, and only its first entry is used.
                HostContext.Application.Core.ZSController.InvokeLater(() =>
                {
                    ReadOnlyCollection<Reference> selectedReferences = Editor.SelectorHandler.SelectedObjects;
                    HostContext.Application.Core.ZSController.MakeNewReference(selectedReferences[0]);
                });
            };
            // The predicate ties this button to a selection of exactly one reference.
            AddSelectorButton(mknew, 1, (button) => Editor.SelectorHandler.SelectedObjects.Count == 1);

            //##############
            Button mkunique = new Button(this.GuiManager);
            mkunique.SetButtonColor(whiteish);
            mkunique.setTextureIcon("Images/Icons/icon_make_unique.png");
            mkunique.OnClicked += (a, b, c, d) =>
            {
                HostContext.Application.Core.ZSController.InvokeLater(() =>
                {
                    ReadOnlyCollection<Reference> selectedReferences = Editor.SelectorHandler.SelectedObjects;
                    HostContext.Application.Core.ZSController.MakeUniqueReference(selectedReferences[0]);
                });
            };
            AddSelectorButton(mkunique, 1, (button) => Editor.SelectorHandler.SelectedObjects.Count == 1);


            //##############
            Button delete = new Button(this.GuiManager);
            delete.SetButtonColor(whiteish);
            delete.setTextureIcon("Images/Icons/delete.png");
            delete.OnClicked += (a, b, c, d) =>
            {
                ReadOnlyCollection<Reference> selectedReferences = Editor.SelectorHandler.SelectedObjects;
                // After removal the selector handler is updated so it reflects the changed
                // reference list.
                HostContext.Application.Core.ZSController.RemoveReferences(selectedReferences);
                Editor.SelectorHandler.Update();
            };
            AddSelectorButton(delete, 1);

            //##############
            Button edit = new Button(this.GuiManager);
            edit.SetButtonColor(whiteish);
            edit.setTextureIcon("Images/char_69.png");
            edit.OnClicked += (a, b, c, d) =>
            {
                ReadOnlyCollection<Reference> selectedReferences = Editor.SelectorHandler.SelectedObjects;
                // Opens the meta window for the pattern behind the first selected reference.
                HostContext.Application.Core.ZSController.ShowPatternEditMetaWindow(selectedReferences[0].ReferencedToPattern);
            };
            AddSelectorButton(edit, 2, (button) => Editor.SelectorHandler.SelectedObjects.Count == 1);

            //##############
            Button autojustify = new Button(this.GuiManager);
            autojustify.SetButtonColor(whiteish);
            autojustify.setTextureIcon("Images/char_82.png");
            autojustify.OnClicked += (a, b, c, d) =>
            {
                // Turns on length auto-justify for the single selected reference;
                // RenderReferenceVirtual stops drawing the red resize strip once this is true.
                Editor.SelectorHandler.SelectedObjects[0].AutoJustifyLength = true;
                Editor.SelectorHandler.Update();
                // Re-running the button predicates matters here because this button's own
                // predicate requires AutoJustifyLength to be false.
                UpdateSelectorButtons();
            };
            AddSelectorButton(autojustify, 2, (button) => Editor.SelectorHandler.SelectedObjects.Count == 1 && !Editor.SelectorHandler.SelectedObjects[0].AutoJustifyLength);
        }
        /// <summary>
        /// Called from each drag button's press handler; the move handlers call into the command it
        /// creates without a null check, so this must run first.
        /// </summary>
        private void SelectorButtonMouseStart(double x, double y)
        {
            this.mMousePosition.X = x;
            this.mMousePosition.Y = y;
            this.mOngoingReferenceTransforming = new TransformReferenceCommand(HostContext.Application, Editor.SelectorHandler.SelectedObjects);
        }
        private void SelectorButtonMouseRelease()
        {
            if (this.mOngoingReferenceTransforming != null)
            {
                // FinishTransform decides whether the command is recorded; only then is it added
                // to undo/redo and run, and the field is cleared either way so the next press
                // starts fresh.
                if (this.mOngoingReferenceTransforming.FinishTransform())
                    HostContext.Application.Core.UndoRedo.AddAndRunCommand(this.mOngoingReferenceTransforming);
                this.mOngoingReferenceTransforming = null;
            }
        }
		/// <summary>Initialize </summary>
        /// <param name="application">The application value.</param>
        /// <param name="undoRedoManager">The undoRedoManager value.</param>
        public override void Initialize(HostContext application, UndoRedoManager undoRedoManager)
        {
            base.Initialize(application, undoRedoManager);

            // Starts the camera at tick 0 with vertical scale 2 and horizontal scale 0.5;
            // RenderRecordInfo's padding and the label threshold in RenderReferenceVirtual both
            // read PinchArea.Scale.Y.
            this.SetCameraPosition(0.0);
            this.PinchArea.Scale.Y = 2;
            this.PinchArea.Scale.X = 0.5;

            // Registers the gradient drawn over every reference block.
            this.AddTexture(Textures.GradientShine);
        }


        //*****************************************************************************
        //*
        //*	Sequencer objects
        //*
        //*****************************************************************************

        public override int SequencerObjectCount()
        {
            // Count and indexer expose the sequencer's live reference list to the base handler; an
            // index is valid from 0 to Count - 1.
            return HostContext.Application.Core.SoundEngine.Sequencer.References.Count;
        }

        public override ITransformSequenceObject GetSequencerObject(int index)
        {
            return HostContext.Application.Core.SoundEngine.Sequencer.References[index];
        }

        public override void MouseHover(double x, double y)
        {
            // Hover is skipped while a primary press is held, so the stored pick fields keep the
            // values they had at the press.
            if (this.IsMouseDown)
                return;

            HoveredInfo<Reference> hoveredInfo;
            MouseCursor mouseCursor = this.Editor.MouseHover(x, y, out hoveredInfo);

            // Hover results are stored, and the cursor changed, only for Pen and Brush; with other
            // tools the previous pick index and closest-line point remain and still drive
            // RenderEvents.
            if (this.Tool == ToolButton.Pen || this.Tool == ToolButton.Brush)
            {
                this.mLastHoveredReference = hoveredInfo.Reference;
                this.mLastReferenceEventPickIndex = hoveredInfo.EventPointIndex;
                this.mLastEventClosestLinePointEnabled = hoveredInfo.EventClosestLinePointEnabled;
                this.mLastEventClosestLinePoint = hoveredInfo.EventClosestLinePoint;
                HostContext.Application.Core.ZSController.HostApplication.TrackAreaInterface.OnMouseCursorChange(mouseCursor);
            }
        }


        /// <summary>
        /// Gets the x value of an event point in live and recording area from its tick and reference object.
        /// </summary>
        /// <param name="ppqTick">Tick offset from the reference.</param>
        /// <param name="reference">The referenced object</param>
        /// <returns></returns>
        public double GetEventPointScreenX(double ppqTick, Reference reference)
        {
            // Event ticks are relative to the reference, so its start is added before mapping; a
            // tick of 96 in a reference starting at 384 maps from track position 480.
            return this.GetScreenPositionX(ppqTick + reference.Start);
        }
        /// <summary>
        /// Gets the y value of an event point in live and recording area. This can be used to separate pattern events that belongs to distinct tracks.
        /// </summary>
        /// <param name="ppqTick">Tick offset for this event in the referenced pattern.</param>
        /// <param name="reference">The referenced object.</param>
        /// <returns></returns>
        public double GetEventPointScreenY(double ppqTick, Reference reference)
        {
            // The argument is scaled as an event value: track Y is TrackStationIndex + 0.5 - value
            // * 0.5, so for index 3 a value of 1 gives 3.0 and 0 gives 3.5, a full value spanning
            // half a track row.
            double height = ppqTick * 0.5;

            return this.GetScreenPositionY(reference.TrackStationIndex + 0.5 + (0.0 - height));
        }


        /// <summary>
        /// Gets the tick offset for an event point from its screenX value.
        /// </summary>
        /// <param name="screenX">Screen X value of the event point.</param>
        /// <param name="reference">The referenced object.</param>
        /// <returns></returns>
        public double GetEventPointTickX(double screenX, Reference reference)
        {
            // Inverse of GetEventPointScreenX; the second argument is true here, where the
            // selector drag handlers pass false.
            return this.GetTrackPositionX(screenX, true) - reference.Start;
        }

        /// <summary>
        /// Gets the historical value of an event point in a referenced object.
        /// </summary>
        /// <param name="screenY">Screen y of the evnet point being moved.</param>
        /// <param name="reference">The referenced object.</param>
        /// <returns></returns>
        public double GetEventPointTickY(double screenY, Reference reference)
        {
            // Inverse of GetEventPointScreenY: for index 3 and track Y 3.25, height is 0.5 and the
            // result is 0.5, the value that maps back to 3.25.
            double height = (this.GetTrackPositionY(screenY) - reference.TrackStationIndex) / 0.5;

            return 1.0 - height;
        }

        /// <summary>Invoked called by the inherited class.. Used for cusom camera animation after the default has finished. </summary>
        protected override void OnCameraAnimation()
        {
            // Called by the base after its own camera animation step, so the selector handler is
            // refreshed each time the camera moves this way.
            this.Editor.SelectorHandler.Update();
        }
        //*****************************************************************************
        //*
        //*	Mouse events
        //*
        //*****************************************************************************

        /// <summary>Tells th eller that mouse cursor has exited the window area. </summary>
        public override void MouseLeave()
        {
            HoveredInfo<Reference> unusedHoveredInfo;
            // Hovering a point far outside any reference leaves nothing hovered; the returned info
            // is discarded and the cursor reset to Normal.
            this.Editor.MouseHover(-1e12, -1e12, out unusedHoveredInfo);

            HostContext.Application.Core.ZSController.HostApplication.TrackAreaInterface.OnMouseCursorChange(MouseCursor.Normal);
        }


        public override bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
        {
            // Only touch id 0 drives the editor; other ids only reach the return value.
            if (id == 0)
            {
                this.IsMouseDown = true;
                // Deltas start at zero and the press position is stored both in mStartX/mStartY
                // and in the shared arguments.
                this.Editor.SequencerArguments.DeltaPositionX = 0;
                this.Editor.SequencerArguments.DeltaPositionY = 0;
                this.mStartX = this.Editor.SequencerArguments.PositionX = location.X;
                this.mStartY = this.Editor.SequencerArguments.PositionY = location.Y;
                this.Editor.SequencerArguments.MouseButton = location.MouseButton;

                SequenceObjectPickResult pickResult;
                HoveredInfo<Reference> hoveredInfo;
                Editor.PickObject(location.X, location.Y, out pickResult, out hoveredInfo);
                // CycleTouch on the picked hover info decides whether the press counts as a cycle
                // touch; the result is kept for the matching move and release.
                this.mCycleStartStopTouch = hoveredInfo.CycleTouch();

                // With no tool and no cycle touch the pinch area becomes movable and the button is
                // rewritten to Right before the editor sees it; otherwise the pinch area is held
                // still while the editor handles the gesture.
                if (this.Tool == ToolButton.None && (!this.mCycleStartStopTouch))
                {
                    this.PinchArea.Movable = true;
                    this.Editor.SequencerArguments.MouseButton = MouseButton.Right;
                }
                else this.PinchArea.Movable = false;

                this.Editor.MouseDown(this.Tool, this.Editor.SequencerArguments);
            }
            // Always reports the press as handled, whatever the id.
            return true;
        }
        public override void OnMouseMove(ref TouchLocation location, int id, int touchCount)
        {
            if (id == 0)
            {
                // The delta uses the position stored by the previous event, before it is
                // overwritten below, so it trails the current location by one event.
                this.Editor.SequencerArguments.DeltaPositionX = this.Editor.SequencerArguments.PositionX - this.mStartX;
                this.Editor.SequencerArguments.DeltaPositionY = this.Editor.SequencerArguments.PositionY - this.mStartY;
                this.Editor.SequencerArguments.PositionX = location.X;
                this.Editor.SequencerArguments.PositionY = location.Y;
                this.Editor.SequencerArguments.MouseButton = location.MouseButton;

                if (this.Tool == ToolButton.None && (!this.mCycleStartStopTouch))
                {
                    this.Editor.SequencerArguments.MouseButton = MouseButton.Right;
                }
                // Drops selected references whose pattern is gone before the editor acts on the
                // move.
                this.UnselectInvalidReferences();

                this.Editor.MouseMove(this.Tool, this.Editor.SequencerArguments);
            }
        }

        // Removes selected references whose pattern no longer exists.
        private void UnselectInvalidReferences()
        {
            bool okSelected = false;
            // Walks backwards because RemoveSelect shrinks SelectedObjects; a forward walk would
            // skip the entry after each removal.
            for (int index = this.Editor.SelectorHandler.SelectedObjects.Count - 1; index >= 0; index--)
            {
                Reference reference = this.Editor.SelectorHandler.SelectedObjects[index];

                if (reference.ReferencedToPattern == null)
                {
                    this.Editor.SelectorHandler.RemoveSelect(reference);
                    okSelected = true;
                }
            }
            // The editor follow-up calls run only when at least one reference was unselected.
            if (okSelected)
            {
                this.Editor.CommingTransformingSequenceObjects();
                this.Editor.DetachHoldingQuenceObject();
                this.Editor.SelectorHandler.Update();
            }
        }

        public override void OnMouseUp(ref TouchLocation location, int id, int touchCount)
        {
            if (id == 0)
            {
                // Clearing the flag here lets MouseHover and the playback camera follow in
                // RenderTimelines work again.
                this.IsMouseDown = false;
                this.Editor.SequencerArguments.DeltaPositionX = this.Editor.SequencerArguments.PositionX - this.mStartX;
                this.Editor.SequencerArguments.DeltaPositionY = this.Editor.SequencerArguments.PositionY - this.mStartY;
                this.Editor.SequencerArguments.PositionX = location.X;
                this.Editor.SequencerArguments.PositionY = location.Y;
                this.Editor.SequencerArguments.MouseButton = location.MouseButton;
                if (this.Tool == ToolButton.None && (!this.mCycleStartStopTouch))
                {
                    this.Editor.SequencerArguments.MouseButton = MouseButton.Right;
                }
                this.Editor.MouseUp(this.Tool, this.Editor.SequencerArguments);
            }
            // Runs for every id, so any release pulls the camera back into a valid bound.
            this.AnimateToValidCameraBound();
        }


        public override void OnMouseWheel(ref TouchLocation location)
        {
            this.Editor.MouseWheel(ref location);
        }


        //*****************************************************************************
        //*
        //*	Rendering
        //*
        //*****************************************************************************

        /// <summary>Renders everything inside this area. </summary>
        protected override void OnAreaRender()
        {
            this.RenderReferences();
        }

        private void RenderReferences()
        {
            var device = GraphicsHost.GraphicsDevice;

            // Recording rows are drawn before the references, so references overlap them.
            if (HostContext.Application.Core.SoundEngine.IsRecording)
                this.RenderRecordInfo(device);

            ReadOnlyCollection<Reference> references = HostContext.Application.Core.SoundEngine.Sequencer.References;
            // The count is read once, before the loop starts.
            for (int c = references.Count, i = 0; i < c; i++)
            {
                this.RenderReference(references[i]);
            }
        }

        /// <summary>Render timelines in ticks. </summary>
        protected override void RenderTimelines()
        {
            base.RenderTimelines();

            var device = GraphicsHost.GraphicsDevice;
            Vector4 rectangle;

            // area center width top offset
            rectangle = new Vector4();
            // Top strip across the full width whose height is the editor's CycleTouchMarginal.
            rectangle.X2 = device.RenderWidth;
            rectangle.Y2 = this.Editor.CycleTouchMarginal;
            device.Draw(ref rectangle, new Color(40, 123, 123, 123));

            // Move the camera based on playback cursor
            double cursor = HostContext.Application.Core.Time.PpqPosition - HostContext.Application.Core.Time.PpqPosition % HostContext.Application.Core.Time.PpqResolution;

            // The cursor is the playback position rounded down to a whole beat: at PpqResolution
            // 96 and PpqPosition 250 it is 250 - 58 = 192. The camera follows only while playing,
            // not animating and not pressed, and when that beat is off screen it animates to the
            // unrounded position.
            if (this.IsCameraInAnimation == false && this.IsMouseDown == false &&
                HostContext.Application.Core.SoundEngine.IsPlaying == true)
            {
                double placement = this.GetScreenPositionX(cursor);

                if (placement < 0 || placement > device.RenderWidth)
                {
                    this.AnimateCameraPositionTo(HostContext.Application.Core.Time.PpqPosition);
                }
            }

            // Then we render a simple akpha rhythm
            if (this.ShowBeatHighlighter)
            {
                // The highlight spans one beat from the rounded cursor, for example ticks 192 to
                // 288 at resolution 96, over the full area height.
                double beatDistance = HostContext.Application.Core.Time.PpqResolution;
                double start = this.GetScreenPositionX(cursor);
                double end = this.GetScreenPositionX(cursor + beatDistance);
                Color color = new Color(40, 100, 130, 255);

                rectangle.X = start;
                rectangle.X2 = end;
                rectangle.Y = 0;
                rectangle.Y2 = device.RenderHeight;

                device.Draw(ref rectangle, color);
            }
        }

        private void RenderReference(Reference reference)
        {
            var device = GraphicsHost.GraphicsDevice;
            // object is out off current view therefore no reason to render it.
            double x1 = this.GetScreenPositionX(reference.Start);
            // Each check culls a reference wholly off one side; x spans Start to Start +
            // DisplayLength and y spans HeightPosition to HeightPosition + 1, so a reference is
            // one track row tall.
            if (x1 > device.RenderWidth)
                return;

            // object is out off current view therefore no reason to render it.
            double x2 = this.GetScreenPositionX(reference.Start + reference.DisplayLength);
            if (x2 < 0)
                return;

            // object is out off current view therefore no reason to render it.
            double y1 = this.GetScreenPositionY(reference.HeightPosition);
            if (y1 > device.RenderHeight)
                return;

            // object is out off current view therefore no reason to render it.
            double y2 = this.GetScreenPositionY(reference.HeightPosition + 1.0);
            if (y2 < 0)
                return;

            // Only visible references reach the shared drawing routine, which is internal so it
            // can also be called with other bounds.
            this.RenderReferenceVirtual(reference, device, x1, x2, y1, y2);
        }

        /// <summary>Special method to allow rendering area of recording references. </summary>
        internal void RenderReferenceVirtual(Reference reference, IGraphicsDevice device,
                                                 double x1, double x2, double y1, double y2)
        {
            SequenceEngine seq = HostContext.Application.Core.SoundEngine.Sequencer;
            // Set the color
            Color color = new Color(reference.ReferencedToPattern.Color);
            // Selection replaces the pattern color with a fixed one; hovering then brightens
            // whichever color was chosen by 50 per channel, capped at 255.
            if (this.IsObjectSelected(reference))
            {
                color = new Color(255, 255, 90, 90);
            }

            Vector4 rectangle = new Vector4(x1, y1, x2, y2);

            Texture textureBright = Textures.GradientShine;
            Texture textureDark = textureBright;
            Vector4 sourceRectangle = new Vector4(0, 0,
                                                  textureBright.Width, textureBright.Height);
            if (reference == Editor.HoveredNote)
            {
                color.R = (byte)Math.Min(color.R + 50, 255);
                color.G = (byte)Math.Min(color.G + 50, 255);
                color.B = (byte)Math.Min(color.B + 50, 255);
            }

            device.Draw(ref rectangle, color, textureBright, ref sourceRectangle);
            sourceRectangle = new Vector4(0, 0,
                                               textureDark.Width, textureDark.Height);
            device.Draw(ref rectangle, color, textureDark, ref sourceRectangle);

            bool showEvents = true;
            // The header strip scales with ScaleFactor, and events and notes need room for the
            // header plus one note bar: at ScaleFactor 1 the header is 16 and the block needs a
            // height of at least 26. Below 16 the header shrinks to the whole block.
            double screenNoteHeight = 16 * this.ScaleFactor;
            if (rectangle.Height < screenNoteHeight + noteHeight)
            {
                showEvents = false;
                if (rectangle.Height < screenNoteHeight)
                    screenNoteHeight = rectangle.Height;
            }

            // The header is drawn a further 50 per channel brighter than the body.
            color.R = (byte)Math.Min(color.R + 50, 255);
            color.G = (byte)Math.Min(color.G + 50, 255);
            color.B = (byte)Math.Min(color.B + 50, 255);
            Vector4 bounds = new Vector4(x1, y1, x2, y1 + screenNoteHeight);
            sourceRectangle = new Vector4(0, 0,
                                          textureDark.Width, textureDark.Height);
            device.Draw(ref bounds, color, textureBright, ref sourceRectangle);

            // A 6 pixel red strip on the right edge appears only while the length is not
            // auto-justified.
            if (!reference.AutoJustifyLength)
            {
                Color red = color;
                red.R = 255;
                red.G = 0;
                red.B = 0;
                red.A = 150;

                Vector4 resizeCon = rectangle;
                resizeCon.X1 = resizeCon.X2 - 6;
                resizeCon.Width = 6;


                device.Draw(ref resizeCon, red, textureBright, ref sourceRectangle);
            }


            // The body below the header becomes the area for events and notes, and DrawText shifts
            // the label up by the text size so it covers the header.
            rectangle.Y1 += screenNoteHeight;

            if (showEvents)
            {
                this.RenderEvents(device, reference, ref rectangle);
                this.RenderNotes(device, reference, ref rectangle);
            }
            // The pattern name is drawn only above a vertical zoom of 0.25.
            if (this.PinchArea.Scale.Y > 0.25)
            {
                color.R = (byte)Math.Min(color.R + 10, 255);
                color.G = (byte)Math.Min(color.G + 10, 255);
                color.B = (byte)Math.Min(color.B + 10, 255);
                color.A = 200;

                DrawText(device, mLabel, rectangle, reference.ReferencedToPattern.Name, color, screenNoteHeight);
            }

            // Patterns the sequencer holds as permanent get a 2 pixel play line at their play
            // position mapped across the block width.
            if (seq.PermanentPatternContains(reference.ReferencedToPattern))
            {
                Pattern pattern = reference.ReferencedToPattern;
                double playPosition = seq.GetPermanentPatternPlayPosition(pattern);
                double dStart = 0; double dOffset = 0; double dLength = 0;
                pattern.GetPositions(ref dStart, ref dOffset, ref dLength);

                // The play line fades in over the first quarter of the reference
                // and fades out over the last quarter.
                double startX = rectangle.Width / dLength * playPosition;
                double fadeScaler = 1.0 / (rectangle.Width * 0.25) * startX;

                // With width 400 and length 1920, play position 240 gives startX 50 and a scaler
                // of 0.5, alpha 127; position 1800 gives startX 375, past 300, so the scaler
                // becomes 1 - 75 / 100 = 0.25, alpha 63. Negative positions clamp to 0.
                if (fadeScaler > 1.0)
                {
                    fadeScaler = 1.0;
                    if (startX > rectangle.Width * 0.75)
                        fadeScaler = 1.0 - 1.0 / (rectangle.Width * 0.25) * (startX - rectangle.Width * 0.75);
                }
                else if (fadeScaler < 0.0)
                {
                    fadeScaler = 0.0;
                }
                byte alpha = (byte)(255 * fadeScaler);

                Color playLineColor = GlobalColors.TimelinePermanentColor;
                // Idle permanent patterns use a separate color, with the same fade alpha.
                if (seq.IsPermanentPatternIdle(pattern))
                    playLineColor = GlobalColors.TimelinePermanentIdleColor;

                Vector4 playPointPosition = new Vector4(
                    rectangle.X1 + startX, rectangle.Y1,
                    rectangle.X1 + startX + 2, rectangle.Y2);
                playLineColor.A = alpha;
                device.Draw(ref playPointPosition, playLineColor);
            }
        }

        protected override void OnAreaRenderLast()
        {
            var device = GraphicsHost.GraphicsDevice;

            // Profiler panel: each result gets a 128 pixel square starting at (64, 64), and
            // columns advance by width plus offset, 138 pixels.
            int beginX = 64;
            int beginY = 64;
            int width = 128;
            int height = 128;
            int offsetX = 10;

            int indexX = 0;

            // The loop holds the lock on StopWatchResults, so code that takes the same lock to
            // update it waits until drawing finishes.
            lock (ProfilerMeter.StopWatchResults)
            {
                int h = 16;
                foreach (var r in ProfilerMeter.StopWatchResults)
                {
                    double x = beginX + (width + offsetX) * indexX;
                    Vector4 TextRect = new Vector4(x, beginY, x + width, beginY + h);
                    this.DrawText(device, mLabel, TextRect, r.Key, new Color(100, 255, 255, 255), h);
                    double max = Math.Max(r.Value.Result1, r.Value.Result2);
                    // Bars scale so the larger of the two results fills the height: Result1 4 and
                    // Result2 2 give imgH 32, a left blue bar of 128 and a right green bar of 64.
                    double imgH = height / max;
                    Vector4 rect = new Vector4(x, beginY, x + width, beginY + height);
                    GraphicsDeviceHelper.Draw(device, rect, Color.Gray, (Texture)null);

                    rect.Width = width * 0.5;
                    rect.Y1 = rect.Y2 - imgH * r.Value.Result1;
                    GraphicsDeviceHelper.Draw(device, rect, Color.Blue, (Texture)null);

                    rect.X = x + width * 0.5;
                    rect.Width = width * 0.5;
                    rect.Y1 = rect.Y2 - imgH * r.Value.Result2;
                    GraphicsDeviceHelper.Draw(device, rect, Color.Green, (Texture)null);

                    indexX++;
                }
            }
        }

        private void DrawText(IGraphicsDevice device, Label label, Vector4 referenceRectangle, string text, Color textColor, double textSize)
        {
            // The label starts textSize above the rectangle and is that much taller, so text sits
            // just over the given area.
            label.X = referenceRectangle.X;
            label.Y = referenceRectangle.Y - textSize;
            label.Width = referenceRectangle.Width;
            label.Height = referenceRectangle.Height + textSize;
            label.Text = text;
            label.TextSize = textSize;
            label.TextColor = textColor;

            // The parent's section rectangle stays set to the last drawn rectangle after the call.
            Parent panel = this.ScreenParent;
            // we need to set the reference rectangle as area rectangle as well
            panel.SectX = referenceRectangle.X;
            panel.SectY = referenceRectangle.Y;
            panel.SectWidth = referenceRectangle.Width;
            panel.SectHeight = referenceRectangle.Height;
            label.Render(device, this.ScreenParent);
        }

        /// <summary>Render all events in referenced pattern. </summary>
        private void RenderEvents(IGraphicsDevice device, Reference reference, ref Vector4 referenceRectangle)
        {
            // Reused for every segment, so only their fields change inside the loops.
            Vector2 start = Vector2.One;
            Vector2 end = Vector2.One;

            // these loops draws lines and points.
            foreach (Event ev in reference.ReferencedToPattern.Events)
            {
                // Lines join consecutive points, so an event with fewer than two points draws
                // nothing, and circles mark each segment's end, never point 0.
                for (int i = 1; i < ev.Points.Count; i++)
                {
                    EventPoint left = ev.Points[i - 1];
                    EventPoint right = ev.Points[i];
                    // Ticks map linearly across the block: x = width / DisplayLength * tick + X1.
                    start.X = referenceRectangle.Width / reference.DisplayLength * left.Tick + referenceRectangle.X1;
                    end.X = referenceRectangle.Width / reference.DisplayLength * right.Tick + referenceRectangle.X1;

                    // With MaxHeightIndexes 500 this is height * TrackStationIndex / 500 - value *
                    // 0.5 * height + CenterY; for index 0 and height 100, value 1 sits 50 above
                    // the center, the top edge, and value 0 on the center.
                    start.Y = referenceRectangle.Height / MaxHeightIndexes * (reference.TrackStationIndex - left.Value * 0.5 * MaxHeightIndexes) + referenceRectangle.CenterY;
                    end.Y = referenceRectangle.Height / MaxHeightIndexes * (reference.TrackStationIndex - right.Value * 0.5 * MaxHeightIndexes) + referenceRectangle.CenterY;

                    Color color = new Color(reference.ReferencedToPattern.Color);
                    color.A = 255;
                    color.R = (byte)Math.Min(255, (int)color.R + 90);
                    color.G = (byte)Math.Min(255, (int)color.G + 90);
                    color.B = (byte)Math.Min(255, (int)color.B + 90);
                    device.DrawLine(start, end, color);

                    if (i == this.mLastReferenceEventPickIndex)
                        device.DrawCircle(end, TrackAreaHandler.ReferenceEventPointSelected, Color.Red);
                    else device.DrawCircle(end, TrackAreaHandler.ReferenceEventPointNormal, color);
                }
            }

            // This draws the blue point which represents the closest line point
            // when using pen tool.
            if (this.mLastReferenceEventPickIndex == -1 && this.mLastEventClosestLinePointEnabled)
                device.DrawCircle(this.mLastEventClosestLinePoint, TrackAreaHandler.ReferenceEventPointClosesstLine, Color.Blue);
        }

        /// <summary>Render the notes in pattern, scaled between its lowest and highest note key. </summary>
        /// <param name="device">The graphics device to draw sketches with.</param>
        /// <param name="reference">The reference with the pattern containing the notes.</param>
        /// <param name="referenceRectangle">The rectangle dimension of the note placement.</param>
        private void RenderNotes(IGraphicsDevice device, Reference reference, ref Vector4 referenceRectangle)
        {
            // Notes spread vertically between the pattern's lowest and highest key; a zero span
            // becomes 3 so the division below stays defined.
            double startNoteIndex = reference.ReferencedToPattern.MinNoteKey;
            double differenceIndex = reference.ReferencedToPattern.MaxNoteKey - startNoteIndex;
            if (differenceIndex == 0)
                differenceIndex = 3;

            Color color = new Color(reference.ReferencedToPattern.Color);
            color.A = 255;

            // A pattern without sequences draws no notes.
            if (reference.ReferencedToPattern.Sequences is null) return;

            foreach (Sequence sequence in reference.ReferencedToPattern.Sequences)
                foreach (Note note in sequence.Notes)
                {
                    double b = referenceRectangle.Height;

                    // The lowest key lands at the bottom and the highest at the top: with body
                    // height 110, noteHeight 10 and keys 60 to 72, key 60 gives 100, key 66 gives
                    // 50 and key 72 gives 0.
                    double ySeta = b - noteHeight - ((b - noteHeight) / differenceIndex * (note.NoteKey - startNoteIndex));

                    // Start and end are clamped to DisplayLength, so notes past the reference's
                    // length collapse onto its right edge.
                    double s = Math.Min(reference.DisplayLength, note.Start);
                    double e = Math.Min(reference.DisplayLength, note.Start + note.Length);
                    Vector4 noteRectangle = new Vector4(
                        referenceRectangle.Width / reference.DisplayLength * s + referenceRectangle.X1,
                         referenceRectangle.Y1 + ySeta,
                        referenceRectangle.Width / reference.DisplayLength * e + referenceRectangle.X1,
                          referenceRectangle.Y1 + ySeta + noteHeight);

                    device.Draw(ref noteRectangle, color);
                }
        }

        /// <summary>Executed after 'UpdateMouseMoveCursor(TouchLocation)'. I.E last code to be executed. 
        /// Implement this method if you need the actual cursor position in your implementation. </summary>
        protected override void OnUpdatedAfterMouseMove()
        {
            // Keeps the selector handler current after each mouse move the base processes.
            this.Editor.SelectorHandler.Update();
        }

        private void RenderRecordInfo(IGraphicsDevice device)
        {
            // Rows are drawn only while recording is armed and playback is stopped.
            if (!HostContext.Application.Core.SoundEngine.IsPlaying && HostContext.Application.Core.SoundEngine.IsRecording)
            {
                // Each source takes the first empty track row; after each, the search resumes from
                // the next row, and the keyboard row takes the one after the last source.
                short availableIndex = HostContext.Application.Core.SoundEngine.Sequencer.GetFirstEmptyTrackIndex();

                // Text size and offset follow vertical zoom: at the initial Scale.Y of 2 the
                // padding is 52.
                double padding = 26.0 * this.PinchArea.Scale.Y;

                double begin = Math.Max(0, this.GetScreenPositionX(0));
                double end = this.ScreenParent.Width;
                Color white = Color.White;
                white.A = 80;

                foreach (IRecordableSource source in HostContext.Application.Core.SoundEngine.RecordableSources)
                {
                    this.mRecordingStateMarker.X1 = begin;
                    this.mRecordingStateMarker.X2 = end;
                    this.mRecordingStateMarker.Y1 = this.GetScreenPositionY(availableIndex);
                    this.mRecordingStateMarker.Y2 = this.GetScreenPositionY(availableIndex + 1);

                    Vector4 rect = this.mRecordingStateMarker;
                    // Square icon box matching the row height, inset by 2 pixels on each side.
                    rect.Width = rect.Height;
                    rect.X1 += 2;
                    rect.X2 -= 2;
                    rect.Y1 += 2;
                    rect.Y2 -= 2;

                    device.Draw(ref this.mRecordingStateMarker, new Color(100, 100, 127, 180));

                    Vector4 textureRectangle = new Vector4(0, 0, this.mSpeakerTexture.Width, this.mSpeakerTexture.Height);

                    device.Draw(ref rect, white, this.mSpeakerTexture, ref textureRectangle);

                    // The same marker then moves down by padding and right past the icon plus 20
                    // pixels to place the text.
                    this.mRecordingStateMarker.Y += padding;
                    this.mRecordingStateMarker.X1 += rect.Width + 20;

                    // Names the source and the file its recording goes to.
                    string message = "Audio recording '" + source.Name + "' is ready (" + source.RecordInformation.RecordToFile + ")";
                    DrawText(device, mLabel, this.mRecordingStateMarker, message, new Color(100, 255, 255, 255), padding);

                    availableIndex = HostContext.Application.Core.SoundEngine.Sequencer.GetFirstEmptyTrackIndex(++availableIndex);
                }

                // The keyboard row reuses the same layout as the source rows, with a piano icon
                // and the stored message.
                this.mRecordingStateMarker.X1 = begin;
                this.mRecordingStateMarker.X2 = end;
                this.mRecordingStateMarker.Y1 = this.GetScreenPositionY(availableIndex);
                this.mRecordingStateMarker.Y2 = this.GetScreenPositionY(availableIndex + 1);

                // Render the keyboard recording marker with a piano icon
                Vector4 recta = this.mRecordingStateMarker;
                recta.Width = recta.Height;
                recta.X1 += 2;
                recta.X2 -= 2;
                recta.Y1 += 2;
                recta.Y2 -= 2;
                device.Draw(ref this.mRecordingStateMarker, new Color(100, 255, 127, 80));

                Vector4 textureRect = new Vector4(0, 0, this.mSpeakerTexture.Width, this.mSpeakerTexture.Height);
                device.Draw(ref recta, white, this.mPianoTexture, ref textureRect);

                this.mRecordingStateMarker.Y += padding;
                this.mRecordingStateMarker.X1 += recta.Width + 20;

                DrawText(device, mLabel, this.mRecordingStateMarker, this.mRecordingStateMessage, new Color(100, 255, 255, 255), padding);
            }
        }
        internal void SetAutoStartStopCycling(bool autoCycle)
        {
            // Forwards to the editor stored by OnCreateEditorInstance, so it needs that editor to
            // exist.
            this.mEditor.SetAutoStartStopCycling(autoCycle);
        }

        internal void RefreshRecordGraphics()
        {
            // Sets the text shown in the keyboard recording row; until this runs that row's text
            // is unset.
            this.mRecordingStateMessage = "Will record keyboard events to current selected Track i a new Pattern here\nor Audio if mixerchannel is i\nrecord-mode.";
        }
    }
}
