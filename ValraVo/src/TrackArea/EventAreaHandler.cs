/*
 * Draws and edits the automation points of the selected pattern's first event on the track area.
 * SelectedPattern decides what the base area sees through SequencerObjectCount and
 * GetSequencerObject, and changing it re-fits the camera. Rendering draws a circle at each point's
 * (Start, Value) and joins consecutive points with lines in the pattern colour. Three selector
 * buttons drag the selection left, freely or right through one TransformEventPointCommand per
 * drag. Pressing creates the command, moving applies deltas measured from the press position, and
 * releasing finishes it and records it in undo/redo if FinishTransform returns true. Two more
 * buttons clear or delete the selection.
 */
using ValraVo.Commands;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins;
using ValraVo.Graphics.Components;
using ValraVo.Sequencer;
using ValraVo.Touch.Events;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.SequenceContent;

namespace ValraVo.TrackArea
{
    ///<summary>Manages rendering of event points on the track area.</summary>
    public class EventAreaHandler : AreaHandler<EventAreaArgs, EventPoint, SequenceEventPointState>
    {
        #region Variables

        /// <summary>
        /// Pattern whose first event's points are shown; when null, nothing is counted or drawn.
        /// </summary>
        private Pattern mSelectedPattern;

        #endregion

        #region Properties

        public Pattern SelectedPattern
        {
            get { return mSelectedPattern; }
            set
            {
                // Assigning the pattern that is already selected does nothing, so the camera does
                // not animate again.
                if (mSelectedPattern != value)
                {
                    mSelectedPattern = value;


                    // Re-fits the camera so the new pattern's points come into view.
                    AnimateCameraToFillAllObjects();
                }
            }
        }

        #endregion

        #region Constructors

        public EventAreaHandler()
            : base(0.001)
        {
            ReverseHeight = true;
            // The vertical index range runs from -1 to 1, the same range ConvertValueToY maps
            // from.
            MinHeightIndexes = -1;
            MaxHeightIndexes = 1;

            CameraOutsideBoundMarginal = 1;

            CameraFillObjectMarginalHeight = 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads Events[0].Points directly, so valid indices are 0 to SequencerObjectCount() - 1.
        /// It returns null in the same two cases where the count is 0.
        /// </summary>
        public override ITransformSequenceObject GetSequencerObject(int index)
        {
            if (mSelectedPattern == null)
            {
                return null;
            }

            if (mSelectedPattern.Events.Count == 0)
            {
                return null;
            }


            return mSelectedPattern.Events[0].Points[index];
        }

        public override void MouseHover(double x, double y)
        {
        }

        public override void MouseLeave()
        {
        }

        /// <summary>
        /// Uses the same guards as GetSequencerObject, so the count and the lookup always agree.
        /// </summary>
        public override int SequencerObjectCount()
        {
            if (mSelectedPattern == null)
            {
                return 0;
            }

            if (mSelectedPattern.Events.Count == 0)
            {
                return 0;
            }


            return mSelectedPattern.Events[0].Points.Count;
        }

        protected override void RenderTimelines()
        {
            // Timelines are drawn by the shared instrument-area routine for the selected pattern.
            InstrumentAreaHandler.RenderTimelinesShared(GraphicsHost.GraphicsDevice, SelectedPattern, HostContext, this, TimelineColor);
        }


        protected override void OnAreaRender()
        {
            IGraphicsDevice device = GraphicsHost.GraphicsDevice;

            Pattern pattern = SelectedPattern;


            // Nothing is drawn when there is no device, no pattern or no event.
            if (device != null)
            {
                if (pattern != null)
                {
                    if (pattern.Events.Count > 0)
                    {
                        var points = pattern.Events[0].Points;
                        // lastDrawn holds the previous point, so every point after the first gets
                        // a line back to its predecessor; n points give n circles and n - 1 lines.
                        EventPoint lastDrawn = null;

                        for (int i = 0; i < points.Count; i++)
                        {
                            var point = points[i];

                            Vector2 pos = new Vector2();

                            // A point's Start is used for X and its Value for Y, both converted to
                            // screen positions through the camera.
                            double x = GetScreenPositionX(point.Start);
                            double y = GetScreenPositionY(point.Value);

                            pos.X = x;
                            pos.Y = y;


                            device.DrawCircle(pos, 8, Color.LightSkyBlue);

                            if (lastDrawn != null)
                            {
                                double x2 = GetScreenPositionX(lastDrawn.Start);
                                double y2 = GetScreenPositionY(lastDrawn.Value);

                                Vector2 pt1 = new Vector2(x, y);
                                Vector2 pt2 = new Vector2(x2, y2);


                                // Lines take the pattern's colour, while circles always use the
                                // fixed colour.
                                device.DrawLine(pt1, pt2, new Color(pattern.Color));
                            }

                            lastDrawn = point;
                        }
                    }
                }
            }
        }

        private double ConvertValueToY(double value)
        {
            // Maps a value in -1..1 onto 0..MaxHeightIndexes; with MaxHeightIndexes = 1, -1 gives
            // 0, 0 gives 0.5 and 1 gives 1.
            return ((value + 1) * 0.5) * MaxHeightIndexes;
        }

        protected override BaseSequencerEditor<EventAreaArgs, EventPoint, SequenceEventPointState> OnCreateEditorInstance()
        {
            // The editor gets this handler and the current SequenceObjectHeight.
            return new EventAreaEditor(this, SequenceObjectHeight);
        }



        #endregion

        /// <summary>
        /// The three drag buttons share mTrackXStart, mTrackYStart and
        /// mOngoingReferenceTransforming, so only one drag can be in progress at a time.
        /// </summary>
        private Button left;
        private Button move;
        private Button right;

        /// <summary>
        /// Track position at the moment of the press; every drag delta is measured from here, not
        /// from the previous move.
        /// </summary>
        private double mTrackXStart;
        private double mTrackYStart;

        /// <summary>
        /// Screen position of the last selector-button press.
        /// </summary>
        private Vector2 mMousePosition;
        /// <summary>
        /// Transform command of the current drag: created in SelectorButtonMouseStart, cleared in
        /// SelectorButtonMouseRelease, and null outside a drag.
        /// </summary>
        private TransformEventPointCommand mOngoingReferenceTransforming;

        protected override void OnSelectorInitialized()
        {
            Color buttonCol = Color.DarkGray;
            // Lowers the alpha so the buttons are partly transparent.
            buttonCol.A = 180;

            //LEFT
            left = new Button(GuiManager);
            left.SetButtonColor(buttonCol);
            left.setTextureIcon("Images/Icons/arrow_left.png");
            left.Events.OnMousePressing += (s, x, y, id) =>
            {
                // The start positions are taken before any move event, because the move handlers
                // subtract them.
                mTrackXStart = GetTrackPositionX(x, false);
                mTrackYStart = GetTrackPositionY(y);


                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                BeginProcessScreenMovement(Editor.SequencerArguments);


                // Must run on press, because the move handlers call into
                // mOngoingReferenceTransforming without a null check.
                SelectorButtonMouseStart(x, y);
            };

            left.Events.OnMouseMoving += (s, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                ProcessScreenMovement(Editor.SequencerArguments);


                // Only the snapped total X delta is used, for example a press at track 480 and a
                // move to 600 gives DeltaMoveLeft(Snap(120)).
                mOngoingReferenceTransforming.DeltaMoveLeft(Snap((GetTrackPositionX(x, false) - mTrackXStart)));


                // Refreshes the selector so it follows the moved points.
                Editor.SelectorHandler.Update();
            };

            left.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                // Ends the screen movement first, then finishes and records the transform.
                EndProcessScreenMovement(Editor.SequencerArguments);



                SelectorButtonMouseRelease();
            };
            // The three drag buttons go into group 0; deselect and delete go into group 1.
            AddSelectorButton(left, 0);


            //MOVE
            move = new Button(GuiManager);
            move.SetButtonColor(buttonCol);
            move.setTextureIcon("Images/Icons/move.png");
            move.Events.OnMousePressing += (s, x, y, id) =>
            {
                mTrackXStart = GetTrackPositionX(x, false);
                mTrackYStart = GetTrackPositionY(y);


                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                BeginProcessScreenMovement(Editor.SequencerArguments);


                SelectorButtonMouseStart(x, y);

            };

            move.Events.OnMouseMoving += (s, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                ProcessScreenMovement(Editor.SequencerArguments);



                // X is snapped, but Y is the raw difference in track values.
                double dX = Snap((GetTrackPositionX(x, false) - mTrackXStart));
                double dY = GetTrackPositionY(y) - mTrackYStart;

                // Both deltas are totals since the press, so the command receives the full offset
                // each time.
                mOngoingReferenceTransforming.DeltaMove(dX, dY);


                Editor.SelectorHandler.Update();
            };
            move.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);



                SelectorButtonMouseRelease();
            };
            AddSelectorButton(move, 0);

            //RIGHT
            right = new Button(GuiManager);
            right.SetButtonColor(buttonCol);
            right.setTextureIcon("Images/Icons/arrow_right.png");
            right.Events.OnMousePressing += (s, x, y, id) =>
            {
                mTrackXStart = GetTrackPositionX(x, false);
                mTrackYStart = GetTrackPositionY(y);


                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                BeginProcessScreenMovement(Editor.SequencerArguments);

                SelectorButtonMouseStart(x, y);

            };
            right.Events.OnMouseMoving += (s, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                ProcessScreenMovement(Editor.SequencerArguments);


                // Same as the left button, but the snapped delta goes to DeltaMoveRight.
                mOngoingReferenceTransforming.DeltaMoveRight((Snap((GetTrackPositionX(x, false) - mTrackXStart))));


                Editor.SelectorHandler.Update();
                // Only the right button also refreshes the selector buttons while dragging.
                UpdateSelectorButtons();
            };
            right.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);



                SelectorButtonMouseRelease();
            };
            AddSelectorButton(right, 0);



            //DESELECT
            Button deSelect = new Button(GuiManager);
            deSelect.SetButtonColor(buttonCol);
            deSelect.setTextureIcon("Images/Icons/icon_unmark.png");
            deSelect.OnClicked += ((a, x, y, id) =>
            {
                // Clears the selection without changing any point.
                Editor.SelectorHandler.ClearSelection();
            });
            AddSelectorButton(deSelect, 1);

            //DELETE
            Button delete = new Button(GuiManager);
            delete.SetButtonColor(buttonCol);
            delete.setTextureIcon("Images/Icons/delete.png");
            delete.OnClicked += ((a, x, y, id) =>
            {
                // Removes every selected point through the controller, then refreshes the
                // selector.
                HostContext.Application.Core.ZSController.RemoveEventPoints(Editor.SelectorHandler.SelectedObjects);


                Editor.SelectorHandler.Update();
            });

            AddSelectorButton(delete, 1);
        }

        private void SelectorButtonMouseStart(double x, double y)
        {
            mMousePosition.X = x;
            mMousePosition.Y = y;


            // The command is built from the selection at press time, so points selected later are
            // not part of this drag.
            mOngoingReferenceTransforming = new TransformEventPointCommand(HostContext.Application, Editor.SelectorHandler.SelectedObjects);

        }

        private void SelectorButtonMouseRelease()
        {
            // The null check lets a release without a matching press pass harmlessly.
            if (mOngoingReferenceTransforming != null)
            {
                // A transform is recorded in undo/redo only when FinishTransform returns true;
                // otherwise it is dropped.
                if (mOngoingReferenceTransforming.FinishTransform())
                {
                    HostContext.Application.Core.UndoRedo.AddAndRunCommand(mOngoingReferenceTransforming);
                }

                // Cleared so the next press starts a new command.
                mOngoingReferenceTransforming = null;
            }
        }

        protected override void OnCameraAnimation()
        {
            // Keeps the selector in place on screen while the camera animates.
            Editor.SelectorHandler.Update();
        }

        protected override void OnUpdatedAfterMouseMove()
        {
            // Keeps the selector in step with the view after a mouse move.
            Editor.SelectorHandler.Update();
        }
    }
}
