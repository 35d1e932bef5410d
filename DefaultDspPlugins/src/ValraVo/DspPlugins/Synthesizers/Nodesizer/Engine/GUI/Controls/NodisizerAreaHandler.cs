/*
 * Lets the user place, drag, duplicate, group, delete and enter the modules of the current module
 * container on a two-dimensional track area, by supplying the area handler's object list and a
 * nested editor. The objects shown are the sub-modules of the container the nodisizer is currently
 * in, each drawn through its ModulePanel after its track position is converted to screen
 * coordinates. A drag on a selector button starts by recording the unsnapped track position and
 * creating a TransformModuleCommand. Every move then feeds that command the total offset from the
 * start, and on release the command goes to the undo history only if it reports a change.
 * Duplicate and remove skip protected modules, run as one undoable command, and warn afterwards if
 * any were skipped.
 */
using SharpDepend.Datatypes;
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDepend;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspHost;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands;
using ValraVo.Graphics.Components;
using ValraVo.Sequencer;
using SoundEngine3.SequenceContent;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;
using ValraVo.Touch.Events;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.Graphics.GUI;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls
{
    public class NodisizerAreaHandler : AreaHandler<TrackAreaArgs, ModulePanel, BasicSequenceState>
    {
        /// <summary>
        /// The nodisizer whose current container supplies every shown object and whose UndoRedo
        /// receives every command this handler builds.
        /// </summary>
        BaseModulizerUI mNodisizer;

        /// <summary>
        /// Assigned only in OnCreateEditorInstance; the constructor calls Initialize on it, so it
        /// must already be set when the constructor body runs.
        /// </summary>
        NodisizerEditor mNodisizerEditor;

        /// <summary>
        /// Lưu tọa độ hiện tại.
        /// </summary>
        SharpDepend.Datatypes.Vector2 mMousePosition;
        /// <summary>
        /// Đối tượng chuyển đổi đang chạy.
        /// </summary>
        TransformModuleCommand mOngoingReferenceTransforming;

        /// <summary>
        /// Lưu lại vị trí of track X tại thời điểm click chọn.
        /// </summary>
        double mTrackXStart;
        /// <summary>
        /// Lưu lại vị trí of track Y tại thời điểm click chọn.
        /// </summary>
        double mTrackYStart;

        /// <summary>
        /// Only the four drag buttons are kept as fields; unmark, duplicate, zoomIn, group and
        /// rmModule exist only as locals inside OnSelectorInitialized.
        /// </summary>
        Button left;
        Button move;
        Button right;
        Button upDown;


        /// <summary>
        /// Turns the base editor's clone, create, pick and transform requests into nodisizer
        /// commands. Its own mNodisizer stays null until Initialize is called, and OnCreatedObject,
        /// OnPickedSequeneObject and OnCreatedTransforCommandObject all use it.
        /// </summary>
        internal class NodisizerEditor : BaseSequencerEditor<TrackAreaArgs, ModulePanel, BasicSequenceState>
        {
            BaseModulizerUI mNodisizer;

            NodisizerAreaHandler mBaseArea;

            public NodisizerEditor(NodisizerAreaHandler baseArea, double sequenceObjectHeight) : base(baseArea, sequenceObjectHeight)
            {
                if (baseArea == null) throw new ArgumentNullException("baseArea");

                mBaseArea = baseArea;
            }

            internal void Initialize(BaseModulizerUI nodisizer)
            {
                if (nodisizer == null) throw new ArgumentNullException("nodisizer");

                mNodisizer = nodisizer;
            }

            /// <summary>
            /// Duplicates through the outer handler, so protected modules are skipped and the copy
            /// is undoable. It then maps the new modules back to panels by scanning every shown
            /// panel, so the result follows container order, and a new module that is not in the
            /// current container gets no panel.
            /// </summary>
            protected override IEnumerable<ModulePanel> OnCloned(IEnumerable<ModulePanel> objects)
            {
                var result = mBaseArea.DuplicateModules(objects);

                var allModulePanels = new List<ModulePanel>();
                for (int i = 0, count = mBaseArea.SequencerObjectCount(); i < count; i++)
                {
                    var modulePanel = (ModulePanel)mBaseArea.GetSequencerObject(i);
                    if (result.Contains(modulePanel.Module))
                    {
                        allModulePanels.Add(modulePanel);
                    }
                }

                return allModulePanels;
            }

            /// <summary>
            /// A module is added only if CreateModule returns one; otherwise nothing is added and
            /// null is returned. The new module starts 100 track units wide and one row high at the
            /// pressed point, e.g. a press at (20, 3) gives the range (20, 3, 120, 4). The panel is
            /// looked up from AddedModule after the command has run.
            /// </summary>
            protected override ModulePanel OnCreatedObject(double x, double y)
            {
                var newModule = mNodisizer.CreateModule();
                if(newModule != null)
                {
                    var range = new Vector4(x, y, x + 100, y + 1);
                    var cmd = new AddModuleCommand(mNodisizer, range, newModule);
                    mNodisizer.UndoRedo.AddAndRunCommand(cmd);

                    return mNodisizer.GetModulePanel(cmd.AddedModule);
                }

                return null;
            }

            protected override void OnPickedSequeneObject(ModulePanel sequenceObject)
            {
                mNodisizer.UpdateModuleForEdit(sequenceObject.Module);
            }

            /// <summary>
            /// Transforms started by the base editor use TransformModuleCommandV1, while the
            /// selector buttons build a TransformModuleCommand in SelectorButtonMouseStart.
            /// </summary>
            protected override BaseTransformCommand<ModulePanel, BasicSequenceState> OnCreatedTransforCommandObject(IEnumerable<ModulePanel> objects)
            {
                return new TransformModuleCommandV1(Application, mNodisizer, mBaseArea, objects);
            }

            protected override void OnInitialized()
            {
                
            }

            protected override void OnRemovedObject(ModulePanel obj)
            {
            }
        }

        public NodisizerAreaHandler(BaseModulizerUI nodisizer, double sequenceObjectHeight) : base(sequenceObjectHeight)
        {
            if (nodisizer == null) throw new ArgumentNullException("nodisizer");

            mNodisizer = nodisizer;

            MaxHeightIndexes = 100;

            CameraFillObjectMarginalHeight = 1.0;

            // mNodisizerEditor is assigned only by OnCreateEditorInstance, so this call depends on
            // that override having run during base construction; if it has not, the field is null
            // here.
            mNodisizerEditor.Initialize(mNodisizer);

            CurrentSnap = Snaps.NoSnap;

            RenderSimpleRows = false;
        }

        /// <summary>
        /// Index i maps to the i-th sub-module of the container the nodisizer currently shows, so
        /// after GoInto the same indexes refer to the entered container's modules. The index must
        /// be below SequencerObjectCount, which reads the count of the same list.
        /// </summary>
        public override ITransformSequenceObject GetSequencerObject(int index)
        {
            var module = mNodisizer.CurrentModuleContainer.SubModules[index];
            return mNodisizer.GetModulePanel(module);
        }

        public override int SequencerObjectCount()
        {
            return mNodisizer.CurrentModuleContainer.SubModules.Count;
        }

        public override void MouseHover(double x, double y)
        {

        }

        public override void MouseLeave()
        {

        }

        /// <summary>
        /// Repositions every panel from track to screen coordinates on each render, before drawing
        /// it. Width and height are the difference of two converted edges, so zoom and scroll scale
        /// them: a module with Start 10 and DisplayLength 5 gets Width = screen(15) - screen(10).
        /// Null panels are skipped.
        /// </summary>
        protected override void OnAreaRender()
        {
            var count = SequencerObjectCount();
            for (int i = 0; i < count; i++)
            {
                ModulePanel module = (ModulePanel)GetSequencerObject(i);

                if(module != null)
                {
                    module.X = GetScreenPositionX(module.Start);
                    module.Y =  GetScreenPositionY(module.HeightPosition);
                    module.Width = GetScreenPositionX(module.Start + module.DisplayLength) - module.X;
                    module.Height = GetScreenPositionY(module.HeightPosition + module.DisplayHeight) - module.Y;

                    module.Render(GraphicsHost.GraphicsDevice, ScreenParent);
                }
            }
        }

        /// <summary>
        /// Builds the buttons shown beside a selection. Left, move, right and up-down share one
        /// drag pattern. On press the start track position is stored, the sequencer arguments are
        /// set, screen movement begins and the transform command is created. Each move passes the
        /// full offset from the press, not the step since the last move. On release screen movement
        /// ends and the command is committed. zoomIn and group also pass AddSelectorButton a
        /// predicate that is evaluated against the current selection.
        /// </summary>
        protected override void OnSelectorInitialized()
        {
            var color = Color.DarkGray;
            // An alpha of 180 leaves the buttons partly transparent over the track area.
            color.A = 180;

            left = new Button(GuiManager);
            left.SetButtonColor(color);
            left.setTextureIcon("Images/Icons/arrow_left.png");
            left.Events.OnMousePressing += (sender, x, y, id) =>
            {
                // X is stored unsnapped so that Snap is applied once, to the offset, instead of to
                // each endpoint.
                mTrackXStart = GetTrackPositionX_NoSnap(x);
                mTrackYStart = GetTrackPositionY(y);

                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                BeginProcessScreenMovement(Editor.SequencerArguments);
                // Must run after the start positions are stored. It creates
                // mOngoingReferenceTransforming, which the moving handler dereferences without a
                // null check.
                this.SelectorButtonMouseStart(x, y);
            };
            left.Events.OnMouseMoving += (sender, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                ProcessScreenMovement(Editor.SequencerArguments);
                // The offset is measured from the press, e.g. a press at track X 4.0 with the
                // pointer now at 6.5 gives DeltaMoveLeft(Snap(2.5)).
                mOngoingReferenceTransforming.DeltaMoveLeft(Snap(GetTrackPositionX_NoSnap(x) - mTrackXStart));

                Editor.SelectorHandler.Update();
            };
            left.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);
                this.SelectorButtonMouseRelease();
            };
            left.Width = 80;
            left.Height = 80;
            AddSelectorButton(left, 0);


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
                this.SelectorButtonMouseStart(x, y);
            };
            move.Events.OnMouseMoving += (sender, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                ProcessScreenMovement(Editor.SequencerArguments);
                // This is the only drag that passes both axes; the Y offset is not passed through
                // Snap.
                mOngoingReferenceTransforming.DeltaMove(Snap(GetTrackPositionX_NoSnap(x) - mTrackXStart), GetTrackPositionY(y) - mTrackYStart);

                Editor.SelectorHandler.Update();
            };
            move.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);
                this.SelectorButtonMouseRelease();
            };
            move.Width = 80;
            move.Height = 80;
            AddSelectorButton(move, 0);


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
                this.SelectorButtonMouseStart(x, y);
            };
            right.Events.OnMouseMoving += (sender, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                ProcessScreenMovement(Editor.SequencerArguments);
                mOngoingReferenceTransforming.DeltaMoveRight(Snap(GetTrackPositionX_NoSnap(x) - mTrackXStart));
                Editor.SelectorHandler.Update();

                // Unlike left and move, right and up-down also refresh the selector buttons after
                // each move.
                UpdateSelectorButtons();
            };
            right.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);
                this.SelectorButtonMouseRelease();
            };
            right.Width = 80;
            right.Height = 80;
            AddSelectorButton(right, 0);


            var unmark = new Button(GuiManager);
            unmark.SetButtonColor(color);
            unmark.setTextureIcon("Images/Icons/icon_unmark.png");
            unmark.OnClicked += (a, b, c, d) =>
            {
                // Only clears the selection; no command is added, so this is not recorded in the
                // undo history.
                Editor.SelectorHandler.ClearSelection();
            };
            unmark.Width = 80;
            unmark.Height = 80;
            AddSelectorButton(unmark, 1);


            upDown = new Button(GuiManager);
            upDown.SetButtonColor(color);
            upDown.setTextureIcon("Images/Icons/arrow_down.png");
            upDown.Events.OnMousePressing += (sender, x, y, id) =>
            {
                mTrackXStart = GetTrackPositionX_NoSnap(x);
                mTrackYStart = GetTrackPositionY(y);

                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                BeginProcessScreenMovement(Editor.SequencerArguments);
                this.SelectorButtonMouseStart(x, y);
            };
            upDown.Events.OnMouseMoving += (sender, x, y, id) =>
            {
                Editor.SequencerArguments.PositionX = x;
                Editor.SequencerArguments.PositionY = y;
                ProcessScreenMovement(Editor.SequencerArguments);

                // Only the Y offset is used; mTrackXStart is recorded on press but not read here.
                mOngoingReferenceTransforming.DeltaMoveUpDown(GetTrackPositionY(y) - mTrackYStart);

                this.Editor.SelectorHandler.Update();

                UpdateSelectorButtons();
            };
            upDown.Events.OnMouseUnpressing += (a, b, c, d) =>
            {
                EndProcessScreenMovement(Editor.SequencerArguments);
                this.SelectorButtonMouseRelease();
            };
            upDown.Width = 80;
            upDown.Height = 80;
            AddSelectorButton(upDown, 1);


            var duplicate = new Button(GuiManager);
            duplicate.SetButtonColor(color);
            duplicate.setTextureIcon("Images/Icons/icon_x2.png");
            duplicate.OnClicked += (a, b, c, d) =>
            {
                var selectedModules = Editor.SelectorHandler.SelectedObjects;

                // Protected modules are left out and reported by DuplicateModules itself.
                this.DuplicateModules(selectedModules);
            };
            duplicate.Width = 80;
            duplicate.Height = 80;
            AddSelectorButton(duplicate, 1);

            var zoomIn = new Button(GuiManager);
            zoomIn.SetButtonColor(color);
            zoomIn.setTextureIcon("Images/Icons/zoomin.png");
            zoomIn.OnClicked += (a, b, c, d) =>
            {
                // The predicate below shows this button only when exactly one IModuleContainer is
                // selected, so index 0 is that single module.
                var selectedModule = Editor.SelectorHandler.SelectedObjects[0];

                mNodisizer.GoInto(selectedModule.Module);
            };
            zoomIn.Width = 80;
            zoomIn.Height = 80;
            AddSelectorButton(zoomIn, 1, sender =>
            {
                if(Editor.SelectorHandler.SelectedObjects.Count == 1 && 
                    Editor.SelectorHandler.SelectedObjects[0].Module is IModuleContainer)
                {
                    return true;
                }

                return false;
            });

            var group = new Button(GuiManager);
            group.SetButtonColor(color);
            group.setText("Group");
            group.OnClicked += (a, b, c, d) =>
            {
                var selectedModule = Editor.SelectorHandler.SelectedObjects;

                mNodisizer.MakeGroup(selectedModule);
            };
            group.Width = 80;
            group.Height = 80;
            AddSelectorButton(group, 1, sender =>
            {
                // Grouping is offered only for two or more selected modules.
                return Editor.SelectorHandler.SelectedObjects.Count > 1;
            });


            var rmModule = new Button(GuiManager);
            rmModule.SetButtonColor(color);
            rmModule.setTextureIcon("Images/Icons/delete.png");
            rmModule.OnClicked += (a, b, c, d) =>
            {
                var selectedObjects = Editor.SelectorHandler.SelectedObjects;

                RemoveModules(selectedObjects);
                // The selector is updated after the removal command has run.
                this.Editor.SelectorHandler.Update();
            };
            rmModule.Width = 80;
            rmModule.Height = 80;
            AddSelectorButton(rmModule, 1);

        }

        /// <summary>
        /// Filters out protected modules, then runs one DuplicateModuleCommand through the undo
        /// history even when nothing is left to copy, and returns its NewModules. The warning comes
        /// after the command has run, so the unprotected modules of a mixed selection are still
        /// copied. For example, three selected modules with one protected give two copies and one
        /// warning.
        /// </summary>
        public IEnumerable<BaseModule> DuplicateModules(IEnumerable<ModulePanel> modulePanels)
        {
            if (modulePanels == null) throw new ArgumentNullException("modulePanels");

            bool protectedFound = false;
            // Count() enumerates modulePanels once for the capacity, and the loop enumerates it
            // again.
            var selectedModules = new List<BaseModule>(modulePanels.Count());
            foreach (var modulePanel in modulePanels)
            {
                if (!mNodisizer.Modulizer.mModuleManager.IsProtectedModule(modulePanel.Module))
                {
                    selectedModules.Add(modulePanel.Module);
                }
                else
                {
                    protectedFound = true;
                }
            }

            var cmd = new DuplicateModuleCommand(this, mNodisizer, selectedModules);
            mNodisizer.UndoRedo.AddAndRunCommand(cmd);
            if (protectedFound)
            {
                SharpDepend.Manager.DialogManager.Show("Can not duplicate protected module.", "Duplicate module", DialogIcon.Warning);
            }
            return cmd.NewModules;
        }

        /// <summary>
        /// Every removal is merged into one EmptyCommand, so a single undo restores all modules
        /// removed by one call. Protected modules are skipped, with one warning at the end.
        /// </summary>
        private void RemoveModules(IEnumerable<ModulePanel> modulePanels)
        {
            if (modulePanels == null) throw new ArgumentNullException("modulePanels");

            bool protectedFound = false;
            var cmd = new EmptyCommand("Removed modules.");
            foreach (var modulePanel in modulePanels)
            {
                if (!mNodisizer.Modulizer.mModuleManager.IsProtectedModule(modulePanel.Module))
                {
                    var removeCmd = new RemoveModuleCommand(this, mNodisizer, modulePanel.Module);
                    cmd.Merge(removeCmd);
                }
                else
                {
                    protectedFound = true;
                }
            }

            mNodisizer.UndoRedo.AddAndRunCommand(cmd);

            if (protectedFound)
            {
                SharpDepend.Manager.DialogManager.Show("Can not remove protected module.", "Remove module", DialogIcon.Warning);
            }
        }

        /// <summary>
        /// Called on every drag press. It replaces any earlier command with one built from the
        /// selection at press time.
        /// </summary>
        private void SelectorButtonMouseStart(double x, double y)
        {
            mMousePosition.X = x;
            mMousePosition.Y = y;
            mOngoingReferenceTransforming = new TransformModuleCommand(HostContext.Application, mNodisizer, this, Editor.SelectorHandler.SelectedObjects);
        }

        /// <summary>
        /// The command reaches the undo history only when FinishTransform returns true. The field
        /// is cleared either way, so the next press starts fresh.
        /// </summary>
        private  void SelectorButtonMouseRelease()
        {
            if (mOngoingReferenceTransforming != null)
            {
                if (mOngoingReferenceTransforming.FinishTransform())
                {
                    mNodisizer.UndoRedo.AddAndRunCommand(mOngoingReferenceTransforming);
                }
                mOngoingReferenceTransforming = null;
            }
        }

        /// <summary>
        /// Keeps the selector in step with the panels, whose screen positions change after mouse
        /// movement and during camera animation.
        /// </summary>
        protected override void OnUpdatedAfterMouseMove()
        {
            Editor.SelectorHandler.Update();
        }

        protected override void OnCameraAnimation()
        {
            this.Editor.SelectorHandler.Update();
        }

        protected override void RenderTimelines()
        {
        }

        /// <summary>
        /// Called by the base class; the editor is also stored so the constructor can Initialize it
        /// with the nodisizer.
        /// </summary>
        protected override BaseSequencerEditor<TrackAreaArgs, ModulePanel, BasicSequenceState> OnCreateEditorInstance()
        {
            mNodisizerEditor = new NodisizerEditor(this, SequenceObjectHeight);
            return mNodisizerEditor;
        }
    }
}
