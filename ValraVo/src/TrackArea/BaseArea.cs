/*
 * Turns mouse input on a track area into edits of its sequence objects: picking, creating with the
 * pen, dragging or resizing through undoable transform commands, erasing, and rubber-band
 * selection. BaseSequencerEditor routes each MouseDown, MouseMove and MouseUp by tool, and the
 * state recorded on press (start positions, pick result, picked reference, object being created)
 * is read by the later moves and the release. SelectorHandler keeps the selected list, draws the
 * Selector as the screen bounding box of the visible selection, and keeps the area's per-object
 * selected flags in step with that list. Initialize must run before input arrives, because it
 * stores the undo manager that commits transforms. Textures builds one 64 by 64 gradient texture
 * the first time the class is used.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.SequenceContent;
using ValraVo.TrackArea.Events;
using ValraVo.Sequencer;
using SharpDepend.Datatypes;
using SharpDepend;
using static SharpDepend.Manager;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.Commands;

namespace ValraVo.TrackArea
{
    /// <summary>
    /// Shared editor for sequencer tracks. Subclasses supply object creation, removal, cloning and
    /// the transform command; this class decides from the tool, the pick result and the keys held
    /// which of these runs.
    /// </summary>
    public abstract class BaseSequencerEditor<TTrackArgs, TSequenceType, TSequenceState> : ISquencerEditor<TTrackArgs, TSequenceType>
        where TTrackArgs : BaseAreaArgs, new()
        where TSequenceType : class, ITransformSequenceObject
        where TSequenceState : struct, ISequenceState
    {
        /// <summary>
        /// Area that maps between screen and track coordinates and owns the pinch area, the
        /// snapping and the object list.
        /// </summary>
        AreaHandler<TTrackArgs, TSequenceType, TSequenceState> mBaseArea;
        /// <summary>
        /// Screen press point when a new object is being created, or the picked object's screen
        /// start after NowPickedReference; MouseMove adds the drag delta to it.
        /// </summary>
        double mStartX, mStartY;
        double mNoteWidth;
        /// <summary>
        /// Object created by the pen on press whose start and height follow the pointer until
        /// release, when the field is cleared.
        /// </summary>
        TSequenceType mNewCreatedvirtualNote;
        List<TSequenceType> mNewCreatedvirtualNotesBushed = new List<TSequenceType>();
        /// <summary>
        /// mNoteHeight and mBrushedNoteKey are declared but not read by any code here.
        /// </summary>
        byte mBrushedNoteKey;
        double mNoteHeight;
        /// <summary>
        /// True from a press that starts a rubber-band selection until the release that applies it.
        /// </summary>
        bool mSelectorDrawing;
        /// <summary>
        /// Rectangle of the rubber band: X1/Y1 are set on press, X2/Y2 on each move and on release.
        /// </summary>
        SharpDepend.Datatypes.Vector4 mDrawSeletorTransform;
        /// <summary>
        /// How the press hit the picked object (None, Left edge, Middle, Right edge); it chooses
        /// between move, left resize and right resize during the drag.
        /// </summary>
        SequenceObjectPickResult mPickResult;
        Vector2 mMovePosition;
        /// <summary>
        /// Track position of the press; each move passes the difference from this point, not from
        /// the previous move, to the transform command.
        /// </summary>
        double mTrackXStart, mTrackYStart;
        /// <summary>
        /// Only its Reference is used here: set on pen press and checked on brush release.
        /// </summary>
        private HoveredInfo<TSequenceType> mMovingObject = new HoveredInfo<TSequenceType>();
        /// <summary>
        /// Object pressed with the pen; it stays set through the drag and is cleared on release or
        /// when a transform is committed.
        /// </summary>
        TSequenceType mReadyPickedReference;
        /// <summary>
        /// Transform command of the current drag; built on the first move past the threshold,
        /// dropped when invalid, committed on release.
        /// </summary>
        BaseTransformCommand<TSequenceType, TSequenceState> mOngoingNoteTransforming;
        UndoRedoManager mUndoRedoManager;
        bool mAutoSnapToGrid;

        protected abstract void OnInitialized();
        protected abstract ValraVo.Commands.BuiltInCommands.BaseTransformCommand<TSequenceType, TSequenceState> OnCreatedTransforCommandObject(IEnumerable<TSequenceType> objects);
        protected abstract IEnumerable<TSequenceType> OnCloned(IEnumerable<TSequenceType> objects);

        protected abstract TSequenceType OnCreatedObject(double x, double y);
        protected abstract void OnRemovedObject(TSequenceType obj);

        public double LastNoteLength;
        public bool UseNoYSnap { get; set; }
        public bool MobileOptimisedControls { get; set; }
        public SelectorHandler<TSequenceType> SelectorHandler { get; private set; }
        protected IValraVoApplication Application { get; private set; }
        protected TSequenceType LastHoveredSequenceObject { get; set; }
        public TTrackArgs SequencerArguments { get; set; }
        public double CycleTouchMarginal { get; set; }
        /// <summary>
        /// Setting a new value forwards it to the host instrument roll interface; setting the same
        /// value again does nothing.
        /// </summary>
        public bool AutoSnapToGrid
        {
            get { return mAutoSnapToGrid; }
            set
            {
                if (mAutoSnapToGrid != value)
                {
                    mAutoSnapToGrid = value;
                    mBaseArea.HostContext.Application.Core.ZSController.HostApplication.InstrumentRollInterface.OnAutoSnapToGridChanged(value);
                }
            }
        }

        public TSequenceType HoveredNote
        {
            get { return LastHoveredSequenceObject; }
        }
        
        /// <summary>
        /// The area's Selector is shared with the SelectorHandler made here, and fresh default
        /// track arguments are created.
        /// </summary>
        public BaseSequencerEditor(AreaHandler<TTrackArgs, TSequenceType, TSequenceState> baseArea, double sequenceObjectHeight)
        {
            mBaseArea = baseArea;
            this.SelectorHandler = new SelectorHandler<TSequenceType>(baseArea);
            this.SequencerArguments = new TTrackArgs();
        }

        /// <summary>
        /// Must run before any mouse handler, since committing a drag goes through the undo manager
        /// stored here.
        /// </summary>
        public void Initialize(IValraVoApplication application, UndoRedoManager undoRedoManager)
        {
            this.Application = application;

            this.mUndoRedoManager = undoRedoManager;
            // Undo and redo may move or delete objects, so the selector rectangle and selection
            // flags are rebuilt after either.
            mUndoRedoManager.OnUndo += UndoRedo_OnUndoRedo;
            mUndoRedoManager.OnRedo += UndoRedo_OnUndoRedo;

            // Touch margin scales with the display, e.g. a DPI scale of 2 gives 64.
            this.CycleTouchMarginal = 32 * Application.GetDPIScale();

            this.OnInitialized();
        }
        void UndoRedo_OnUndoRedo(ICommand command)
        {
            this.SelectorHandler.Update();
        }

        /// <summary>
        /// Sets the hovered object and chooses a cursor from the pick result: both edges give
        /// left-right arrows and the middle a four-way arrow; hoveredInfo is always null here.
        /// </summary>
        public virtual MouseCursor MouseHover(double x, double y, out HoveredInfo<TSequenceType> hoveredInfo)
        {
            SequenceObjectPickResult result;
            LastHoveredSequenceObject = (TSequenceType)this.SelectorHandler.PickObject(x, y, out result);
            hoveredInfo = null;
            switch (result)
            {
                case SequenceObjectPickResult.None:
                    return MouseCursor.Normal;
                case SequenceObjectPickResult.Left:
                    return MouseCursor.ArrowLeftRight;
                case SequenceObjectPickResult.Middle:
                    return MouseCursor.ArrowAll;
                case SequenceObjectPickResult.Right:
                    return MouseCursor.ArrowLeftRight;
                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Records the press state that MouseMove and MouseUp rely on. The right button only
        /// prepares panning; other buttons act by tool.
        /// </summary>
        public virtual void MouseDown(ToolButton tool, TTrackArgs args)
        {
            if (args.MouseButton == MouseButton.Right)
            {
                // Right button makes the pinch area movable and stores its position, then returns
                // before any picking, so none of the editing state below changes.
                this.mBaseArea.PinchArea.Movable = true;
                this.mMovePosition.X = this.mBaseArea.PinchArea.Position.X;
                this.mMovePosition.Y = this.mBaseArea.PinchArea.Position.Y;
                return;
            }
            this.mBaseArea.PinchArea.Movable = false;

            // Unsnapped track position of the press, the origin for the deltas that MouseMove
            // later hands to the transform command.
            this.mTrackXStart = mBaseArea.GetTrackPositionX(args.PositionX, false);
            this.mTrackYStart = mBaseArea.GetTrackPositionY(args.PositionY);

            TSequenceType pickedObject = (TSequenceType)this.SelectorHandler.PickObject(args.PositionX, args.PositionY, out mPickResult);

            switch (tool)
            {
                case ToolButton.Selector:
                    {
                        this.mSelectorDrawing = true;
                        this.mDrawSeletorTransform.X1 = args.PositionX;
                        this.mDrawSeletorTransform.Y1 = args.PositionY;

                        this.SelectorHandler.IsDrawing = true;
                    }
                    break;
                case ToolButton.Pen:
                    {
                        // The pen also drives screen movement; MouseMove and MouseUp continue and
                        // end it.
                        this.mBaseArea.BeginProcessScreenMovement(args);

                        mMovingObject.Reference = pickedObject;
                        if (pickedObject != null)
                        {
                            // Pressing an existing object does not change the selection yet;
                            // MouseMove (after a drag) or MouseUp (on a plain click) does.
                            this.mReadyPickedReference = pickedObject;
                            this.OnPickedSequeneObject(pickedObject);
                        }
                        else
                        {
                            // Holding V on empty space starts a rubber-band selection instead of
                            // creating an object.
                            if (KeyboardManager.IsKeyDown(Key.V))
                            {
                                this.mSelectorDrawing = true;
                                this.mDrawSeletorTransform.X1 = args.PositionX;
                                this.mDrawSeletorTransform.Y1 = args.PositionY;

                                this.SelectorHandler.IsDrawing = true;
                            }
                            else
                            {
                                this.SelectorHandler.ClearSelection();
                                mStartX = args.PositionX;
                                mStartY = args.PositionY;
                                // Snapped X for the new object. The Y gets +1 when heights are
                                // reversed, so the row under the pointer is kept after the cast
                                // below.
                                double noteStart = this.mBaseArea.GetTrackPositionX(mStartX, true);
                                double heightPosition = this.mBaseArea.GetTrackPositionY(mStartY) + GetOneIfReverseHeight();
                                if (UseNoYSnap)
                                {
                                    // Unsnapped heights keep the fraction and subtract 1; e.g.
                                    // track Y 5.7 becomes 4.7 when not reversed and 5.7 when
                                    // reversed, then clamped into range.
                                    double temp = this.mBaseArea.GetInRangeY(heightPosition - 1);
                                    var note = this.OnCreatedObject(noteStart, temp);
                                    this.mNewCreatedvirtualNote = note;
                                }
                                else
                                {
                                    // Snapped heights truncate toward zero, e.g. 5.7 becomes row 5
                                    // (row 6 when reversed, from 6.7), then clamped into range, as
                                    // the start also is.
                                    int temp = (int)heightPosition;
                                    temp = (int)this.mBaseArea.GetInRangeY(temp);
                                    var nota = this.OnCreatedObject(this.mBaseArea.GetInRangeX(noteStart), temp);
                                    this.mNewCreatedvirtualNote = nota;
                                }
                            }
                        }
                    }
                    break;
                case ToolButton.Erase:
                    {
                        if (pickedObject != null)
                        {
                            // Subclass removes the object; it is then dropped from the selection
                            // so no removed object stays selected, and the rectangle is rebuilt.
                            OnRemovedObject(pickedObject);

                            if (this.SelectorHandler.IsSelected(pickedObject))
                                this.SelectorHandler.RemoveSelect(pickedObject);

                            this.SelectorHandler.Update();
                        }
                    }break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hook called on pen press over an existing object; does nothing by default.
        /// </summary>
        protected virtual void OnPickedSequeneObject(TSequenceType sequenceObject) { }

        /// <summary>
        /// Continues what MouseDown began: grows the rubber band, drags or resizes the picked
        /// objects, or moves the object being created.
        /// </summary>
        public virtual void MouseMove(ToolButton tool, TTrackArgs args)
        {
            // While the right button is held only the selector is refreshed, so panning leaves the
            // selection box matching the view.
            if (args.MouseButton == MouseButton.Right)
            {
                this.SelectorHandler.Update();
                return;
            }

            switch (tool)
            {
                case ToolButton.Selector:
                    if (mSelectorDrawing)
                    {
                        mDrawSeletorTransform.X2 = args.PositionX;
                        mDrawSeletorTransform.Y2 = args.PositionY;
                        this.SelectorHandler.Transform = mDrawSeletorTransform;
                    }
                    break;
                case ToolButton.Pen:
                    {
                        if (mSelectorDrawing)
                        {
                            mDrawSeletorTransform.X2 = args.PositionX;
                            mDrawSeletorTransform.Y2 = args.PositionY;
                            this.SelectorHandler.Transform = mDrawSeletorTransform;
                        }
                        else
                            if (this.mReadyPickedReference != null)
                            {

                                // Nothing transforms until the pointer has moved more than 5 in X
                                // or Y, so a small wobble during a click does not move the object.
                                if (this.mReadyPickedReference != null
                                    && ((Math.Abs(args.DeltaPositionX) > 5) || Math.Abs(args.DeltaPositionY) > 5)
                                    )
                                {
                                    var selectedSequenceObject = this.mReadyPickedReference;

                                    // Dragging an unselected object first selects it by the same
                                    // rules as a click.
                                    if (!SelectorHandler.IsSelected(selectedSequenceObject))
                                        NowPickedReference(selectedSequenceObject as TSequenceType);

                                    // The command is built once per drag, over the selection as it
                                    // stands at that moment.
                                    if (mOngoingNoteTransforming == null)
                                    {
                                        NowPerformReferenceSelectionTransform(this.SequencerArguments);

                                        if (mAutoSnapToGrid)
                                        {
                                            // With auto snap, a right-edge drag first snaps the
                                            // object's end, e.g. start 1.0 and display length 2.3
                                            // end at 3.3; if Snap returns 3.5 the length offset is
                                            // 0.2. Any other pick snaps the start instead.
                                            if (mPickResult == SequenceObjectPickResult.Right)
                                            {
                                                if (mAutoSnapToGrid)
                                                {
                                                    double end = selectedSequenceObject.Start + selectedSequenceObject.DisplayLength;
                                                    double snappedEnd = (this.mBaseArea.Snap(selectedSequenceObject.Start + selectedSequenceObject.DisplayLength) - end);
                                                    mOngoingNoteTransforming.SetOffsetLength(snappedEnd);
                                                }
                                            }
                                            else
                                            {
                                                mOngoingNoteTransforming.SetStart(mBaseArea.Snap(selectedSequenceObject.Start), selectedSequenceObject);
                                            }
                                        }
                                    }
                                    if (mOngoingNoteTransforming != null)
                                    {
                                        // An invalid command is dropped here, so MouseUp has
                                        // nothing to commit for this drag.
                                        if (!mOngoingNoteTransforming.IsValid)
                                        {
                                            mOngoingNoteTransforming = null;
                                        }
                                        else
                                        {
                                            // Middle moves in X (snapped) and Y (raw); Left and
                                            // Right resize only, each using the total offset since
                                            // the press.
                                            if (mPickResult == SequenceObjectPickResult.Middle)
                                                mOngoingNoteTransforming.DeltaMove(mBaseArea.Snap(this.mBaseArea.GetTrackPositionX(args.PositionX, false) - this.mTrackXStart),
                                                    this.mBaseArea.GetTrackPositionY(args.PositionY) - this.mTrackYStart);
                                            else if (mPickResult == SequenceObjectPickResult.Left)
                                                mOngoingNoteTransforming.DeltaMoveLeft(mBaseArea.Snap(this.mBaseArea.GetTrackPositionX(args.PositionX, false) - this.mTrackXStart));
                                            else if (mPickResult == SequenceObjectPickResult.Right)
                                                mOngoingNoteTransforming.DeltaMoveRight(mBaseArea.Snap(this.mBaseArea.GetTrackPositionX(args.PositionX, false) - this.mTrackXStart));

                                            this.LastNoteLength = selectedSequenceObject.Length;
                                        }

                                        this.SelectorHandler.Update();
                                    }
                                }

                            }
                            else
                                if (mNewCreatedvirtualNote != null)
                                {
                                    // The drag delta is added to the press point, so it is taken
                                    // as the offset since the press, not since the last move.
                                    double param = this.mStartX + args.DeltaPositionX;
                                    double param2 = this.mStartY + args.DeltaPositionY;
                                    mNewCreatedvirtualNote.Start = this.mBaseArea.GetTrackPositionX(param, true);
                                    if (UseNoYSnap)
                                    {
                                        // Same height rule as on press: unsnapped keeps the
                                        // fraction minus 1, snapped truncates to a row, both
                                        // clamped into range.
                                        double temp = this.mBaseArea.GetTrackPositionY(param2) + GetOneIfReverseHeight() - 1;
                                        temp = this.mBaseArea.GetInRangeY(temp);
                                        mNewCreatedvirtualNote.HeightPosition = temp;
                                    }
                                    else
                                    {
                                        int heightPosition = (int)this.mBaseArea.GetTrackPositionY(param2) + GetOneIfReverseHeight();
                                        heightPosition = (int)this.mBaseArea.GetInRangeY(heightPosition);
                                        mNewCreatedvirtualNote.HeightPosition = heightPosition;
                                    }
                                }
                    }
                    break;
                default:
                    break;
            }

            // Runs for every tool and button except the right, which returned earlier.
            this.mBaseArea.ProcessScreenMovement(args);
            this.SelectorHandler.Update();
        }

        /// <summary>
        /// Offset of 1 added to heights when the area's height axis is reversed, 0 otherwise.
        /// </summary>
        int GetOneIfReverseHeight()
        {
            return mBaseArea.ReverseHeight ? 1 : 0;
        }

        /// <summary>
        /// Ends screen movement even for the right button, then commits any drag and completes the
        /// tool's gesture.
        /// </summary>
        public virtual void MouseUp(ToolButton tool, TTrackArgs args)
        {
            this.mBaseArea.EndProcessScreenMovement(args);
            bool ongoingNoteTransformingFinished = false;

            if (args.MouseButton == MouseButton.Right)
            {
                return;
            }
            this.SelectorHandler.IsDrawing = false;
            if (mOngoingNoteTransforming != null)
            {
                // The drag is committed before the tool switch; committing also clears the picked
                // reference, so the pen branch below no longer sees it.
                CommingTransformingSequenceObjects();
                ongoingNoteTransformingFinished = true;
            }

            switch (tool)
            {
                case ToolButton.Selector:
                    if (this.mSelectorDrawing)
                    {
                        mDrawSeletorTransform.X2 = args.PositionX;
                        mDrawSeletorTransform.Y2 = args.PositionY;
                        this.SelectorHandler.Transform = mDrawSeletorTransform;
                        // Objects fully inside the rubber band are added to the current selection,
                        // not put in place of it.
                        this.SelectorHandler.ProcessSelection(true);
                        this.mSelectorDrawing = false;
                    }
                    break;
                case ToolButton.Pen:
                    {
                        if (this.mSelectorDrawing)
                        {
                            mDrawSeletorTransform.X2 = args.PositionX;
                            mDrawSeletorTransform.Y2 = args.PositionY;
                            this.SelectorHandler.Transform = mDrawSeletorTransform;
                            this.SelectorHandler.ProcessSelection(true);
                            this.mSelectorDrawing = false;
                        }
                        else if (this.mReadyPickedReference != null)
                        {
                            // Reached only by a press on an object released with no transform
                            // committed, i.e. a click, which selects it now.
                            if (!ongoingNoteTransformingFinished)
                            {
                                NowPickedReference(mReadyPickedReference as TSequenceType);
                            }
                            DetachHoldingQuenceObject();
                        }
                        else
                            this.mNewCreatedvirtualNote = default(TSequenceType);
                    }
                    break;

                case ToolButton.Erase:
                    break;
                case ToolButton.Brush:
                    {
                        // The brushed list is cleared only when the pen press found no object.
                        if (this.mMovingObject.Reference == null)
                            this.mNewCreatedvirtualNotesBushed.Clear();
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Ends the transform, hands it to the undo manager to record and run, then forgets both
        /// the command and the picked reference.
        /// </summary>
        public void CommingTransformingSequenceObjects()
        {
            if (mOngoingNoteTransforming != null)
            {
                mOngoingNoteTransforming.FinishTransform();
                mUndoRedoManager.AddAndRunCommand(mOngoingNoteTransforming);

                mOngoingNoteTransforming = null;
                DetachHoldingQuenceObject();
            }

        }
        /// <summary>
        /// Clears the pressed object, so following moves no longer drag it.
        /// </summary>
        public void DetachHoldingQuenceObject()
        {
            mReadyPickedReference = default(TSequenceType);
        }

        /// <summary>
        /// Wheel input only refreshes the selector; scrolling or zooming is left to other handlers.
        /// </summary>
        public void MouseWheel(ref TouchLocation location)
        {
            this.SelectorHandler.Update();
        }

        /// <summary>
        /// Stores the object's screen start and last length, then selects it: on mobile a click
        /// toggles it; otherwise V adds it and no key replaces the selection with it.
        /// </summary>
        private void NowPickedReference(TSequenceType note)
        {
            mStartX = mBaseArea.GetScreenPositionX(note.Start);
            mStartY = mBaseArea.GetScreenPositionY(note.HeightPosition);
            // The length is passed through the position conversion, not a width conversion.
            mNoteWidth = mBaseArea.GetScreenPositionX(note.Length);
            LastNoteLength = note.Length;


            if (MobileOptimisedControls)
            {
                if (this.SelectorHandler.IsSelected(note))
                {
                    this.SelectorHandler.RemoveSelect(note);
                }
                else
                {
                    this.SelectorHandler.AddSelect(note);
                }

            }
            else
            {
                if (KeyboardManager.IsKeyDown(Key.V))
                {
                    this.SelectorHandler.AddSelect(note);
                }
                else
                {
                    this.SelectorHandler.SetSelect(note);
                }
            }
        }

        /// <summary>
        /// Builds the transform command for the drag. With X held, the selection is first cloned,
        /// the clones are selected and the first clone becomes the dragged reference, so the
        /// originals stay put.
        /// </summary>
        private void NowPerformReferenceSelectionTransform(BaseAreaArgs args)
        {
            if (KeyboardManager.IsKeyDown(Key.X))
            {
                var cloned = OnCloned(SelectorHandler.SelectedObjects);
                SelectorHandler.SetSelect(cloned);
                // Needs the clone call to return at least one object, or indexing the first item
                // throws.
                mReadyPickedReference = SelectorHandler.SelectedObjects[0];
            }

            this.mOngoingNoteTransforming = OnCreatedTransforCommandObject(SelectorHandler.SelectedObjects);
        }

        /// <summary>
        /// Reports only the pick result; hoveredInfo is always null here.
        /// </summary>
        public virtual void PickObject(double screenX, double screenY, out SequenceObjectPickResult result, out HoveredInfo<TSequenceType> hoveredInfo)
        {
            SelectorHandler.PickObject(screenX, screenY, out result);
            hoveredInfo = null;
        }
    }

    /// <summary>
    /// Holds the selected objects in order and keeps both the Selector's rectangle and the area's
    /// per-object selected flags matching that list.
    /// </summary>
    public class SelectorHandler<TSquenceObject> where TSquenceObject : ITransformSequenceObject
    {
        System.Collections.Generic.List<TSquenceObject> mSequenceObjects;
        /// <summary>
        /// Read-only view over the same list, so callers see changes without copying and cannot
        /// change it.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<TSquenceObject> mSequenceObjectsReadOnly;
        internal bool ReverseHeight { get; set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<TSquenceObject> SelectedObjects
        {
            get { return mSequenceObjectsReadOnly; }
        }

        public ISelector Selector { get; private set; }
        public IBaseAreaInterface BaseArea { get; private set; }
        public bool IsDrawing { get; set; }

        List<ITransformSequenceObject> mTemp = new List<ITransformSequenceObject>();
        /// <summary>
        /// Width in screen units of the edge zones used when CatchLeftOrRightToDrag is on.
        /// </summary>
        public int TransformObjectPickMarginal = 10;

        public Vector4 Transform
        {
            get { return Selector.Transform; }
            // The value is passed through SwapNegativeDimensions before it reaches the Selector,
            // because a drag may end above or left of where it began.
            set
            {
                value.SwapNegativeDimensions();
                Selector.Transform = value;
            }
        }
        public bool CatchLeftOrRightToDrag { get; set; }

        public SelectorHandler(IBaseAreaInterface baseArea)
        {
            this.Selector = baseArea.Selector;
            this.BaseArea = baseArea;
            mSequenceObjects = new System.Collections.Generic.List<TSquenceObject>(32);
            mSequenceObjectsReadOnly = new System.Collections.ObjectModel.ReadOnlyCollection<TSquenceObject>(mSequenceObjects);
        }

        /// <summary>
        /// Converts the screen point to track space and returns the first hit scanning from the
        /// last object back to index 0, so later objects win where they overlap. With reversed
        /// height the box reaches down from HeightPosition, otherwise up from it; edges count as
        /// inside.
        /// </summary>
        public ITransformSequenceObject PickObject(double screenX, double screenY)
        {

            for (int i = BaseArea.SequencerObjectCount() - 1; i >= 0; i--)
            {
                ITransformSequenceObject current = BaseArea.GetSequencerObject(i);
                double x = BaseArea.GetTrackPositionX(screenX, false);
                double y = BaseArea.GetTrackPositionY(screenY);
                if (ReverseHeight)
                {
                    if (x >= current.Start && x <= current.Start + current.DisplayLength && y >= current.HeightPosition - current.DisplayHeight && y <= current.HeightPosition)
                        return current;
                }
                else
                {
                    if (x >= current.Start && x <= current.Start + current.DisplayLength && y >= current.HeightPosition && y <= current.HeightPosition + current.DisplayHeight)
                        return current;
                }
            }

            return null;
        }

        /// <summary>
        /// With edge catching on, a hit is split into zones of TransformObjectPickMarginal. E.g. a
        /// 40-wide object keeps margin 10, while a 12-wide one is under 20, so margin becomes
        /// max(0, 6 - 2) = 4. The right zone is tested first, and without edge catching every hit
        /// is Middle.
        /// </summary>
        public ISequenceObject PickObject(double x, double y, out SequenceObjectPickResult result)
        {
            var transform = PickObject(x, y);
            if (transform != null)
            {
                var xStart = this.BaseArea.GetScreenPositionX(transform.Start);
                var xEnd = this.BaseArea.GetScreenPositionX(transform.Start + transform.DisplayLength);

                if (this.CatchLeftOrRightToDrag)
                {
                    double margin = this.TransformObjectPickMarginal;
                    if (xEnd - xStart < margin * 2)
                        margin = Math.Max(0, (xEnd - xStart) * 0.5 - 2);

                    if (x > xEnd - margin)
                        result = SequenceObjectPickResult.Right;
                    else if (x < xStart + margin)
                        result = SequenceObjectPickResult.Left;
                    else
                        result = SequenceObjectPickResult.Middle;
                }
                else
                    result = SequenceObjectPickResult.Middle;
            }
            else
                result = SequenceObjectPickResult.None;
            return transform;
        }

        /// <summary>
        /// Clears area flags and the list, then rebuilds the selector, which hides when not
        /// drawing.
        /// </summary>
        public void ClearSelection()
        {
            this.InternalClear();
            this.Update();
        }
        public bool IsSelected(TSquenceObject sequenceObject)
        {
            if (sequenceObject == null)
                throw new ArgumentNullException("sequenceObject");

            return this.mSequenceObjects.Contains(sequenceObject);
        }

        /// <summary>
        /// Replaces the whole selection with one object; the area flag is set by the Update inside
        /// AddSelect.
        /// </summary>
        public void SetSelect(TSquenceObject sequenceObject)
        {
            if (sequenceObject == null)
                throw new ArgumentNullException("sequenceObject");

            this.InternalClear();
            this.AddSelect(sequenceObject);
        }
        /// <summary>
        /// Every item is checked before the clear, so a null item throws and leaves the old
        /// selection unchanged.
        /// </summary>
        public void SetSelect(IEnumerable<TSquenceObject> sequenceObjects)
        {
            if (sequenceObjects == null)
                throw new ArgumentNullException("sequenceObjects");

            foreach (var item in sequenceObjects)
                if (item == null)
                    throw new ArgumentNullException("sequenceObjects", "Item contains null value.");

            this.InternalClear();
            this.AddSelect(sequenceObjects);
        }

        /// <summary>
        /// A second add of the same object is skipped, and Update then runs only when the list
        /// changed.
        /// </summary>
        public void AddSelect(TSquenceObject sequenceObject)
        {
            if (sequenceObject == null)
                throw new ArgumentNullException("sequenceObject");

            if (!this.mSequenceObjects.Contains(sequenceObject))
            {
                mSequenceObjects.Add(sequenceObject);
                Update();
            }
        }

        /// <summary>
        /// Items are appended as given, without the Contains check the single overload makes.
        /// </summary>
        public void AddSelect(IEnumerable<TSquenceObject> sequenceObjects)
        {
            if (sequenceObjects == null)
                throw new ArgumentNullException("sequenceObjects");

            foreach (var item in sequenceObjects)
                if (item == null)
                    throw new ArgumentNullException("sequenceObjects", "Item contains null value.");

            this.mSequenceObjects.AddRange(sequenceObjects);
            Update();
        }

        /// <summary>
        /// Only the list changes here; the area flag of the removed object is cleared by the last
        /// loop in Update.
        /// </summary>
        public void RemoveSelect(TSquenceObject sequenceObject)
        {
            if (sequenceObject == null)
                throw new ArgumentNullException("sequenceObject");

            this.mSequenceObjects.Remove(sequenceObject);
            Update();
        }

        public void RemoveSelect(IEnumerable<TSquenceObject> sequenceObjects)
        {
            if (sequenceObjects == null)
                throw new ArgumentNullException("sequenceObjects");

            foreach (var item in sequenceObjects)
                if (item == null)
                    throw new ArgumentNullException("sequenceObjects", "Item contains null value.");

            foreach (var item in sequenceObjects)
            {
                this.mSequenceObjects.Remove(item);
                BaseArea.DeselectObject(item);
            }

            Update();
        }

        /// <summary>
        /// Clears the area's selected flag of each listed object before emptying the list; Update
        /// is left to the caller.
        /// </summary>
        void InternalClear()
        {
            if (mSequenceObjects.Count > 0)
            {
                for (int i = mSequenceObjects.Count - 1; i >= 0; i--)
                {
                    BaseArea.DeselectObject(mSequenceObjects[i]);
                }
            }
            this.mSequenceObjects.Clear();
        }
        /// <summary>
        /// Rebuilds selector state from the list. The box starts inverted and takes the min and max
        /// screen edges of each visible selected object; hidden ones get no area flag and leave the
        /// box unchanged.
        /// </summary>
        public void Update()
        {
            Vector4 rectangle = Vector4.MaxRectanlgeInverted;
            // With nothing selected, or while the rubber band is drawn, the selector shows only
            // when drawing and its rectangle is left to the rubber band.
            if (this.mSequenceObjects.Count == 0 | IsDrawing)
            {
                this.Selector.Visible = IsDrawing;
            }
            else
            {
                this.Selector.Visible = true;
                mTemp.Clear();
                for (int i = mSequenceObjects.Count - 1; i >= 0; i--)
                {
                    ISequenceObject sequenceObject = mSequenceObjects[i];
                    var param = (ITransformSequenceObject)sequenceObject;
                    mTemp.Add(param);
                    if (BaseArea.IsSequenceObjectVisible(param) )
                    {
                        if (!BaseArea.IsObjectSelected(param))
                        {
                            BaseArea.SelectObject(param);
                        }
                        double num = BaseArea.GetScreenPositionX(param.Start);
                        double num2 = BaseArea.GetScreenPositionX(param.Start + param.DisplayLength);
                        double num3 = BaseArea.GetScreenPositionY(param.HeightPosition);

                        double value = 0;
                        if (ReverseHeight)
                            value = BaseArea.GetScreenPositionY(param.HeightPosition - param.DisplayHeight);
                        else
                            value = BaseArea.GetScreenPositionY(param.HeightPosition + param.DisplayHeight);

                        if (num < rectangle.X1)
                            rectangle.X1 = num;
                        if (num2 > rectangle.X2)
                            rectangle.X2 = num2;
                        if (num3 < rectangle.Y1)
                            rectangle.Y1 = num3;
                        if (value > rectangle.Y2)
                            rectangle.Y2 = value;
                    }
                }
                rectangle.SwapNegativeDimensions();
                Selector.Transform = rectangle;


            }

            // Clears the area's selected flag on any object no longer in the list, which is how
            // single removals and undo reach the area.
            for (int i = BaseArea.SequencerObjectCount() - 1; i >= 0; i--)
            {
                TSquenceObject sequenceObject = (TSquenceObject)(object)BaseArea.GetSequencerObject(i);
                if (BaseArea.IsObjectSelected((ISequenceObject)sequenceObject) && !this.mSequenceObjects.Contains(sequenceObject))
                {
                    BaseArea.DeselectObject(sequenceObject);
                }
            }
        }

        /// <summary>
        /// Adds each object whose screen box lies fully inside the rectangle and whose area flag is
        /// not yet set; with add false the selection is cleared first.
        /// </summary>
        public void ProcessSelection(bool add)
        {
            if (!add)
            {
                InternalClear();
            }

            SharpDepend.Datatypes.Vector4 rectangle = Transform;
            for (int i = BaseArea.SequencerObjectCount() - 1; i >= 0; i--)
            {
                TSquenceObject sequenceObject = (TSquenceObject)(object)BaseArea.GetSequencerObject(i);
                if (sequenceObject == null)
                    throw new ArgumentNullException("sequenceObject");

                double screenX = BaseArea.GetScreenPositionX(sequenceObject.Start);
                double screenX2 = BaseArea.GetScreenPositionX(sequenceObject.Start + sequenceObject.DisplayLength);
                double screenY1 = 0;
                double screenY2 = 0;

                // With reversed height the box reaches down from HeightPosition, and the two edges
                // are swapped before the containment test.
                if (ReverseHeight)
                {
                    screenY1 = BaseArea.GetScreenPositionY(sequenceObject.HeightPosition - sequenceObject.DisplayHeight);
                    screenY2 = BaseArea.GetScreenPositionY(sequenceObject.HeightPosition);
                    double swap = screenY1;
                    screenY1 = screenY2;
                    screenY2 = swap;
                }
                else
                {
                    screenY1 = BaseArea.GetScreenPositionY(sequenceObject.HeightPosition);
                    screenY2 = BaseArea.GetScreenPositionY(sequenceObject.HeightPosition + sequenceObject.DisplayHeight);
                }

                if (
                    screenX >= rectangle.X1
                    && screenX2 <= rectangle.X2
                    && screenY1 >= rectangle.Y1
                    && screenY2 <= rectangle.Y2
                    && BaseArea.IsObjectSelected(sequenceObject) == false)
                {
                    this.mSequenceObjects.Add(sequenceObject);
                }
            }
            // Sets the area flags of the new items and rebuilds the box; until then they are only
            // in the list.
            Update();
        }
    }

    /// <summary>
    /// Textures built in code, once per process, by the static constructor.
    /// </summary>
    public static class Textures
    {
        public readonly static Texture GradientShine;

        static Textures()
        {
            GradientShine = new Texture(64, 64);
            int[] data = GradientShine.Data;
            for (int x = 0; x < 64; x++)
            {
                for (int y = 0; y < 64; y++)
                {
                    // Stored row-major at y * 64 + x; the first colour component falls from 200 on
                    // row 0 to 137 on row 63 while the other three stay 255, so every column is
                    // the same vertical gradient.
                    data[y * 64 + x] = new Color(200 - y, 255, 255, 255).PacketSigned;
                }
            }
        }
    }
}
