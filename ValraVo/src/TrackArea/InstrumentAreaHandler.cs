/*
 * Runs the piano-roll area for one track inside the selected pattern, keeping the current pattern,
 * track and sequence in Editor.SequencerArguments. It draws key rows, bar bands, notes,
 * pressed-key highlights and a keyboard strip, and sends touches either to the strip as key
 * presses or to the editor as gestures. Hardware MIDI notes and on-screen key presses sound on the
 * track's synthesizer and, while recording or using the QuickRecord tool, add notes whose lengths
 * grow on each GUI update until the key is released. Selector buttons create a
 * TransformNoteCommand on press, update it on move and hand it to undo/redo on release. Initialize
 * must run before any of the event-driven paths work.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using SoundEngine3.MIDI;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Commands;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins;
using ValraVo.Graphics.Components;
using ValraVo.Misc;
using ValraVo.Resources;
using ValraVo.TrackArea.Events;
using ValraVo.Touch.Events;

namespace ValraVo.TrackArea
{
    /// <summary>
    /// Handles all draw logic for the selected track.
    /// </summary>
    public sealed class InstrumentAreaHandler : AreaHandler<InstrumentAreaArgs, Note, BasicSequenceState>
    {
        private const int NOTE_WIDTH = 100;

        /// <summary>
        /// Tracks the Index of the next Sequence to select.
        /// </summary>
        private int mNextSequenceIndex;

        /// <summary>
        /// Screen position of the primary touch (id 0) at mouse down; move and up compute
        /// DeltaPositionX/Y against it.
        /// </summary>
        private double mStartX;
        private double mStartY;

        /// <summary>
        /// Track-space position where a selector button was pressed; X is kept unsnapped so each
        /// move can snap the whole offset at once.
        /// </summary>
        private double mTrackXStart;
        private double mTrackYStart;

        /// <summary>
        /// Selector buttons that edit the current selection; they are created in
        /// OnSelectorInitialized.
        /// </summary>
        private Button left;
        private Button move;
        private Button right;
        /// <summary>
        /// Dials for velocity and pan of the selected notes; each dial is loaded from the selection
        /// by its AddSelectorButton callback.
        /// </summary>
        private DialButton dialVoylme;
        private DialButton dialPan;

        #region Animation

        /// <summary>
        /// Flipped on every AnimateCameraToToggleFillObjects call to choose which framing comes
        /// next.
        /// </summary>
        private bool mAnimateCameraFillToggle;

        /// <summary>
        /// Set on mouse down when the picked object's CycleTouch returns true; while set, panning
        /// is not forced and the editor gets no MouseUp.
        /// </summary>
        private bool mCycleStartStopTouch;

        #endregion

        /// <summary>
        /// Gets the Selected Pattern, which all tracks will is rendered for.
        /// </summary>
        public Pattern SelectedPattern
        {
            set
            {
                // Assigning a different pattern stores it, recomputes Enabled and clears the
                // selection before any sequence or track is chosen.
                if (Editor.SequencerArguments.CurrentPattern != value)
                {
                    Editor.SequencerArguments.CurrentPattern = value;

                    CalculateEnabling();

                    if (Editor != null)
                    {
                        Editor.SelectorHandler.ClearSelection();

                        if (value != null)
                        {
                            // The current sequence is picked by InstrumentAreaEditor, while the
                            // track reported to the host and controller below always comes from
                            // the pattern's first sequence, so the two need not match.
                            Editor.SequencerArguments.CurrentSequence = InstrumentAreaEditor.GetFirstAvailableSequence(Editor.SequencerArguments);

                            if (value != null && value.Sequences != null && value.Sequences.Count > 0)
                            {
                                var track = value.Sequences[0].ReferencedToTrack;

                                HostContext.Application.Core.ZSController.HostApplication.InstrumentRollInterface.OnSelectTrack(track);

                                HostContext.Application.Core.ZSController.SelectedTrack = track;
                            }
                        }
                    }

                    // Pressed-key highlights are cleared and the camera is reframed on the new
                    // pattern's notes; this also runs when the pattern is set to null.
                    mHoldingNotesManager.ClearPressedNotes();

                    AnimateCameraToFillAllObjects();
                }
                else
                {
                    // Assigning the already-selected pattern cycles to its next sequence. With 3
                    // sequences and mNextSequenceIndex at 2, sequence 2 is selected and the index
                    // becomes 3; the next assignment resets it to 0 and selects sequence 0.
                    if (value != null && value != null && value.Sequences != null && value.Sequences.Count > 0)
                    {
                        if (mNextSequenceIndex >= value.Sequences.Count)
                            mNextSequenceIndex = 0;

                        Sequence seq = value.Sequences[mNextSequenceIndex++];

                        Editor.SequencerArguments.CurrentSequence = seq;

                        var track = seq.ReferencedToTrack;

                        HostContext.Application.Core.ZSController.HostApplication.InstrumentRollInterface.OnSelectTrack(track);

                        HostContext.Application.Core.ZSController.SelectedTrack = track;
                    }
                }
            }
            get
            {
                return Editor.SequencerArguments.CurrentPattern;
            }
        }

        /// <summary>
        /// Gets the Track associated with this TrackAreaHandler.
        /// Accepts null.
        /// </summary>
        public Track UseTrack
        {
            set
            {
                // Assigning the same track again does nothing, unlike SelectedPattern, which
                // treats a repeat as a request to cycle sequences.
                if (Editor.SequencerArguments.CurrentTrack != value)
                {
                    Editor.SequencerArguments.CurrentTrack = value;

                    CalculateEnabling();

                    if (Editor != null)
                    {
                        Editor.SelectorHandler.ClearSelection();

                        // Uses the current pattern's existing sequence for the new track, or null
                        // if there is none; nothing is created here.
                        if (value != null)
                            Editor.SequencerArguments.CurrentSequence = GetSequenceFromTrackIfAvailable(Editor.SequencerArguments);
                    }

                    mHoldingNotesManager.ClearPressedNotes();

                    AnimateCameraToFillAllObjects();

                    // The host is told of the new track through InvokeNowOrLater rather than
                    // directly, and is told even when the value is null.
                    HostContext.Application.Core.ZSController.InvokeNowOrLater(()=> 
                    {
                        HostContext.Application.Core.ZSController.HostApplication.InstrumentRollInterface.OnSelectTrack(value);
                    });
                }
            }
            get
            {
                return Editor.SequencerArguments.CurrentTrack;
            }
        }

        /// <summary>
        /// Gets the current Sequence from the Track of this InstrumentAreaHandler, or create a new one for the current track and return it.
        /// </summary>
        /// <returns>
        /// The Sequence for the current Pattern and Track.
        /// </returns>
        internal Sequence GetOrCreateSequenceFromTrack()
        {
            // Lookup comes first; the sequencer creates a sequence only when the current pattern
            // has none for the current track.
            var sequence = GetSequenceFromTrackIfAvailable(Editor.SequencerArguments);

            if(sequence != null)
                return sequence;

            return HostContext.Application.Core.SoundEngine.Sequencer.CreateSequence(Editor.SequencerArguments.CurrentTrack, Editor.SequencerArguments.CurrentPattern);
        }

        /// <summary>
        /// Same lookup-then-create as the parameterless overload, but pattern and track come from
        /// the given args; quick recording uses this form.
        /// </summary>
        internal Sequence GetOrCreateSequenceFromTrack(InstrumentAreaArgs args)
        {
            var sequence = GetSequenceFromTrackIfAvailable(args);

            if (sequence != null)
                return sequence;

            return HostContext.Application.Core.SoundEngine.Sequencer.CreateSequence(args.CurrentTrack, args.CurrentPattern);
        }

        /// <summary>
        /// A linear scan returns the first sequence whose ReferencedToTrack equals
        /// args.CurrentTrack. It returns null when the pattern or its sequence list is null or
        /// nothing matches.
        /// </summary>
        internal Sequence GetSequenceFromTrackIfAvailable(InstrumentAreaArgs args)
        {
            if (args.CurrentPattern != null)
            {
                if (args.CurrentPattern.Sequences != null)
                {
                    foreach (var s in args.CurrentPattern.Sequences)
                    {
                        if (s.ReferencedToTrack == args.CurrentTrack)
                        {
                            return s;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Enables this area only when both a track and a pattern are selected.
        /// </summary>
        private void CalculateEnabling()
        {
            // Both setters call this right after storing their value, so Enabled reflects the new
            // track and pattern pair.
            Enabled = UseTrack != null && SelectedPattern != null;
        }

        /// <summary>
        /// The manager that keeps track of the note keys currently owned by the client.
        /// </summary>
        HoldingNotesManager mHoldingNotesManager = new HoldingNotesManager();

        /// <summary>
        /// Constructs this instance.
        /// </summary>
        public InstrumentAreaHandler()
            : base(NoteHeight)
        {
            // Rows run from -1 to TotalNotes - 1 (119). RenderRows loops over this range, and
            // reversed-height bounds are mirrored against MaxHeightIndexes.
            MinHeightIndexes = -1;
            MaxHeightIndexes = TotalNotes - 1;

            UseTrack = null;
        }

        /// <summary>
        /// Called for creating the editor instance for this AreaHandler.
        /// </summary>
        /// <returns>The editor instance, never null.</returns>
        protected override BaseSequencerEditor<InstrumentAreaArgs, Note, BasicSequenceState> OnCreateEditorInstance()
        {
            // The editor gets the same NoteHeight as the base. The editor's selector and this
            // handler both set ReverseHeight, which other methods check to take key - 1 instead of
            // key + 1 as a row's second edge.
            var val = new InstrumentAreaEditor(this, NoteHeight);
            val.SelectorHandler.ReverseHeight = true;
            ReverseHeight = true;
            return val;
        }

        #region SelectorButtons

        /// <summary>
        /// Is called when the selector component is initialized and new buttons can be created.
        /// </summary>
        protected override void OnSelectorInitialized()
        {
            // Every selector button shares this dark gray background with alpha 180.
            var color = Color.DarkGray;
            color.A = 180;

            // Dragging this button calls DeltaMoveLeft on the ongoing transform. Press, move and
            // release follow the same pattern as the move and right buttons.
            left = new Button(GuiManager);
            left.SetButtonColor(color);
            left.setTextureIcon("Images/Icons/arrow_left.png");
            left.Events.OnMousePressing += (sender, x, y, id) =>
            {
                // The press point is stored in track coordinates so each move can compute its
                // offset from it.
                mTrackXStart = GetTrackPositionX_NoSnap(x);
                mTrackYStart = GetTrackPositionY(y);

                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;

                // Screen movement starts before SelectorButtonMouseStart creates the transform
                // command; on release it ends before the command is committed.
                BeginProcessScreenMovement(Editor.SequencerArguments);

                SelectorButtonMouseStart(x, y);
            };
            left.Events.OnMouseMoving += (sender, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;

                ProcessScreenMovement(Editor.SequencerArguments);

                // The command always receives the snapped total offset since the press, not a
                // per-move increment. For example, a press at track X 192 and a current X of 250
                // pass Snap(58).
                mOngoingNoteTransforming.DeltaMoveLeft(Snap(GetTrackPositionX_NoSnap(x) - mTrackXStart));
                Editor.SelectorHandler.Update();

                var col = mOngoingNoteTransforming.SequenceObjects;

                // With exactly one note being changed, its new length becomes
                // Editor.LastNoteLength, which recording later uses as the starting length of
                // newly added notes.
                if (col.Count() == 1)
                    Editor.LastNoteLength = col.ElementAt(0).Length;
            };
            left.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);

                SelectorButtonMouseRelease();
            };
            AddSelectorButton(left, 0);

            // This button shifts the selection on both axes through DeltaMove.
            move = new Button(GuiManager);
            move.SetButtonColor(color);
            move.setTextureIcon("Images/Icons/move.png");

            move.Events.OnMousePressing += (sender, x, y, id) =>
            {
                mTrackXStart = GetTrackPositionX_NoSnap(x);
                mTrackYStart = GetTrackPositionY(y);

                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;

                BeginProcessScreenMovement(Editor.SequencerArguments);

                SelectorButtonMouseStart(x, y);
            };
            move.Events.OnMouseMoving += (sender, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;

                ProcessScreenMovement(Editor.SequencerArguments);

                // X is snapped but the row offset is passed as the raw difference of
                // GetTrackPositionY values.
                mOngoingNoteTransforming.DeltaMove(Snap(GetTrackPositionX_NoSnap(x) - mTrackXStart), GetTrackPositionY(y) - mTrackYStart);
                Editor.SelectorHandler.Update();
            };
            move.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);

                SelectorButtonMouseRelease();
            };
            AddSelectorButton(move, 0);

            // Follows the same flow as the left button but calls DeltaMoveRight.
            right = new Button(GuiManager);
            right.SetButtonColor(color);
            right.setTextureIcon("Images/Icons/arrow_right.png");
            right.Events.OnMousePressing += (sender, x, y, id) =>
            {
                mTrackXStart = GetTrackPositionX_NoSnap(x);
                mTrackYStart = GetTrackPositionY(y);

                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;

                BeginProcessScreenMovement(Editor.SequencerArguments);

                SelectorButtonMouseStart(x, y);
            };
            right.Events.OnMouseMoving += (sender, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;

                ProcessScreenMovement(Editor.SequencerArguments);

                mOngoingNoteTransforming.DeltaMoveRight(Snap(GetTrackPositionX_NoSnap(x) - mTrackXStart));
                Editor.SelectorHandler.Update();

                var col = mOngoingNoteTransforming.SequenceObjects;

                if (col.Count() == 1)
                    Editor.LastNoteLength = col.ElementAt(0).Length;
            };
            right.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);

                SelectorButtonMouseRelease();
            };
            AddSelectorButton(right, 0);

            // The row-1 buttons act at once on click, through the selector or the controller,
            // without a TransformNoteCommand.
            var uncheck = new Button(GuiManager);
            uncheck.SetButtonColor(color);
            uncheck.setTextureIcon("Images/Icons/icon_unmark.png");
            uncheck.OnClicked += (a, b, c, d) =>
            {
                Editor.SelectorHandler.ClearSelection();
            };
            AddSelectorButton(uncheck, 1);

            // Hands the current selection to the controller for duplication.
            var multiply2 = new Button(GuiManager);
            multiply2.SetButtonColor(color);
            multiply2.setTextureIcon("Images/Icons/icon_x2.png");
            multiply2.OnClicked += (a, b, c, d) =>
            {
                var objs = Editor.SelectorHandler.SelectedObjects;

                HostContext.Application.Core.ZSController.DuplicateNotes(objs);
            };
            AddSelectorButton(multiply2, 1);

            var snapToEdge = new Button(GuiManager);
            snapToEdge.SetButtonColor(color);
            snapToEdge.setTextureIcon("Images/Icons/mixerchannel_s.png");
            snapToEdge.OnClicked += (a, b, c, d) =>
            {
                var objs = Editor.SelectorHandler.SelectedObjects;

                // After snapping, Update refreshes the selector so it follows the notes' new
                // positions.
                HostContext.Application.Core.ZSController.SnapToNearest(objs);

                Editor.SelectorHandler.Update();
            };
            AddSelectorButton(snapToEdge, 1);

            var zDelete = new Button(GuiManager);
            zDelete.SetButtonColor(color);
            zDelete.setTextureIcon("Images/Icons/delete.png");
            zDelete.OnClicked += (a, b, c, d) =>
            {
                var objs = Editor.SelectorHandler.SelectedObjects;

                // The selection is handed to the controller for removal, then the selector is
                // refreshed.
                HostContext.Application.Core.ZSController.RemoveNotes(objs);

                Editor.SelectorHandler.Update();
            };
            AddSelectorButton(zDelete, 1);

            // The velocity dial spans 0 to 127, the MIDI velocity range, and its value is cast to
            // byte when stored.
            dialVoylme = new DialButton(GuiManager);
            dialVoylme.MinValue = 0;
            dialVoylme.MaxValue = 127;
            dialVoylme.OnValueChanged += (sender, value) =>
            {
                // One selected note and several selected notes end the same way: every selected
                // note gets the dial value. With no selection nothing changes.
                if (Editor.SelectorHandler.SelectedObjects.Count == 1)
                {
                    Editor.SelectorHandler.SelectedObjects[0].Velocity = (byte)value;
                }
                else if (Editor.SelectorHandler.SelectedObjects.Count > 1)
                {
                    foreach (var note in Editor.SelectorHandler.SelectedObjects)
                    {
                        note.Velocity = (byte) value;
                    }
                }
            };
            // The callback loads the dial from the selection. One note gives its velocity; several
            // give the average, so velocities 100, 60 and 80 show 80, and the dial background
            // turns orange. With no selection it returns false.
            AddSelectorButton(dialVoylme, 2, dial =>
            {
                var selectedObjects = Editor.SelectorHandler.SelectedObjects;
                if (selectedObjects.Count == 1)
                {
                    var note = selectedObjects[0];

                    dialVoylme.Value = note.Velocity;

                    return true;
                }
                else if (selectedObjects.Count > 1)
                {
                    double avgVelocity = 0;
                    foreach (var note in selectedObjects)
                    {
                        avgVelocity += note.Velocity;
                    }
                    dialVoylme.Value = avgVelocity / selectedObjects.Count;
                    dialVoylme.BackgroundColor = Color.Orange;
                    return true;
                }

                return false;
            });

            // The pan dial spans -127 to 127, and its sign is flipped both when loading and when
            // storing. Dial value 40 stores Pan -40, and a note with Pan -40 reads back as 40.
            dialPan = new DialButton(GuiManager);
            dialPan.MinValue = -127;
            dialPan.MaxValue = 127;
            dialPan.OnValueChanged += (sender, value) =>
            {
                // Only the first selected note is written; the dial's callback returns true only
                // when exactly one note is selected.
                Editor.SelectorHandler.SelectedObjects[0].Pan = (sbyte)-value;
            };
            AddSelectorButton(dialPan, 2, dial =>
            {
                var selectedObjects = Editor.SelectorHandler.SelectedObjects;
                if (selectedObjects.Count == 1)
                {
                    var note = selectedObjects[0];

                    dialPan.Value = -note.Pan;

                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Event that is called when the buttons of the SelectorArea is pressed.
        /// </summary>
        /// <param name="x">PositionX</param>
        /// <param name="y">PositionY</param>
        private void SelectorButtonMouseStart(double x, double y)
        {
            mMousePosition.X = x;
            mMousePosition.Y = y;

            // The command captures the current pattern and selection at press time. The move
            // handlers update it, and SelectorButtonMouseRelease commits or drops it.
            mOngoingNoteTransforming = new TransformNoteCommand(HostContext.Application, Editor.SequencerArguments.CurrentPattern, Editor.SelectorHandler.SelectedObjects);
        }

        /// <summary>
        /// Is called when any selector button has been released.
        /// </summary>
        private void SelectorButtonMouseRelease()
        {
            // A release with no preceding press finds null and does nothing.
            if (mOngoingNoteTransforming != null)
            {
                // Only a transform whose FinishTransform returns true is added to undo/redo and
                // run. The field is cleared either way, so the next press starts fresh.
                if (mOngoingNoteTransforming.FinishTransform())
                {
                    HostContext.Application.Core.UndoRedo.AddAndRunCommand(mOngoingNoteTransforming);
                }

                mOngoingNoteTransforming = null;
            }
        }

        #endregion

        /// <summary>
        /// Called when this AreaHandler should be initialized. 
        /// </summary>
        /// <param name="application">The application this AreaHandler is associated with.</param>
        /// <param name="undoRedoManager">The undo redo manager.</param>
        public override void Initialize(HostContext application, UndoRedoManager undoRedoManager)
        {
            // Base initialization runs first. Then it subscribes to GUI updates (which stretch
            // recording notes), processed sequencer MIDI (forwarded to the holding-notes manager),
            // hardware keyboard notes, the manager's user-note event, and track and pattern
            // removal.
            base.Initialize(application, undoRedoManager);

            application.Application.Core.OnGUIUpdate += Core_OnGUIUpdate;
            application.Application.Core.SoundEngine.Sequencer.OnMidiMessageProcessed += Sequencer_OnMidiMessageProcessed;
            application.Application.Core.SoundEngine.MidiHandler.OnMidiKeyboardNotePressed += MidiHandler_OnMidiKeyboardNotePressed;
            mHoldingNotesManager.OnUserMidiKeyboardNotePressed += MidiHandler_User_OnMidiKeyboardNotePressed;
            HostContext.Application.Core.ZSController.OnTrackRemoved += SolutionFormatManager_OnTrackRemoved;
            HostContext.Application.Core.ZSController.OnPatternRemoved += SolutionFormatManager_OnPatternRemoved;

            PinchArea.Scale.Y = 3;
            PinchArea.Scale.X = 1;

            // GradientShine is the texture both the keys and the notes are drawn with.
            AddTexture(Textures.GradientShine);
        }

        /// <summary>
        /// Is called when the camera should animate to toggle between fill the area with all objects and a predefined area.
        /// </summary>
        public override void AnimateCameraToToggleFillObjects()
        {
            // The assignment flips the flag and then tests its new value. Starting from false, the
            // first call fills all objects, and the second frames the pattern's notes widened by
            // GetAbsoluteTrackPositionX(100), which is subtracted from add.X and added to add.X2.
            if (mAnimateCameraFillToggle = !mAnimateCameraFillToggle)
            {
                AnimateCameraToFillAllObjects();
            }
            else
            {
                var add = Vector4.Zero;
                {
                    var diff = -GetAbsoluteTrackPositionX(100);
                    add.X = diff;
                    add.X2 -= diff;
                }

                AnimateCameraToFillAllSequencesObjects(add);
            }
        }

        /// <summary>
        /// animates the camera to the bound of the given rectangle plus the given add.
        /// </summary>
        /// <param name="add">values to add</param>
        private void AnimateCameraToFillAllSequencesObjects(Vector4 add)
        {
            var area = GetFilledFromAllSequencesObjects();

            // An area shorter than CameraFillObjectMarginalHeight grows by half of that margin
            // both above and below.
            if (area.Height < CameraFillObjectMarginalHeight)
            {
                area.Y1 -= CameraFillObjectMarginalHeight / 2;
                area.Y2 += CameraFillObjectMarginalHeight / 2;
            }

            // An empty pattern leaves the bounds at Double.MaxValue and Double.MinValue from
            // GetFilledFromAllSequencesObjects; this branch then puts fixed bounds in their place.
            if(Double.IsInfinity(area.Width) || Double.IsInfinity(area.Height))
            {
                //special case

                area.X1 = -192;
                area.X2 = 3072;
                area.Y1 = -10;
                area.Y2 = MaxHeightIndexes + 10;
            }

            // The padding is always added after the special case: 96 before and 192 after in X,
            // one row on each side in Y, and then add. For example, notes spanning X 0 to 384 and
            // rows 40 to 52 end at X -96 to 576 and Y 39 to 53, if 12 rows is not below the
            // margin.
            area.X1 -= 96;
            area.X2 += 192;
            area.Y1 -= 1;
            area.Y2 += 1;

            AnimateCameraBoundTo(area + add);
        }

        /// <summary>
        /// Gets the rectangle that encapsulated all objects in the given collection.
        /// </summary>
        /// <returns>
        /// The rectangle that encapsulates all objects in the given collection
        /// </returns>
        private Vector4 GetFilledFromAllSequencesObjects()
        {
            // The bounds start inverted, low edges at MaxValue and high edges at MinValue, so the
            // first note sets every bound.
            Vector4 use;
            use = new Vector4();
            use.X1 = Double.MaxValue;
            use.X2 = Double.MinValue;
            use.Y1 = Double.MaxValue;
            use.Y2 = Double.MinValue;

            // Notes from every sequence of the pattern count, not only those of the current track.
            var col = SelectedPattern != null ? SelectedPattern.Sequences : null;
            if (col != null)
            {
                foreach (var o in col)
                {
                    foreach (var note in o.Notes)
                    {
                        if (note.Start < use.X1)
                        {
                            use.X1 = note.Start;
                        }

                        // The right edge uses DisplayLength, not Length.
                        if (note.Start + note.DisplayLength > use.X2)
                        {
                            use.X2 = note.Start + note.DisplayLength;
                        }

                        if (note.HeightPosition < use.Y1)
                        {
                            use.Y1 = note.HeightPosition;
                        }

                        // Each note covers one row, so HeightPosition h spans h to h + 1.
                        if (note.HeightPosition + 1 > use.Y2)
                        {
                            use.Y2 = note.HeightPosition + 1;
                        }
                    }
                }
            }

            // Reversed height mirrors rows against MaxHeightIndexes. With 119 and rows 40 to 53, Y
            // becomes 67 to 80.
            if (ReverseHeight == true)
            {
                double y1 = use.Y1;
                use.Y1 = MaxHeightIndexes - use.Y2 + 1;
                use.Y2 = MaxHeightIndexes - y1 + 1;
            }

            return use;
        }

        /// <summary>
        /// This overload drops the inside flag and the matched reference.
        /// </summary>
        private double GetBestTimelinePositionFromReferences(Sequence sequence)
        {
            bool isInside;
            Reference fromReference;
            return GetBestTimelinePositionFromReferences(sequence, out isInside, out fromReference);
        }

        /// <summary>
        /// The method returns the transport position relative to the first reference of the
        /// sequence's pattern that contains it (start inclusive, end exclusive). PpqPosition 1000
        /// inside a reference at 960 with DisplayLength 384 gives 40, inside true. With no match it
        /// returns the absolute PpqPosition, inside false and a null reference.
        /// </summary>
        private double GetBestTimelinePositionFromReferences(Sequence sequence, out bool inside, out Reference fromReference)
        {
            var timeInfo = HostContext.Application.Core.Time;
            foreach(var r in sequence.PatternParent.BelongsToReferences)
            {
                if(timeInfo.PpqPosition >= r.Start && timeInfo.PpqPosition < r.Start + r.DisplayLength)
                {
                    var ppq = timeInfo.PpqPosition - r.Start;
                    inside = true;
                    fromReference = r;
                    return ppq;
                }
            }
            inside = false;
            fromReference = null;
            return timeInfo.PpqPosition;
        }

        #region Midi
        
        /// <summary>
        /// Starts at -1. A new recorded pattern is created whenever this differs from the engine's
        /// RecordSession.
        /// </summary>
        private int mLastRecordSession = -1;
        
        /// <summary>
        /// Contains the notes that are being quick recorded.
        /// </summary>
        private Dictionary<byte, Note> mQuickRecordingNotes = new Dictionary<byte, Note>();

        /// <summary>
        /// Contains the sequences of the notes that are being quick recorded.
        /// </summary>
        private Dictionary<byte, Sequence> mQuickRecordingNotes_seq = new Dictionary<byte, Sequence>();

        /// <summary>
        /// Contains notes thats being recorded.
        /// </summary>
        private Dictionary<byte, Note> mRecordingNotes = new Dictionary<byte, Note>();

        /// <summary>
        /// Contains sequences thats being recorded.
        /// </summary>
        private Dictionary<byte, Sequence> mRecordingNotes_seq = new Dictionary<byte, Sequence>();

        /// <summary>
        /// Holds the reference each recorded note was placed under, keyed by MIDI note number.
        /// RecordNoteBegin and RecordNoteEnd add and remove entries in all three recording
        /// dictionaries together.
        /// </summary>
        private Dictionary<byte, Reference> mRecordingNotes_ref = new Dictionary<byte, Reference>();

        /// <summary>
        /// Each processed batch goes to the manager along with the current pattern and track; the
        /// manager keeps the PressedNotes counts that drive key and row highlighting.
        /// </summary>
        private void Sequencer_OnMidiMessageProcessed(List<MidiMessage> midiMessages)
        {
            mHoldingNotesManager.ProcessMessages(midiMessages, SelectedPattern, UseTrack);
        }

        /// <summary>
        /// Handles notes from the manager's user event by playing them directly on the current
        /// track's synthesizer and starting or ending recording. These notes are not kept in
        /// mOngoingNotes, and other statuses, or a track without a synthesizer, are ignored.
        /// </summary>
        private void MidiHandler_User_OnMidiKeyboardNotePressed(byte note, byte velocity, MidiStatus status, double deltaFrame)
        {
            if (UseTrack != null && UseTrack.DspSynthesizer != null)
            {
                if (status == MidiStatus.NoteOn)
                {
                    UseTrack.DspSynthesizer.PressNote(note, velocity, deltaFrame);

                    HandleRecordingBegin(note, velocity);
                }
                else if (status == MidiStatus.NoteOff)
                {
                    UseTrack.DspSynthesizer.ReleaseNote(note, velocity, deltaFrame);

                    HandleRecordingEnd(note);
                }
            }
        }

        /// <summary>
        /// A key can be both quick-recorded and recorded, so each dictionary is checked and
        /// finished on its own.
        /// </summary>
        private void HandleRecordingEnd(byte note)
        {
            if (mQuickRecordingNotes.ContainsKey(note))
            {
                QuickRecordNoteEnd(note);
            }

            if (mRecordingNotes.ContainsKey(note))
            {
                RecordNoteEnd(note);
            }
        }

        /// <summary>
        /// Engine recording takes priority: the QuickRecord tool is honored only while the engine
        /// is not recording.
        /// </summary>
        private void HandleRecordingBegin(byte note, byte velocity)
        {
            if (HostContext.Application.Core.SoundEngine.IsRecording)
            {
                var reference = GetOrCreatePatternReferenceForCurrentRecordingSession();

                if(reference != null)
                {
                    // The recorded pattern becomes the controller's selection, and notes go into
                    // its first sequence, the one
                    // GetOrCreatePatternReferenceForCurrentRecordingSession created.
                    HostContext.Application.Core.ZSController.SelectedPattern = reference.ReferencedToPattern;
                    var sequence = reference.ReferencedToPattern.Sequences[0];
                    RecordNoteBegin(reference, sequence, note, velocity);
                }
            }
            else if (Tool == ToolButton.QuickRecord)
            {
                // Quick recording may create a sequence for the current track in the current
                // pattern.
                var sequence = GetOrCreateSequenceFromTrack(Editor.SequencerArguments);

                if (sequence != null)
                {
                    QuickRecordNoteBegin(sequence, note, velocity);
                }
            }
        }

        private Reference GetOrCreatePatternReferenceForCurrentRecordingSession()
        {
            Reference reference = null;
            if (mLastRecordSession != HostContext.SoundEngineContext.RecordSession)
            {
                // The first note of a new record session creates a pattern and places it on the
                // sequencer's first empty track index.
                var pattern = HostContext.Application.Core.ZSController.CreatePattern("Recorded");
                var track = HostContext.Application.Core.SoundEngine.Sequencer.GetFirstEmptyTrackIndex();
                
                double ppqPos = HostContext.Application.Core.Time.PpqPosition;
                var timeInfo = HostContext.Application.Core.Time;
                // Rounds the position down to the start of its bar, where a bar is PpqResolution
                // times the numerator. With resolution 96, 4/4 and PpqPosition 1000, a bar is 384
                // and the reference starts at 768.
                ppqPos = (int)(timeInfo.PpqPosition / (timeInfo.PpqResolution * timeInfo.TimeSignatureNumerator)) * (timeInfo.PpqResolution * timeInfo.TimeSignatureNumerator);

                // The reference is kept in mLastRecordReference so later notes in the same session
                // reuse it instead of creating another pattern.
                reference = mLastRecordReference = HostContext.Application.Core.ZSController.CreateReference(pattern, ppqPos, 96, track);
                // This sequence links the current track to the new pattern, and
                // HandleRecordingBegin writes notes into Sequences[0].
                HostContext.Application.Core.SoundEngine.Sequencer.CreateSequence(Editor.SequencerArguments.CurrentTrack, reference.ReferencedToPattern);

                mLastRecordSession = HostContext.SoundEngineContext.RecordSession;
            }
            else
            {
                reference = mLastRecordReference;
            }
            return reference;
        }

        /// <summary>
        /// Holds the current record session's reference, which is reused until RecordSession
        /// changes.
        /// </summary>
        private Reference mLastRecordReference;

        /// <summary>
        /// Each GUI update stretches every held recording note to the current position, so it grows
        /// while the key is down. Quick-record notes measure against the pattern's permanent play
        /// position. Recorded notes use PpqPosition minus the reference start, so a note started at
        /// 40 in a reference at 960 gets length 100 when PpqPosition is 1100.
        /// </summary>
        private void Core_OnGUIUpdate()
        {
            //update quick record notes
            if (mQuickRecordingNotes.Count > 0)
            {
                foreach (var n in mQuickRecordingNotes)
                {
                    var seq = mQuickRecordingNotes_seq[n.Key];

                    double start = n.Value.Start; //start
                    double cpos = HostContext.Application.Core.SoundEngine.Sequencer.GetPermanentPatternPlayPosition(seq.PatternParent);
                    double end = cpos;

                    n.Value.Length = end - start;
                }
            }

            if (mRecordingNotes.Count > 0)
            {
                foreach (var n in mRecordingNotes)
                {
                    var seq = mRecordingNotes_seq[n.Key];

                    double start = n.Value.Start; //start
                    var refr = mRecordingNotes_ref[n.Key];
                    double cpos = HostContext.Time.PpqPosition - refr.Start;
                    double end = cpos;

                    n.Value.Length = end - start;
                }
            }
        }

        /// <summary>
        /// Quick recording works only while the sequence's pattern is a permanent pattern, and a
        /// key already being quick-recorded is ignored. The note starts at the pattern's play
        /// position with LastNoteLength as its provisional length.
        /// </summary>
        private void QuickRecordNoteBegin(Sequence sequence, byte note, byte velocity)
        {
            if (HostContext.Application.Core.SoundEngine.Sequencer.PermanentPatternContains(sequence.PatternParent) && !mQuickRecordingNotes.ContainsKey(note))
            {
                var cpos = HostContext.Application.Core.SoundEngine.Sequencer.GetPermanentPatternPlayPosition(sequence.PatternParent);

                var no = HostContext.Application.Core.ZSController.AddNote(sequence, cpos, Editor.LastNoteLength, note, velocity);

                mQuickRecordingNotes.Add(note, no);
                mQuickRecordingNotes_seq.Add(note, sequence);
            }
        }

        private void QuickRecordNoteEnd(byte note)
        {
            if (mQuickRecordingNotes.ContainsKey(note))
            {
                var obj = mQuickRecordingNotes[note];
                var seq = mQuickRecordingNotes_seq[note];

                var cpos = HostContext.Application.Core.SoundEngine.Sequencer.GetPermanentPatternPlayPosition(seq.PatternParent);

                // Instead of taking a negative length, the note then runs to the pattern end
                // reported by GetPositions.
                if (cpos < obj.Start) //in this case, pattern loop was in back steps!
                {
                    double start = 0, minLength = 0, end = 0;
                    seq.PatternParent.GetPositions(ref start, ref minLength, ref end);

                    obj.Length = end - obj.Start;
                }
                else
                {
                    var length = cpos - obj.Start;
                    obj.Length = length;
                }

                mQuickRecordingNotes.Remove(note);
                mQuickRecordingNotes_seq.Remove(note);
            }
        }

        /// <summary>
        /// A key that is already recording is ignored. The note's start is relative to the
        /// reference start, so PpqPosition 1000 in a reference at 960 starts it at 40.
        /// </summary>
        private void RecordNoteBegin(Reference reference, Sequence sequence, byte note, byte velocity)
        {
            if (!mRecordingNotes.ContainsKey(note))
            {
                var ppqPosition = HostContext.Application.Core.Time.PpqPosition - reference.Start;

                var no = HostContext.Application.Core.ZSController.AddNote(sequence, ppqPosition, Editor.LastNoteLength, note, velocity);

                mRecordingNotes.Add(note, no);
                mRecordingNotes_seq.Add(note, sequence);
                mRecordingNotes_ref.Add(note, reference);
            }
        }

        /// <summary>
        /// The key must be in all three recording dictionaries; HandleRecordingEnd checks
        /// mRecordingNotes first. A note started at 40 in a reference at 960 gets length 200 when
        /// PpqPosition is 1200.
        /// </summary>
        private void RecordNoteEnd(byte note)
        {
            var reference = mRecordingNotes_ref[note];
            var obj = mRecordingNotes[note];

            double currentPos = HostContext.Application.Core.Time.PpqPosition - reference.Start;
            double length = currentPos - obj.Start;

            obj.Length = length;

            mRecordingNotes.Remove(note);
            mRecordingNotes_seq.Remove(note);
            mRecordingNotes_ref.Remove(note);
        }

        /// <summary>
        /// Maps each key held from the hardware keyboard to the synthesizer instance it was pressed
        /// on, so the release reaches that same instance even if the track has changed since.
        /// </summary>
        private Dictionary<int, BaseDspPluginInstance> mOngoingNotes = new Dictionary<int, BaseDspPluginInstance>();
        /// <summary>
        /// Set when a selector button is pressed.
        /// </summary>
        private SharpDepend.Datatypes.Vector2 mMousePosition;
        /// <summary>
        /// The transform in progress between a selector button's press and release, null otherwise.
        /// </summary>
        private TransformNoteCommand mOngoingNoteTransforming;

        private void MidiHandler_OnMidiKeyboardNotePressed(byte note, byte velocity, MidiStatus status, double deltaFrame)
        {
            // All handling runs inside InvokeNowOrLater. A first NoteOn marks the key pressed in
            // the manager, plays it on the current track's synthesizer, remembers that instance
            // and starts recording.
            HostContext.Application.Core.ZSController.InvokeNowOrLater(() =>
            {
                if (UseTrack != null && UseTrack.DspSynthesizer != null && status == MidiStatus.NoteOn)
                {
                    // A NoteOn for a key that is already in mOngoingNotes releases it and removes
                    // the entry. The note is not pressed again.
                    if (mOngoingNotes.ContainsKey(note))
                    {
                        var held = mOngoingNotes[note];

                        mOngoingNotes.Remove(note);

                        mHoldingNotesManager.RemovePressedNote(note);

                        held.ReleaseNote(note, velocity, deltaFrame);

                        HandleRecordingEnd(note);
                    }
                    else
                    {
                        mHoldingNotesManager.AddPressedNote(note);

                        UseTrack.DspSynthesizer.PressNote(note, velocity, deltaFrame);

                        mOngoingNotes.Add(note, UseTrack.DspSynthesizer);

                        HandleRecordingBegin(note, velocity);
                    }
                }

                // NoteOff releases only keys found in mOngoingNotes, through the stored instance,
                // whether or not a track is selected now.
                if (status == MidiStatus.NoteOff)
                {
                    if (mOngoingNotes.ContainsKey(note))
                    {
                        var inst = mOngoingNotes[note];

                        mOngoingNotes.Remove(note);

                        mHoldingNotesManager.RemovePressedNote(note);

                        inst.ReleaseNote(note, velocity, deltaFrame);

                        HandleRecordingEnd(note);
                    }
                }
            });
        }
        #endregion

        #region Area Hooks

        /// <summary>
        /// Counts only the notes of the current sequence, and 0 when there is none;
        /// GetSequencerObject indexes the same list.
        /// </summary>
        public override int SequencerObjectCount()
        {
            if (Editor.SequencerArguments.CurrentSequence == null)
                return 0;

            return Editor.SequencerArguments.CurrentSequence.Notes.Count;
        }

        /// <summary>
        /// Valid only while a current sequence exists and index is below SequencerObjectCount.
        /// </summary>
        public override ITransformSequenceObject GetSequencerObject(int index)
        {
            return Editor.SequencerArguments.CurrentSequence.Notes[index];
        }

        /// <summary>
        /// Ten octaves of twelve keys give 120 key indexes, 0 to 119; IsBlackNote uses index % 12.
        /// </summary>
        public static readonly int TotalOctaves = 10;

        public static readonly int TotalNotes = 12 * TotalOctaves;

        public static readonly double NoteHeight = 10;

        /// <summary>
        /// Clearing goes through the SelectedPattern setter, so it runs the full pattern-change
        /// path.
        /// </summary>
        private void SolutionFormatManager_OnPatternRemoved(Pattern pattern)
        {
            if (SelectedPattern == pattern)
                SelectedPattern = null;
        }

        /// <summary>
        /// Removing a track only clears the current sequence when that sequence belongs to the
        /// track; CurrentTrack is left as it is.
        /// </summary>
        void SolutionFormatManager_OnTrackRemoved(Track track)
        {
            if (Editor.SequencerArguments.CurrentSequence != null)
            {
                if (Editor.SequencerArguments.CurrentSequence.ReferencedToTrack == track)
                {
                    Editor.SequencerArguments.CurrentSequence = null;
                }
            }
        }

        /// <summary>
        /// Keeps the selector frame aligned with the notes while the camera moves.
        /// </summary>
        protected override void OnCameraAnimation()
        {
            Editor.SelectorHandler.Update();
        }

        public override void MouseHover(double x, double y)
        {
            HoveredInfo<Note> info;
            MouseCursor cursor = Editor.MouseHover(x, y, out info);

            // The cursor from the editor's hover is passed to the host only for the Pen and Brush
            // tools.
            if(Tool == ToolButton.Pen || Tool == ToolButton.Brush)
            {
                HostContext.Application.Core.ZSController.HostApplication.InstrumentRollInterface.OnMouseCursorChange(cursor);
            }
        }

        public override void MouseLeave()
        {
            HostContext.Application.Core.ZSController.HostApplication.InstrumentRollInterface.OnMouseCursorChange(MouseCursor.Normal);
        }

        /// <summary>
        /// A touch in the key strip, X below the key's X2 of 100 and Y inside a key's row, presses
        /// that key through the manager for any touch id and returns at once.
        /// </summary>
        public override bool OnMouseDown(ref SharpDepend.Datatypes.TouchLocation location, int id, int touchCount)
        {
            var use = SharpDepend.Datatypes.Vector4.Default;
            for (int i = 0; i < TotalNotes; i++)
            {
                GetNote(i, ref use);

                if (location.X < use.X2)
                {
                    if (location.Y > use.Y1 && location.Y < use.Y2)
                    {
                        mHoldingNotesManager.UserPressedNote(id, (byte)i);
                        return true;
                    }
                }
            }

            // Only the primary touch (id 0) starts an editor gesture; other touches off the keys
            // are accepted with no further action.
            if (id == 0)
            {
                IsMouseDown = true;

                Editor.SequencerArguments.DeltaPositionX = 0;
                Editor.SequencerArguments.DeltaPositionY = 0;

                mStartX = Editor.SequencerArguments.PositionX = location.X;
                mStartY = Editor.SequencerArguments.PositionY = location.Y;
                Editor.SequencerArguments.MouseButton = location.MouseButton;

                SequenceObjectPickResult result;
                HoveredInfo<SoundEngine3.SequenceContent.Note> info;
                Editor.PickObject(location.X, location.Y, out result, out info);

                // When the picked object's CycleTouch returns true, panning is not forced here and
                // OnMouseUp will skip the editor's MouseUp.
                mCycleStartStopTouch = info != null && info.CycleTouch();

                //When holding the mouse button in left-click-mode, it will be panned
                if ((Tool == ToolButton.Pen || Tool == ToolButton.QuickRecord) && !mCycleStartStopTouch)
                {
                    // With Pen or QuickRecord the pinch area becomes movable and the button is
                    // rewritten to Center, whatever button was pressed.
                    PinchArea.Movable = true;
                    Editor.SequencerArguments.MouseButton = SharpDepend.Datatypes.MouseButton.Center;
                }
                else
                {
                    PinchArea.Movable = false;
                }

                Editor.MouseDown(Tool, Editor.SequencerArguments);
            }

            return true;
        }

        public override void OnMouseMove(ref SharpDepend.Datatypes.TouchLocation location, int id, int touchCount)
        {
            if (id == 0)
            {
                // The delta uses the position stored by the previous event, before it is updated.
                // With a start of 100, a previous 120 and a current 130, the delta is 20.
                Editor.SequencerArguments.DeltaPositionX = Editor.SequencerArguments.PositionX - mStartX;
                Editor.SequencerArguments.DeltaPositionY = Editor.SequencerArguments.PositionY - mStartY;

                Editor.SequencerArguments.PositionX = location.X;
                Editor.SequencerArguments.PositionY = location.Y;

                if (Tool == ToolButton.Pen || Tool == ToolButton.QuickRecord)
                {
                    //When holding the mouse button in left-click-mode, it will be panned
                    if (!mCycleStartStopTouch)
                    {
                        // The Center rewrite is reapplied on every move.
                        Editor.SequencerArguments.MouseButton = SharpDepend.Datatypes.MouseButton.Center;
                    }
                }

                Editor.MouseMove(Tool, Editor.SequencerArguments);
            }
        }

        public override void OnMouseUp(ref SharpDepend.Datatypes.TouchLocation location, int id, int touchCount)
        {
            // Every touch id tries to release a key it pressed in the strip, before the
            // primary-touch filter.
            mHoldingNotesManager.UserTryUnpressedNote(id);

            if (id == 0)
            {
                IsMouseDown = false;

                Editor.SequencerArguments.DeltaPositionX = Editor.SequencerArguments.PositionX - mStartX;
                Editor.SequencerArguments.DeltaPositionY = Editor.SequencerArguments.PositionY - mStartY;

                Editor.SequencerArguments.PositionX = location.X;
                Editor.SequencerArguments.PositionY = location.Y;

                // The editor gets MouseUp when the area is enabled, or with Pen or QuickRecord
                // even when disabled, unless the gesture began on a cycle touch.
                if (Enabled || Tool == ToolButton.Pen || Tool == ToolButton.QuickRecord)
                {
                    if(!mCycleStartStopTouch)
                        Editor.MouseUp(Tool, Editor.SequencerArguments);
                }
            }

            // The camera is pulled back to a valid bound after every release, for all touch ids.
            AnimateToValidCameraBound();
        }

        public override void OnMouseWheel(ref SharpDepend.Datatypes.TouchLocation location)
        {
            Editor.MouseWheel(ref location);
        }

        #endregion

        #region Rendering

        protected override void OnAreaRender()
        {
            // Notes are drawn first. Then every key whose PressedNotes count is above zero gets a
            // band across the full width in the pattern color at alpha 80.
            RenderNotes();

            var pattern = SelectedPattern;
            if (pattern != null)
            {
                for (int i = 0; i < mHoldingNotesManager.PressedNotes.Length; i++)
                {
                    if (mHoldingNotesManager.PressedNotes[i] > 0)
                    {
                        int j = i;

                        double minX = 0;
                        double maxX = GraphicsHost.GraphicsDevice.RenderWidth;
                        double minY = GetScreenPositionY(j);
                        double maxY = GetScreenPositionY(ReverseHeight ? j - 1 : j + 1);

                        var color = new Color();
                        color.PacketSigned = pattern.Color;
                        color.A = 80;

                        var add = new Vector4(minX, minY, maxX, maxY);

                        GraphicsHost.GraphicsDevice.Draw(ref add, color);
                    }
                }
            }
        }

        protected sealed override void RenderRows()
        {
            var g = GraphicsHost.GraphicsDevice;

            int minY = (int)MinHeightIndexes;
            int maxY = (int)MaxHeightIndexes;
            double x1 = GetScreenPositionX(0);
            double y1 = GetScreenPositionY(maxY);
            double y2 = GetScreenPositionY(minY);

            var whiteColor = GlobalColors.NoteWhite;
            var blackColor = GlobalColors.NoteBlack;
            var lineColor = GlobalColors.NoteLine;

            // Draws rows MinHeightIndexes + 1 to MaxHeightIndexes - 1, each spanning rows i - 1 to
            // i, colored by IsBlackNote, with a 1-pixel line along its Y2 edge.
            for (int i = minY + 1; i < maxY; i++)
            {
                double scrY1 = GetScreenPositionY(i - 1);
                double scrY2 = GetScreenPositionY(i);

                var value = new Vector4(x1, scrY1, g.RenderWidth, scrY2);
                value.SwapNegativeDimensions();

                //If the Y2 value is under 0, there is no more gain to draw it.
                if (value.Y2 < 0) break;

                //If the Y1 value is beyond the render height, the row is not visible.
                if (value.Y1 > g.RenderHeight) continue;

                if (IsBlackNote(i))
                {
                    g.Draw(ref value, blackColor);
                }
                else
                {
                    g.Draw(ref value, whiteColor);
                }

                value.Y1 = value.Y2 - 1;
                g.Draw(ref value, lineColor);
            }

            // The bar band width is PpqResolution × numerator × denominator × 2, halved when
            // drawn. At 96 in 4/4 that is 3072, drawn 1536 wide.
            double totalTimesigDenominator = HostContext.Application.Core.Time.PpqResolution * (HostContext.Application.Core.Time.TimeSignatureNumerator * HostContext.Application.Core.Time.TimeSignatureDenominator) * 2;

            var bound = new SharpDepend.Datatypes.Color(35, 124, 125, 126);

            double minX = 0;
            double maxX = GraphicsHost.GraphicsDevice.RenderWidth;

            // Bands repeat every PpqResolution × 32, which is 3072 at 96, whatever the time
            // signature.
            double diff = HostContext.Application.Core.Time.PpqResolution * 4 * 4 * 2;
            int startIndex = (int)GetTrackPositionX_NoSnap(minX);
            int totalDraw = (int)(((int)GetTrackPositionX_NoSnap(maxX) - startIndex) / diff) + 3;
            // The first band sits on the multiple of diff at or below the track X of the screen's
            // left edge. A left edge at 5000 with diff 3072 gives 3072. The loop starts one step
            // early and draws three extra to cover both edges.
            double startY = startIndex - startIndex % diff;

            for (int i = -1; i < totalDraw; i++)
            {
                double pos = startY + i * diff;

                // Band positions before the timeline start are skipped.
                if (pos < 0) continue;

                double scrX1 = GetScreenPositionX(pos);
                double scrX2 = GetScreenPositionX(pos + totalTimesigDenominator / 2);

                var size = new Vector4(scrX1, y1, scrX2, y2);

                GraphicsHost.GraphicsDevice.Draw(ref size, bound);
            }
        }

        /// <summary>
        /// Returns transparent when there is no pattern. Unpressed keys get fixed dark or white
        /// colors; pressed black keys get the pattern color scaled by 1.6, and pressed white keys
        /// the opaque pattern color.
        /// </summary>
        private Color GetNoteKeyColor(int i, bool pressed)
        {
            var pattern = SelectedPattern;
            if (pattern == null)
            {
                return Color.Transparent;
            }

            var color = new Color();
            color.PacketSigned = pattern.Color;
            color.A = 255;

            if (IsBlackNote(i))
            {
                if (!pressed)
                    return new Color(255, 33, 33, 33);
                else
                    return color * 1.6;
            }
            else
            {
                if (!pressed)
                    return new Color(255, 255, 255, 255);
                else
                    return color;
            }
        }        

        /// <summary>
        /// Fills only Y1, Y2 and X2, which is fixed at 100; X1 is left as the caller set it.
        /// </summary>
        private void GetNote(int key, ref SharpDepend.Datatypes.Vector4 keyBound)
        {
            keyBound.Y1 = GetScreenPositionY(key);
            keyBound.Y2 = GetScreenPositionY(ReverseHeight ? key - 1 : key + 1);
            keyBound.X2 = 100;
        }

        /// <summary>
        /// obj is expected to be a Note. It is visible only when its sequence belongs to UseTrack.
        /// </summary>
        public override bool IsSequenceObjectVisible(ITransformSequenceObject obj)
        {
            return ((obj as Note).BelongsToSequence.ReferencedToTrack == UseTrack);
        }

        #endregion

        #region RenderDrawLayers

        /// <summary>
        /// The key strip is drawn last, over the notes, using GradientShine tinted by
        /// GetNoteKeyColor. The loop stops once a key's Y2 is above the screen and skips keys below
        /// it.
        /// </summary>
        protected override void OnAreaRenderLast()
        {
            var g = GraphicsHost.GraphicsDevice;

            var screenKeySize = SharpDepend.Datatypes.Vector4.Default;

            for (int i = 0; i < TotalNotes; i++)
            {
                GetNote(i, ref screenKeySize);

                if (screenKeySize.Y2 < 0) break;
                if (screenKeySize.Y1 > g.RenderHeight) continue;

                var pressed = mHoldingNotesManager.PressedNotes[(byte)i] > 0;

                var texture = Textures.GradientShine;

                var color = GetNoteKeyColor(i, pressed);

                var dim = texture.Dimension;

                g.Draw(ref screenKeySize, color, texture, ref dim);
            }
        }

        /// <summary>
        /// With index 0 as C, remainders 1, 3, 6, 8 and 10 are the sharps, the black keys of a
        /// piano octave.
        /// </summary>
        private bool IsBlackNote(int index)
        {
            int mod = index % 12;

            switch (mod)
            {
                case 1:
                case 3:
                case 6:
                case 8:
                case 10: return true;
            }

            return false;
        }

        private void RenderNotes()
        {
            var pattern = SelectedPattern;
            if (pattern != null)
            {
                var seqs = pattern.Sequences;

                if (seqs != null)
                {
                    for (int j = 0; j < seqs.Count; j++)
                    {
                        var s = seqs[j];

                        // Every sequence of the pattern is drawn. Sequences of other tracks are
                        // drawn with hide set, and all of them draw normally when UseTrack is
                        // null.
                        if (UseTrack == null || UseTrack == s.ReferencedToTrack)
                        {
                            for (int i = 0; i < s.Notes.Count; i++)
                            {
                                var note = s.Notes[i];
                                RenderNote(note, false);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < s.Notes.Count; i++)
                            {
                                var note = s.Notes[i];
                                RenderNote(note, true);
                            }
                        }
                    }
                }
            }

        }

        private void RenderNote(Note note, bool hide)
        {
            double start = note.Start;
            double end = note.Start + note.Length;
            end = GetScreenPositionX(end);
            double minH = GetScreenPositionY(note.HeightPosition);
            double maxH = GetScreenPositionY(ReverseHeight ? note.HeightPosition - 1 : note.HeightPosition + 1);

            start = GetScreenPositionX(start);

            //Make the note visible if it's too small
            if (end <= start + 1)
            {
                end++;
            }

            // Hidden notes use a fixed color; the others use their pattern's color.
            var color = hide ? new Color(111, 211, 244, 222) : new Color(note.BelongsToSequence.PatternParent.Color);

            // Selection red replaces the base color. Hover then brightens each channel by 50,
            // capped at 255, so 200 becomes 250 and 230 becomes 255.
            if (IsObjectSelected(note))
            {
                color = new Color(255, 255, 90, 90);
            }

            if (Editor.HoveredNote == note)
            {
                color.R = (byte)Math.Min(color.R + 50, 255);
                color.G = (byte)Math.Min(color.G + 50, 255);
                color.B = (byte)Math.Min(color.B + 50, 255);
            }

            var dimension = new Vector4(start, minH, end, maxH);
            var dim = Textures.GradientShine.Dimension;

            GraphicsHost.GraphicsDevice.Draw(ref dimension, color, Textures.GradientShine, ref dim);

            // A second flat overlay at alpha 67 covers the half from Y1 to the note's center.
            dimension.Y2 = dimension.CenterY;
            color.A = 67;
            GraphicsHost.GraphicsDevice.Draw(ref dimension, color);
        }

        protected override void RenderTimelines()
        {
            RenderTimelinesShared(GraphicsHost.GraphicsDevice, SelectedPattern, HostContext, this, TimelineColor);
        }

        /// <summary>
        /// Draws the permanent-pattern playhead at its play position, in the idle color when idle.
        /// Then it scans references from last to first and draws a transport playhead for each of
        /// this pattern's references containing PpqPosition, end inclusive. 1000 in a reference at
        /// 960 draws at pattern X 40. The limit of 16 counts matching references, not drawn lines.
        /// </summary>
        internal static void RenderTimelinesShared(SharpDepend.IGraphicsDevice device, Pattern pattern, DspPlugins.HostContext context, IBaseAreaInterface area, Color timelineColor)
        {
            var se = context.Application.Core.SoundEngine.Sequencer;

            if (se.PermanentPatternContains(pattern))
            {
                Color pcol = GlobalColors.TimelinePermanentColor;

                if (se.IsPermanentPatternIdle(pattern))
                    pcol = GlobalColors.TimelinePermanentIdleColor;

                var scrX = area.GetScreenPositionX(se.GetPermanentPatternPlayPosition(pattern));
                var value = new Vector4(scrX - 1, 0, scrX + 2, device.RenderHeight);
                device.Draw(ref value, pcol);
            }

            var ppqPosition = context.Application.Core.Time.PpqPosition;

            int num = 16;
            for (int i = se.References.Count - 1; i >= 0; i--)
            {
                var reference = se.References[i];

                if (num > 0 && reference.ReferencedToPattern == pattern)
                {
                    num--;

                    if (ppqPosition >= reference.Start && ppqPosition <= reference.Start+reference.DisplayLength)
                    {
                        double scrX = area.GetScreenPositionX(context.Application.Core.Time.PpqPosition - reference.Start);
                        var valueR = new Vector4(scrX - 1, 0, scrX + 2, device.RenderHeight);
                        device.Draw(ref valueR, timelineColor);
                    }
                }
            }
        }

        private static void AutoFollow(SharpDepend.IGraphicsDevice device, DspPlugins.HostContext context, IBaseAreaInterface area)
        {
            // cp is PpqPosition rounded down to a multiple of PpqResolution, so 1000 becomes 960
            // at 96.
            double cp = context.Application.Core.Time.PpqPosition - context.Application.Core.Time.PpqPosition % context.Application.Core.Time.PpqResolution;

            // While playing with no camera animation and no mouse down, the camera is animated to
            // the unrounded PpqPosition once that rounded position is off screen.
            if (!area.IsCameraInAnimation && !area.IsMouseDown && context.Application.Core.SoundEngine.IsPlaying)
            {
                double scrX = area.GetScreenPositionX(cp);
                if (scrX < 0 || scrX > device.RenderWidth)
                {
                    area.AnimateCameraPositionTo(context.Application.Core.Time.PpqPosition);
                }
            }
        }

        protected override void OnUpdatedAfterMouseMove()
        {
            // Keeps the selector frame aligned after each mouse move.
            Editor.SelectorHandler.Update();
        }

        #endregion
    }
}
