/*
 * Turns pointer input over the track area into edits of references, cycle markers, the play
 * position and pattern event points. PickObject classifies a screen point. Screen y from 0 up to
 * 30 is the strip that yields a cycle marker or the timeline pointer. Elsewhere it finds the
 * reference under the cursor, or one of its pattern's event points, or a spot on the line between
 * two points. MouseHover uses that pick to set highlights and a cursor, and MouseDown stores it in
 * mMovingObject. While that field is non-null, MouseMove drags the picked item itself instead of
 * deferring to the base editor, and MouseUp may then switch the sequencer to automatic cycling.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.SequenceContent;
using SharpDepend;
using static SharpDepend.Manager;
using SharpDepend.Datatypes;
using SharpDepend.Utils;
using ValraVo.TrackArea.Events;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.Misc;
using RaltaTo.Core;

namespace ValraVo.TrackArea
{


    /// <summary>
    /// Specialises the base sequencer editor for Reference objects. Its overrides supply how
    /// references are cloned, created and removed, and how they are wrapped in a transform command.
    /// </summary>
    public class TrackAreaEditor : BaseSequencerEditor<TrackAreaArgs, Reference, SequenceReferenceState>
    {
        TrackAreaHandler mTrackArea;
        /// <summary>
        /// A single instance is reused by every pick. Each HoveredInfo that carries an event point
        /// shares this object, so a later pick overwrites what earlier ones hold.
        /// </summary>
        EventPointInfo mPickedEventPointInfo;
        InterfaceController mZSController;
        List<Reference> mNewCreatedvirtualReferencesBushed;
        double mZReferenceReferenceHeight;
        bool mTouchOptimized;
        bool mMarkToAutoCycle;
        bool mIsAutoCycle;
        /// <summary>
        /// Pick result from the last MouseDown; MouseMove drags an event point only while this is
        /// Point.
        /// </summary>
        SequenceObjectPickResult mPickResult;
        /// <summary>
        /// Hover info captured by MouseDown when the press starts a drag handled here. Null hands
        /// MouseMove over to the base editor.
        /// </summary>
        HoveredInfo<Reference> mMovingObject;

        TransformEventPointCommand mOngoingEventPointTransforming;

        
        /// <summary>
        /// Single-slot array that lets one point be passed to TransformEventPointCommand without
        /// allocating a new array on each press.
        /// </summary>
        EventPoint[] mTransformEventPointPlaceHolder = new EventPoint[1];

        /// <summary>
        /// Detects a second press on the top strip; a double press, like holding V, starts a fresh
        /// cycle at the cursor.
        /// </summary>
        DoubleClickManager mCycleDoubleClick = new DoubleClickManager(400);

        /// <summary>
        /// The point and event being dragged, set by MouseDown in the pen branches. MouseMove
        /// removes the point from this event or restores it.
        /// </summary>
        EventPoint mWorkingEventPoint;

        Event mWorkingEvent;

        /// <summary>
        /// Command that inserted a point on an event line; MouseMove passes it the new position
        /// while dragging.
        /// </summary>
        AddEventPointCommand mNewCreatedEventPoint;

        /// <summary>
        /// Set each time a pen press inserts a point on an event line.
        /// </summary>
        public EventPoint CurrecntlyCreatedEventPoint { get; private set; }

        public bool TouchOptimized
        {
            get
            {
                return mTouchOptimized;
            }
            set
            {
                mTouchOptimized = value;
        
            }
        }

        /// <summary>
        /// When true, PickObject skips event points and event lines and picks only references.
        /// </summary>
        public bool MobileOptimisedControls { get; set; }

        public TrackAreaEditor(TrackAreaHandler trackArea, double referenceHeight) : base(trackArea, referenceHeight)
        {
            mTrackArea = trackArea;
            mZReferenceReferenceHeight = referenceHeight;
            mNewCreatedvirtualReferencesBushed = new List<Reference>(128);
            mPickedEventPointInfo = new EventPointInfo();

        }

        /// <summary>
        /// Caches ZSController and subscribes to pattern removal so that a removed pattern does not
        /// stay selected.
        /// </summary>
        protected override void OnInitialized()
        {
            mZSController = Application.Core.ZSController;
            Application.Core.ZSController.OnPatternRemoved += SolutionFormatManager_OnPatternRemoved;
        }

        /// <summary>
        /// When the selected pattern is removed, the selection falls back to the first pattern in
        /// the sequencer's pattern list.
        /// </summary>
        void SolutionFormatManager_OnPatternRemoved(Pattern removedPattern)
        {
            if (mZSController.SelectedPattern == removedPattern)
            {
                mZSController.SelectedPattern = mTrackArea.HostContext.Application.Core.SoundEngine.Sequencer.Patterns[0];
            }
        }


        /// <summary>
        /// Until loading has finished, returns a normal cursor and an empty hover info. Otherwise
        /// it picks, updates pattern and track highlights, and maps the pick result to a cursor.
        /// </summary>
        public override MouseCursor MouseHover(double x, double y, out HoveredInfo<Reference> hoveredInfo)
        {
            SequenceObjectPickResult result;
            if (mTrackArea.HostContext.Application.Core.LoadingState == LoadingState.Finished)
            {
                PickObject(x, y, out result, out hoveredInfo);

                // Moving onto a different object clears the highlights left by the previous one.
                if (LastHoveredSequenceObject != hoveredInfo.Reference)
                {
                    mTrackArea.HostContext.Application.Core.ZSController.HostApplication.PatternsInterface.OnClearAllPatternHighlights();
                    mTrackArea.HostContext.Application.Core.ZSController.HostApplication.TracksInterface.OnClearAllHighlighted();
                }


                if (hoveredInfo.Reference == null)
                {
                    mTrackArea.HostContext.Application.Core.ZSController.HostApplication.PatternsInterface.OnClearAllPatternHighlights();
                    mTrackArea.HostContext.Application.Core.ZSController.HostApplication.TracksInterface.OnClearAllHighlighted();
                    
                }
                else if (hoveredInfo.Reference != null)
                {
                    // Highlights the hovered reference's pattern and every track holding one of
                    // its sequences, but only those currently loaded in the UI. Tracks are cleared
                    // and highlighted again on every hover.
                    Pattern pattern = hoveredInfo.Reference.ReferencedToPattern;
                    
                    if(mTrackArea.HostContext.Application.Core.ZSController.PatternLoadedInUI.Contains(pattern))
                        mTrackArea.HostContext.Application.Core.ZSController.HostApplication.PatternsInterface.OnPatternHighlighted(pattern, true);
                    mTrackArea.HostContext.Application.Core.ZSController.HostApplication.TracksInterface.OnClearAllHighlighted();
                    foreach (var sequence in pattern.Sequences)
                    {
                        var track = sequence.ReferencedToTrack;

                        if (mTrackArea.HostContext.Application.Core.ZSController.TracksLoadedInUI.Contains(track))
                            mTrackArea.HostContext.Application.Core.ZSController.HostApplication.TracksInterface.OnTrackHighlighted(track, true);
                        
                    }
                }

                // Remembered so the next hover can tell whether the object under the cursor
                // changed.
                LastHoveredSequenceObject = hoveredInfo.Reference;

              
            }
            else
            {
                hoveredInfo = new HoveredInfo<Reference>();

                return MouseCursor.Normal;
            }

            MouseCursor result2 = MouseCursor.Pen;
            // Both edges map to the horizontal resize cursor and the body to the move cursor; a
            // result not listed here throws.
            switch (result)
            {
                case SequenceObjectPickResult.None:
                    {
                        result2 = MouseCursor.Normal;
                        break;
                    }
                case SequenceObjectPickResult.Left:
                    {
                        result2 = MouseCursor.ArrowLeftRight;
                        break;
                    }
                case SequenceObjectPickResult.Middle:
                    {
                        result2 = MouseCursor.ArrowAll;
                        break;
                    }
                case SequenceObjectPickResult.Right:
                    {
                        result2 = MouseCursor.ArrowLeftRight;
                        break;
                    }
                case SequenceObjectPickResult.Point:
                    result2 = MouseCursor.Pen; 
                    break;
                default:
                    {
                        throw new NotSupportedException();
                    }
            }
            return result2;
        }

        /// <summary>
        /// Fills hoveredInfo in order of priority: top strip markers first, then event points and
        /// event lines of the reference under the cursor, then the reference itself.
        /// EventPointIndex stays -1 unless a point is hit.
        /// </summary>
        public override void PickObject(double screenX, double screenY, out SequenceObjectPickResult result, out HoveredInfo<Reference> hoveredInfo)
        {
            
            hoveredInfo = new HoveredInfo<Reference>();
            hoveredInfo.EventPointIndex = -1;

            // The strip is checked first, so a press inside it never reaches reference picking.
            if (screenY >= 0 && screenY < 30)
            {
                double startCycleOrigHorizontalPos = mTrackArea.GetScreenPositionX(mTrackArea.HostContext.Application.Core.Time.CycleStartPosition);
                double endCycleOrigHorizontalPos = mTrackArea.GetScreenPositionX(mTrackArea.HostContext.Application.Core.Time.CycleEndPosition);
                double timelinePickerOrigHorizontalPos = mTrackArea.GetScreenPositionX(mTrackArea.HostContext.Application.Core.Time.PpqPosition);


                // The end marker is tested before the start, so when both lie within the margin
                // the stop wins. A press in the strip away from both markers picks the timeline
                // pointer.
                if (System.Math.Abs(endCycleOrigHorizontalPos - screenX) < CycleTouchMarginal)
                {
                    result = SequenceObjectPickResult.Point;
                    hoveredInfo.CycleStop=true;
                    return;
                }
                else if (System.Math.Abs(startCycleOrigHorizontalPos - screenX) < CycleTouchMarginal)
                {
                    result = SequenceObjectPickResult.Point;
                    hoveredInfo.CycleStart=true;
                    return;
                }
                result = SequenceObjectPickResult.Point;
                hoveredInfo.TimelinePointer = true;
                return;

            }
            else
            {
                Reference reference = (Reference)SelectorHandler.PickObject(screenX, screenY, out result);

                // With mobile controls enabled, or when the pattern has no events, no event points
                // or lines are picked and only the reference is returned.
                if (!MobileOptimisedControls && reference != null && reference.ReferencedToPattern.Events.Count > 0)
                {
                    foreach (var e in reference.ReferencedToPattern.Events)
            {
                        // A point counts as hit within 10 screen units on both axes. The loop runs
                        // downwards and does not stop at a hit, so when several points are in
                        // range the one with the lowest index is recorded.
                        for (int i = e.Points.Count - 1; i >= 0; i--)
                        {
                            EventPoint point = e.Points[i];

                            double pointTimeScreenX = mTrackArea.GetEventPointScreenX(point.Tick, reference);
                            double pointValueScreenY = mTrackArea.GetEventPointScreenY(point.Value, reference);

                
                if (System.Math.Abs(screenX - pointTimeScreenX) < 10 && System.Math.Abs(screenY - pointValueScreenY) < 10)
                            {
                                result = SequenceObjectPickResult.Point;
                                mPickedEventPointInfo.EventPoint = point;
                                mPickedEventPointInfo.FromReference = reference;
                                hoveredInfo.EventPointInfo = mPickedEventPointInfo;
                                hoveredInfo.EventPointIndex = i;
                            }
                        }

                        // Each pair of neighbouring points forms a segment. A press within 5 units
                        // of the segment's closest point marks the event for inserting a point
                        // there and returns at once. EventClosestLinePoint is overwritten for
                        // every segment tested, and MouseDown still prefers a point hit if one was
                        // recorded.
                        for (int i = e.Points.Count - 1; i >= 0; i--)
                        {

                            if (i != 0)
                            {
                                EventPoint point1 = e.Points[i - 1];
                                double point1TimeScreenX = mTrackArea.GetEventPointScreenX(point1.Tick, reference);
                                double point1ValueScreenY = mTrackArea.GetEventPointScreenY(point1.Value, reference);

                                EventPoint point2 = e.Points[i];
                                double point2TimeScreenX = mTrackArea.GetEventPointScreenX(point2.Tick, reference);
                                double point2ValueScreenY = mTrackArea.GetEventPointScreenY(point2.Value, reference);

                                Vector2 p1 = new Vector2(point1TimeScreenX, point1ValueScreenY);
                                Vector2 p2 = new Vector2(point2TimeScreenX, point2ValueScreenY);
                                Vector2 p3 = new Vector2(screenX, screenY);

                                hoveredInfo.EventClosestLinePoint = SharpDepend.Utils.Math.GetClosestPointOnLineSegment(ref p1, ref p2, ref p3);

                                if (SharpDepend.Utils.Math.Distance(new Vector2(screenX, screenY), hoveredInfo.EventClosestLinePoint) < 5)
                                {
                                    hoveredInfo.EventClosestLinePointEnabled = true;
                                    hoveredInfo.InEvent = e;
                                    hoveredInfo.Reference = reference;
                                    return;
                                }
                            }
                        }

                    }
                }

                hoveredInfo.Reference = reference;
            }
        }

        /// <summary>
        /// Picks at the press position. A press on the top strip, or a pen press on an event point
        /// or line, starts a drag handled here and returns. Otherwise it selects the hovered
        /// reference's pattern, clears mMovingObject and lets the base editor handle the press.
        /// </summary>
        public override void MouseDown(ToolButton tool, TrackAreaArgs args)
        {
            mPickResult = SequenceObjectPickResult.None;
            HoveredInfo<Reference> info = null;

            PickObject(args.PositionX, args.PositionY, out mPickResult, out info);

            mMovingObject = info;

            if (info.CycleStart || info.CycleStop || info.TimelinePointer)
            {
                // Every strip press is counted so that a second quick press reads as a double
                // click.
                mCycleDoubleClick.Click();
                
                if (KeyboardManager.IsKeyDown(Key.V) || mCycleDoubleClick.IsDoubleClicked)
                {


                    // Example: with PpqResolution 480, a double press at tick 960 sets the cycle
                    // to 960 to 1440; negative ticks are clamped to 0.
                    double time = mTrackArea.GetTrackPositionX(args.PositionX, true);

                    if (time < 0)
                        time = 0;

                    mTrackArea.HostContext.Application.Core.Time.CycleStartPosition = time;
                    mTrackArea.HostContext.Application.Core.Time.CycleEndPosition = time + mTrackArea.HostContext.Application.Core.Time.PpqResolution;

                    // info and mMovingObject are the same object. Setting CycleStop and clearing
                    // TimelinePointer makes a drag that began on the timeline move the new cycle's
                    // end, because MouseMove checks TimelinePointer and CycleStart before the stop
                    // branch.
                    mMovingObject.CycleStop = true;
                    info.TimelinePointer = false;

                    // A manually placed cycle turns automatic cycling off, which shows the markers
                    // again.
                    SetAutoStartStopCycling(false);
                }

                return;
            }

            if (tool == ToolButton.Pen)
            {

                if (info.EventPointInfo != null)
                {

                    EventPointInfo eventPointInfo = info.EventPointInfo;


                    // The command receives the point through the shared slot. The press then
                    // returns with mMovingObject still set, so MouseMove drags this point.
                    mTransformEventPointPlaceHolder[0] = eventPointInfo.EventPoint;
                    mOngoingEventPointTransforming = new TransformEventPointCommand(Application, mTransformEventPointPlaceHolder);
                    // We don't want to keep this.
                    mTransformEventPointPlaceHolder[0] = null;

                    mWorkingEventPoint = eventPointInfo.EventPoint;
                    mWorkingEvent = eventPointInfo.EventPoint.Event;
                    return;

                }
                else  if (info.EventClosestLinePointEnabled)
                {


                    // closestPoint
                    double p3x = mTrackArea.GetEventPointTickX(info.EventClosestLinePoint.X, info.Reference);
                    double p3y = mTrackArea.GetEventPointTickY(info.EventClosestLinePoint.Y, info.Reference);

                    // The closest line point has just been converted from screen to tick and value
                    // in the reference's space. The new point is added through the undo stack, so
                    // its insertion can be undone.
                    mNewCreatedEventPoint = new AddEventPointCommand(info.InEvent, p3x, p3y);
               
                    mTrackArea.HostContext.Application.Core.UndoRedo.AddAndRunCommand(mNewCreatedEventPoint);

                    CurrecntlyCreatedEventPoint = mNewCreatedEventPoint.Point;

                    
                    mWorkingEventPoint = mNewCreatedEventPoint.Point;
                    mWorkingEvent = mNewCreatedEventPoint.Point.Event;
                    return;

                }

               
            }


            // This runs for any other press, including a pen press that hit neither a point nor a
            // line. It selects the pattern of the reference under the cursor before the base
            // editor handles the press.
            if (mMovingObject.Reference != null)
            {
                Application.Core.ZSController.SelectedPattern = mMovingObject.Reference.ReferencedToPattern;
            }
            mMovingObject = null;
            base.MouseDown(tool, args);
        }

        /// <summary>
        /// While a drag started by MouseDown is active, updates the play position, a cycle marker
        /// or an event point directly; otherwise the base editor handles the move.
        /// </summary>
        public override void MouseMove(ToolButton tool, TrackAreaArgs args)
        {
            var movingObject = mMovingObject;
            
            if (movingObject != null)
            {
                
                if (movingObject.CycleStart || movingObject.CycleStop || movingObject.TimelinePointer)
                {
                    if (movingObject.TimelinePointer)
                    {
                        double tick = mTrackArea.GetTrackPositionX(args.PositionX, true);

                        if (tick < 0)
                            tick = 0;
                        mTrackArea.HostContext.Application.Core.Time.PpqPosition = tick;
                    }
                    else if (movingObject.CycleStart)
                    {
                        // The start is kept between 0 and one PpqResolution before the end.
                        // Example: with the end at 1920 and a resolution of 480, the start is at
                        // most 1440.
                        double timeStart = mTrackArea.GetTrackPositionX(args.PositionX, true);

                        if (timeStart < 0)
                        {
                            timeStart = 0;
                        }
                        else if (timeStart > mTrackArea.HostContext.Application.Core.Time.CycleEndPosition - mTrackArea.HostContext.Application.Core.Time.PpqResolution)
                        {
                            timeStart = mTrackArea.HostContext.Application.Core.Time.CycleEndPosition - mTrackArea.HostContext.Application.Core.Time.PpqResolution;
                        }
                        mTrackArea.HostContext.Application.Core.Time.CycleStartPosition = timeStart;
                    }
                    else
                    {
                        // An end dragged closer than one resolution after the start is held at
                        // start plus resolution, and auto cycling is flagged for MouseUp. Example:
                        // start 960, resolution 480, dragged to 1200, gives an end of 1440.
                        double timeEnd = mTrackArea.GetTrackPositionX(args.PositionX, true);

                        if (timeEnd >= mTrackArea.HostContext.Application.Core.Time.CycleStartPosition + mTrackArea.HostContext.Application.Core.Time.PpqResolution)
                        {
                            mMarkToAutoCycle = false;
                        }
                        else
                        {
                            timeEnd = mTrackArea.HostContext.Application.Core.Time.CycleStartPosition + mTrackArea.HostContext.Application.Core.Time.PpqResolution;
                            mMarkToAutoCycle = true;
                        }
                        mTrackArea.HostContext.Application.Core.Time.CycleEndPosition = timeEnd;
                    }
                }


                if (movingObject.EventPointInfo != null)
                {

                    if(mPickResult == SequenceObjectPickResult.Point)
                    {

                        var eventPointInfo = movingObject.EventPointInfo;
                        var reference = eventPointInfo.FromReference;
                        var point = eventPointInfo.EventPoint;

                        // Uses the reference the point was picked from to turn the mouse position
                        // into tick and value.
                        double tick = mTrackArea.GetEventPointTickX(args.PositionX, reference);
                        double value = mTrackArea.GetEventPointTickY(args.PositionY, reference);

                        // The position is written straight to the point rather than through a
                        // command, and the event area's selector is refreshed to match.
                        point.Tick = tick;
                        point.Value = value;


                        Application.Core.InstrumentAndEventAreaManagerWrapper.EventAreaManager.Editor.SelectorHandler.Update();

                        // Outside values -1 to 1 or ticks 0 to DisplayLength, the point is taken
                        // out of its event and deselected. It keeps the new coordinates and stays
                        // referenced in eventPointInfo, so dragging back inside adds it again.
                        if (value < -1 || value > 1 || tick < 0 || tick > reference.DisplayLength)
                        {
                            if (mWorkingEvent.Points.Contains(point))
                            {
                                mWorkingEvent.RemovePoint(point);
                                
                                if (Application.Core.InstrumentAndEventAreaManagerWrapper.EventAreaManager.Editor.SelectorHandler.IsSelected(point))
                                {
                                  Application.Core.InstrumentAndEventAreaManagerWrapper.EventAreaManager.Editor.SelectorHandler.RemoveSelect(point);
                                }
                            
                                
                            }

                        }
                        else
                        {
                            if (!mWorkingEvent.Points.Contains(point))
                            {
                                mWorkingEvent.AddPoint(point);

                            }

                        }

                    }

                }
                else if (movingObject.EventClosestLinePointEnabled)
                {
                    // Moves the point inserted on the line to the cursor through its add command.
                    double tick = mTrackArea.GetEventPointTickX(args.PositionX, movingObject.Reference);
                    double value = mTrackArea.GetEventPointTickY(args.PositionY, movingObject.Reference);
                    
                    mNewCreatedEventPoint.TransformFinished(tick, value);

                }
            }
            else
            {
                base.MouseMove(tool, args);
            }
        }

        /// <summary>
        /// Ending a drag whose cycle end was held at the minimum length turns automatic cycling on.
        /// </summary>
        public override void MouseUp(ToolButton tool, TrackAreaArgs args)
        {

            if (mMarkToAutoCycle)
            {
                mMarkToAutoCycle = false;
                SetAutoStartStopCycling(true);
            }

            base.MouseUp(tool, args);
        }



        /// <summary>
        /// Keeps the editor flag, marker rendering and the sequencer's AutoCycle in step. Automatic
        /// cycling hides the start and stop markers, and manual cycling shows them.
        /// </summary>
        public void SetAutoStartStopCycling(bool auto)
        {
            if (auto)
            {
                mIsAutoCycle = true;
                mTrackArea.RenderStartStopCycles = false;
                Application.Core.SoundEngine.Sequencer.AutoCycle = true;
            }
            else
            {
                mIsAutoCycle = false;
                mTrackArea.RenderStartStopCycles = true;
                Application.Core.SoundEngine.Sequencer.AutoCycle = false;
            }
            
        }

       

        protected override IEnumerable<Reference> OnCloned(IEnumerable<Reference> objects)
        {
            return Application.Core.ZSController.CloneReferences(objects);
        }

        /// <summary>
        /// The base editor gets its transform command for references from here, bound to the host
        /// application.
        /// </summary>
        protected override BaseTransformCommand<Reference, SequenceReferenceState> OnCreatedTransforCommandObject(IEnumerable<Reference> objects)
        {
            return new TransformReferenceCommand(mTrackArea.HostContext.Application, objects);
        }

        /// <summary>
        /// Creates a reference to the selected pattern at horizontal position x, or warns and
        /// returns null when no pattern is selected. The cast to short truncates y toward zero.
        /// </summary>
        protected override Reference OnCreatedObject(double x, double y)
        {
            var pattern = mZSController.SelectedPattern;
            if (Application.Core.ZSController.SelectedPattern == null)
            {
                DialogManager.Show("No pattern is selected.", "Pattern", DialogIcon.Warning);
                return null;
            }

            return mTrackArea.HostContext.Application.Core.ZSController.CreateReference(pattern, x, 0, (short)y);
        }

        protected override void OnRemovedObject(Reference reference)
        {
            Application.Core.ZSController.RemoveReference(reference);
        }

        /// <summary>
        /// Pairs a picked point with the reference it was picked in, because converting between
        /// screen and tick depends on that reference.
        /// </summary>
        public class EventPointInfo
        {
            public EventPoint EventPoint;
            public Reference FromReference;
        }
    }
}
