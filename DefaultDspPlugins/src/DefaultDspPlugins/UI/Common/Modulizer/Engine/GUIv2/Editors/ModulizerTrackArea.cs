/*
 * Draws and edits a graph of modules inside a sequencer-style track area. Each submodule of the
 * current container becomes a panel placed on the canvas, and its control surface is briefly
 * resized into that panel so it can be drawn and receive pointer input. An overlay layer then
 * draws input and output sockets, waveform previews and the curved wires between them. A press
 * either starts dragging a wire from an input socket or is queued on a CallQueue, which the render
 * pass drains while the controls still hold their in-canvas bounds. Dropping a wire on a
 * compatible output, or outside the area, issues an undoable connect or disconnect command.
 * Selector buttons move, resize, duplicate, group, enter or remove the selected modules through
 * the same undo/redo stack.
 */
using DefaultDspPlugins.UI.Common;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Sequencer;
using SharpDepend;
using SharpDepend.Classes.Threading;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ValraVo.Commands;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.DspPlugins.Synthesizers;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using static ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.InputModuleParameter;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Manager;
using ValraVo.Sequencer;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;
using ValraVo.Touch.Events;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    /// <summary>
    /// Area handler whose sequence objects are module panels. A panel's Start and DisplayLength
    /// give its horizontal extent in track units, and its HeightPosition and DisplayHeight give its
    /// vertical extent.
    /// </summary>
    public class ModulizerTrackArea : AreaHandler<TrackAreaArgs, ITransformSequenceObject, BasicSequenceState>
    {
        /// <summary>
        /// Host UI. Every query for the current container, module panels, control surfaces, the
        /// toolbox and the undo/redo stack goes through it.
        /// </summary>
        private ModulizerUIv2 mNodisizer = null;
        /// <summary>
        /// Assigned in OnCreateEditorInstance, then handed the host by the constructor.
        /// </summary>
        private NodisizerEditor mNodisizerEditor = null;
        /// <summary>
        /// Set on the first frame whose render width is nonzero. It gates the one-time binding of
        /// the layer graphics to the device.
        /// </summary>
        private bool mGUIInited = false;
        /// <summary>
        /// Input socket being dragged as a wire. While it is non-null, pointer moves only steer the
        /// wire end and are not passed to the controls.
        /// </summary>
        private ModuleInput mSelectedInput = null;
        /// <summary>
        /// Output the dragged input was connected to at press time. MouseUp passes it to the
        /// connect command as the previous source, and DrawLayer checks it to decide whether to
        /// draw a free wire.
        /// </summary>
        private ModuleOutput mSelectedInputLastConnectedOutput = null;
        /// <summary>
        /// Screen point where the dragged wire ends. PickInput and PickOutput set it to the pointer
        /// position on a hit and to NaN on a miss.
        /// </summary>
        private Vector2 mSelectedInputDrawPosition = Vector2.Zero;
        /// <summary>
        /// One label reused for every module name and socket name in a frame. OnSelectorInitialized
        /// creates it, so that must run before the first render.
        /// </summary>
        private Label mLabel = null;
        /// <summary>
        /// True from the start of MouseDown until the end of MouseUp.
        /// </summary>
        private bool mMouseDown = false;
        /// <summary>
        /// Press position recorded when a selector button drag starts.
        /// </summary>
        private Vector2 mMousePosition = Vector2.Zero;
        /// <summary>
        /// Passes through the host's front-end offset; no state is kept here.
        /// </summary>
        internal double FrontEndPositionX
        {
            get{return mNodisizer.FrontEndPositionX;}
        }
        internal double FrontEndPositionY
        {
            get{return mNodisizer.FrontEndPositionY;}
        }
        /// <summary>
        /// Socket lists per module, filled by RefreshCache. For group modules only the visible
        /// inputs and outputs are stored, so indices here match what is drawn.
        /// </summary>
        private Dictionary<BaseModule, CachedModuleInfo> mData = new Dictionary<BaseModule, CachedModuleInfo>();
        /// <summary>
        /// Shape batch for the overlay of sockets and wires. It is bound to the device in
        /// GraphicsHost_DeviceLoaded, and every DrawLayer pass closes it with EndDraw, early
        /// returns included.
        /// </summary>
        private ShapesManager mLayerGraphics = new ShapesManager();

        /// <summary>
        /// Throws ArgumentNullException when the host is null, before any field is set.
        /// </summary>
        public ModulizerTrackArea(ModulizerUIv2 nodisizer,double sequenceObjectHeight):base(sequenceObjectHeight)
        {
            if (nodisizer == null)
            {
                throw new ArgumentNullException("nodisizer");
            }
            this.mNodisizer = nodisizer;
            this.MaxHeightIndexes = 100;
            this.CameraFillObjectMarginalHeight = 1;
            // mNodisizerEditor is assigned in OnCreateEditorInstance and must already be set when
            // this line runs.
            this.mNodisizerEditor.Initialize(nodisizer);
            this.CurrentSnap = Snaps.NoSnap;
            this.RenderSimpleRows = false;
        }
        
        /// <summary>
        /// Maps an index in the current container's submodules to that module's panel. As a side
        /// effect it makes sure the module has a front-end control, so any module queried here gets
        /// one. The index is expected to lie below SequencerObjectCount().
        /// </summary>
        public override ITransformSequenceObject GetSequencerObject(int index)
        {
            BaseModule module = this.mNodisizer.CurrentModuleContainer.SubModules[index];
            // The panel is fetched before the control is added, and that same panel object is
            // returned.
            ITransformSequenceObject obj = this.mNodisizer.GetModulePanel(module);
            //Add gui module if not already.
            if (this.mNodisizer.GetModuleUIPanel(module) == null)
            {
                this.mNodisizer.AddModuleToFrontEnd(module, true);
            }
            return obj;
        }
        /// <summary>
        /// Follows the current container, so entering a group changes which modules the area lists
        /// and renders.
        /// </summary>
        public override int SequencerObjectCount()
        {
            return this.mNodisizer.CurrentModuleContainer.SubModules.Count;
        }

        /// <summary>
        /// Hover is ignored. Pointer routing for controls and wires goes through MouseDown,
        /// MouseMove and MouseUp.
        /// </summary>
        public override void MouseHover(double x, double y)
        {

        }

        public override void MouseLeave()
        {

        }

        private List<ModuleInput> mTmpInputs = new List<ModuleInput>();
        private List<ModuleOutput> mTmpOutputs = new List<ModuleOutput>();
        private List<ModuleInput> mTmpInputs2 = new List<ModuleInput>();
        private List<ModuleOutput> mTmpOutputs2 = new List<ModuleOutput>();
        /// <summary>
        /// Panel and control pairs drawn this frame. The list is rebuilt on every render and read
        /// by the queued pointer calls, which run under the same lock, so they always see the
        /// current frame's controls.
        /// </summary>
        private List<KeyValuePair<TrackModulePanel, ModuleUIPanel>> mCurrentModuleUIPanels = new List<KeyValuePair<TrackModulePanel, ModuleUIPanel>>();
        /// <summary>
        /// Queue of pointer handlers that run inside the render pass. The queue object also serves
        /// as the lock that guards queueing and the render loop.
        /// </summary>
        private CallQueue mCallQueuer = new CallQueue();
        
        /// <summary>
        /// Order per frame: bind the device once, place and draw each panel, fit each control into
        /// its panel and draw it, run the queued pointer calls, put every control back to its own
        /// bounds, then draw the socket and wire layer outside the lock.
        /// </summary>
        protected override void OnAreaRender()
        {
            // A render width of zero means the device is not ready yet, so the check repeats each
            // frame until it is.
            if (this.mGUIInited == false && this.GraphicsHost.GraphicsDevice.RenderWidth != 0)
            {
                this.mGUIInited = true;
                this.GraphicsHost_DeviceLoaded();
            }
            int numObjects = this.SequencerObjectCount();
            mCurrentModuleUIPanels.Clear();
            // Capacity only grows to the object count and never shrinks, so Add does not
            // reallocate during the loop.
            mCurrentModuleUIPanels.Capacity = Math.Max(mCurrentModuleUIPanels.Capacity, numObjects);
            lock (mCallQueuer)
            {
                for (int i = 0; i < numObjects; i++)
                {
                    // Every sequencer object is cast to TrackModulePanel; any other type throws
                    // InvalidCastException.
                    TrackModulePanel p = (TrackModulePanel)this.GetSequencerObject(i);
                    if (p != null)
                    {
                        // Converts track units to screen pixels. For example, with Start 2 and
                        // DisplayLength 3, the width is the screen X of 5 minus the screen X of 2,
                        // so zooming scales the panel.
                        p.X = this.GetScreenPositionX(p.Start);
                        p.Y = this.GetScreenPositionY(p.HeightPosition);
                        p.Width = this.GetScreenPositionX(p.Start + p.DisplayLength) - p.X;
                        p.Height = this.GetScreenPositionY(p.HeightPosition + p.DisplayHeight) - p.Y;
                        p.Render(this.GraphicsHost.GraphicsDevice, this.ScreenParent);
                        ModuleUIPanel gui = this.mNodisizer.GetModuleUIPanel(p.Module);
                        // A module without a control shows only its name, centred vertically with
                        // a height capped at 50. For example, with RealY 100 and RealHeight 200
                        // the label is 50 high at Y = 100 + 100 − 25 = 175.
                        if (gui == null)
                        {
                            mLabel.X = p.RealX;
                            mLabel.Width = p.RealWidth;
                            mLabel.Height = Math.Min(50, p.RealHeight);
                            mLabel.Y = p.RealY + p.RealHeight * 0.5 - mLabel.Height * 0.5;
                            mLabel.Text = p.Module.Name;
                            mLabel.Render(this.GraphicsHost.GraphicsDevice, this.ScreenParent);
                        }
                        else
                        {
                            // Saves the control's own bounds and fits it into the panel. The saved
                            // bounds are appended to mOriginals in the same order as the pairs in
                            // mCurrentModuleUIPanels.
                            Vector4 originalPos = ReformModule(p, gui, false);
                            mOriginals.Add(originalPos);
                            mCurrentModuleUIPanels.Add(new KeyValuePair<TrackModulePanel, ModuleUIPanel>(p, gui));
                            // The flag is raised only for this render, with a Refresh after each
                            // change, so outside this pass the control is in its normal state.
                            p.Module._IsRenderInTrackArea = true;
                            gui.Refresh();
                            gui.Render(this.GraphicsHost.GraphicsDevice, this.ScreenParent, false);
                            p.Module._IsRenderInTrackArea = false;
                            gui.Refresh();
                        }
                    }
                }

                // Pointer calls are queued by MouseDown/MouseMove/MouseUp and are run here, after
                // the controls have their in-canvas bounds and before they are restored, so hit
                // tests match what was just drawn. They run on every frame, so releases and hover
                // moves are delivered as soon as they arrive.
                mCallQueuer.CallAll();

                //Deform
                int j = 0;
                // j advances only for panels that have a control, matching the order in which the
                // first loop filled mOriginals. Both loops must therefore see the same set of
                // controls for each panel to get its own bounds back.
                for (int i = 0; i < numObjects; i++)
                {
                    TrackModulePanel p = (TrackModulePanel)this.GetSequencerObject(i);
                    if (p != null)
                    {
                        ModuleUIPanel gui = this.mNodisizer.GetModuleUIPanel(p.Module);
                        if (gui != null)
                        {
                            DeformModule(gui, mOriginals[j++]);
                        }
                    }
                }
                // Emptied so the next frame starts with no saved bounds.
                mOriginals.Clear();
            }

            //Layer
            this.DrawLayer(this.GraphicsHost.GraphicsDevice);
        }
        /// <summary>
        /// Switches the control to absolute units and returns its old bounds in corner form (X, Y,
        /// X+Width, Y+Height). The new size is a square with side min(RealWidth − 40, RealHeight −
        /// 40), centred on the panel's X and Width. For example, with RealWidth 300 and RealHeight
        /// 200, w = 260 and h = 160, so the side is 160; with X 0 and Width 300, the control's X is
        /// 150 − 80 = 70. With fakeIntersection set, the control is rendered to DummyDevice, so it
        /// lays itself out without drawing anything.
        /// </summary>
        private SharpDepend.Datatypes.Vector4 ReformModule(TrackModulePanel panel,  ModuleUIPanel moduleUIPanel,bool fakeIntersection)
        {
            moduleUIPanel.DimensionInProcent = false;
            SharpDepend.Datatypes.Vector4 originBounds = new Vector4(moduleUIPanel.X, moduleUIPanel.Y, moduleUIPanel.X + moduleUIPanel.Width, moduleUIPanel.Y + moduleUIPanel.Height);
            double marginalHorizontal = 40;
            double marginalVertical = 40;
            double w = panel.RealWidth - marginalHorizontal;
            double h = panel.RealHeight - marginalVertical;
            double dimension = w > h ? h : w;
            moduleUIPanel.X = panel.X + panel.Width * 0.5 - dimension * 0.5;
            moduleUIPanel.Y = panel.Y + panel.Height * 0.5 - dimension * 0.5;
            moduleUIPanel.Width = dimension;
            moduleUIPanel.Height = dimension;
            if (fakeIntersection == true)
            {
                moduleUIPanel.Render(DummyDevice.Instance, this.ScreenParent, false);
            }
            return originBounds;
        }
        /// <summary>
        /// Undoes ReformModule. It restores percent mode, and the Width and Height of the
        /// corner-form vector give back the sizes that were saved.
        /// </summary>
        private static void DeformModule(ModuleUIPanel moduleUIPanel, SharpDepend.Datatypes.Vector4 bound)
        {
            moduleUIPanel.DimensionInProcent = true;
            moduleUIPanel.X = bound.X;
            moduleUIPanel.Y = bound.Y;
            moduleUIPanel.Width = bound.Width;
            moduleUIPanel.Height = bound.Height;
        }

        /// <summary>
        /// Bounds saved by ReformModule in render order. The restore loop reads them back and then
        /// clears the list.
        /// </summary>
        private FastStructList<Vector4> mOriginals = new FastStructList<Vector4>();
        /// <summary>
        /// Graphics device whose members all do nothing. It reports not ready and zero size,
        /// returns null for its display and textures, and ignores event subscriptions. Its single
        /// shared Instance serves as a render target that draws nothing.
        /// </summary>
        private class DummyDevice : IGraphicsDevice
        {
            public static readonly DummyDevice Instance = new DummyDevice();
            bool IGraphicsDevice.Enable { get => false; set { } }
            IGraphicsDisplay IGraphicsDevice.GraphicsDisplay => null;

            bool IGraphicsDevice.ManualRendering => false;

            bool IGraphicsDevice.Ready => false;

            int IGraphicsDevice.RenderHeight => 0;

            bool IGraphicsDevice.RenderTextures { get => false; set { } }

            int IGraphicsDevice.RenderWidth => 0;

            ReadOnlyCollection<Texture> IGraphicsDevice.Textures => null;

            event Action IGraphicsDevice.OnManualRender { add { } remove { } }
            event Action IGraphicsDevice.ResolutionChanged { add { } remove { } }

            void IGraphicsDevice.BeginRender()
            {
            }

            void IGraphicsDevice.DisposeDevice()
            {
            }

            void IGraphicsDevice.Draw(ref Vector4 rectangle, Color color)
            {
            }

            void IGraphicsDevice.Draw(ref Vector4 rectangle, Color color, Texture texture, ref Vector4 destinationTextureUV)
            {
            }

            void IGraphicsDevice.DrawCircle(Vector2 position, double radius, Color color)
            {
            }

            void IGraphicsDevice.DrawLine(Vector2 start, Vector2 end, Color color)
            {
            }

            void IGraphicsDevice.DrawTriangles(FastStructList<Vector2> vertices, FastStructList<ushort> indices, FastStructList<Color> colors)
            {
            }

            void IGraphicsDevice.EndRender()
            {
            }

            void IGraphicsDevice.Initialize(IGraphicsDisplay graphicsDisplay)
            {
            }

            void IGraphicsDevice.RegisterTexture(Texture texture)
            {
            }

            void IGraphicsDevice.ResetClip()
            {
            }

            void IGraphicsDevice.SetClip(Vector4 plane)
            {
            }

            void IGraphicsDevice.SetViewportSize(double width, double height)
            {
            }

            void IGraphicsDevice.UnregisterTexture(Texture texture)
            {
            }

            void IGraphicsDevice.UpdateTexture(Texture texture)
            {
            }
        }
        #region Events
        /// <summary>
        /// Handles a press in priority order. Outside the host area it freezes touch and stops. On
        /// an input socket it starts a wire drag and freezes touch. Otherwise it queues the press
        /// for the controls, and the first control that claims it freezes touch and stops the rest
        /// from seeing it.
        /// </summary>
        internal void MouseDown(double x, double y, int id)
        {
            this.mMouseDown = true;
            
            if (this.mNodisizer.IsInArea(x, y) == false)
            {
                // Disables the area's own touch handling for the rest of the gesture; MouseUp
                // re-enables it on every path.
                this.Freeze(true);
                return;
            }
            // Cleared before picking so a previous drag's source output cannot carry over to this
            // one.
            this.mSelectedInputLastConnectedOutput = null;
            this.mSelectedInput = this.PickInput(x, y, out this.mSelectedInputDrawPosition);
            if(this.mSelectedInput != null)
            {
                // Remembered so the connect command can record the connection the input had before
                // this drag.
                this.mSelectedInputLastConnectedOutput = this.mSelectedInput.FromOutput;
                this.Freeze(true);
                return;
            }
            lock (mCallQueuer)
            {
                // The closure captures x, y and id and runs during the next render pass, against
                // the controls' in-canvas bounds.
                this.mCallQueuer.QueueCall(() =>
                {
                    foreach (var item in mCurrentModuleUIPanels)
                    {
                        ModuleUIPanel gui = item.Value;
                        if (gui.MouseDown(x, y, id))
                        {
                            this.Freeze(true);
                            return;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// During a wire drag only the wire end moves; DrawLayer draws the new wire on the next
        /// frame. Otherwise every drawn control receives the move, since no control can claim it.
        /// </summary>
        internal void MouseMove(double x, double y, int id)
        {
            if (this.mSelectedInput != null)
            {
                this.mSelectedInputDrawPosition = new Vector2(x, y);
                return;
            }
            lock (mCallQueuer)
            {
                this.mCallQueuer.QueueCall(() =>
                {
                    foreach (var item in mCurrentModuleUIPanels)
                    {
                        ModuleUIPanel gui = item.Value;
                        gui.MouseMove(x, y, id);
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// For a wire drag, a drop inside the area connects only if it hits an output that is not
        /// already the input's source, accepts this input and would not create a cycle. A drop
        /// outside the area disconnects the input, and any other drop changes nothing. Without a
        /// drag, every control gets the release through the queue. Touch is re-enabled and the
        /// press flag cleared on all paths.
        /// </summary>
        internal void MouseUp(double x, double y, int id)
        {
            if (this.mSelectedInput != null)
            {
                if (this.mNodisizer.IsInArea(x, y))
                {
                    // Overwrites the wire end position with the release point, or with NaN on a
                    // miss.
                    ModuleOutput pick = this.PickOutput(x, y, out this.mSelectedInputDrawPosition);
                    if (pick != null && this.mSelectedInput.FromOutput != pick)
                    {
                        if (pick.PossibleToConnect(this.mSelectedInput))
                        {
                            if (pick.CheckCircularConnection(this.mSelectedInput) == false)
                            {
                                //Only without circular link, the operation is valid
                                this.Connect(pick, this.mSelectedInput, this.mSelectedInputLastConnectedOutput);
                                this.mSelectedInputLastConnectedOutput = null;
                            }
                        }
                    }
                }
                else
                {
                    // Dropping a wire outside the area removes the input's connection through an
                    // undoable command.
                    this.Disconnect(mSelectedInput);
                }
                // Ends the drag, so the next MouseMove goes back to the controls.
                this.mSelectedInput = null;
            }
            else
            {
                lock (mCallQueuer)
                {
                    this.mCallQueuer.QueueCall(() =>
                    {
                        for (int i = 0; i < mCurrentModuleUIPanels.Count; i++)
                        {
                            ModuleUIPanel gui = mCurrentModuleUIPanels[i].Value;
                            gui.MouseUp(x, y, id);
                        }
                    });
                }
            }
            this.Freeze(false);
            this.mMouseDown = false;
        }
        #endregion
        #region Interactive
        /// <summary>
        /// true turns the area's touch handling off; false turns it back on.
        /// </summary>
        private void Freeze(bool freeze)
        {
            this.TouchEnabled = freeze == true ? false : true;
        }
        #endregion

        /// <summary>
        /// With exactly one selected panel the toolbox edits that panel's module; with none or
        /// several it is cleared. Each selected object is cast to TrackModulePanel.
        /// </summary>
        protected override void OnSelectionUpdated()
        {
            if (this.mNodisizer != null)
            {
                if (this.Editor.SelectorHandler.SelectedObjects.Count == 1)
                {
                    var module = ((TrackModulePanel)this.Editor.SelectorHandler.SelectedObjects[0]).Module;
                    this.mNodisizer.Backend.Toolbox.SetModuleForEdit(module);
                }
                else
                {
                    this.mNodisizer.Backend.Toolbox.SetModuleForEdit(null);
                }
            }
        }

        #region Node Connection
        /// <summary>
        /// Goes through the undo/redo stack, so the disconnection can be undone.
        /// </summary>
        private void Disconnect(ModuleInput input)
        {
            DisconnectOutputCommand cmd = new DisconnectOutputCommand(this.mNodisizer, input);
            this.mNodisizer.UndoRedo.AddAndRunCommand(cmd);
        }
        /// <summary>
        /// Connecting to an automated parameter input first asks for confirmation. The dialog
        /// returns at once; the connection is made later, only when the private overload receives
        /// Ok. The array passed to it holds output, input and previous output, in that order. Any
        /// other input is connected straight away through an undoable command.
        /// </summary>
        public void Connect(ModuleOutput output, ModuleInput connectToInput, ModuleOutput wasConnectedToPeviousOutput)
        {
            if (connectToInput is Input_ModuleInput input &&
                ((ParameterProperties)input.Owner).IsAutomated == true)
            {
                DialogManager.Show("This input is automated and will be lost if you continue connect this input. No undo can be done, do you want to continue?", "Connection", DialogButtons.OkCancel, DialogIcon.Information, Connect, new object[] { output, connectToInput, wasConnectedToPeviousOutput });
                return;
            }
            ConnectOutputCommand cmd = new ConnectOutputCommand(this.mNodisizer, output, connectToInput, wasConnectedToPeviousOutput);
            this.mNodisizer.UndoRedo.AddAndRunCommand(cmd);
        }
        /// <summary>
        /// Dialog callback. It unpacks the array in the same order it was built, and any button
        /// other than Ok drops the request.
        /// </summary>
        private void Connect(DialogButtonResult clickedButton, object parameter)
        {

            object[] parameters = (object[])parameter;
            ModuleOutput output = (ModuleOutput)parameters[0];
            ModuleInput connectToInput = (ModuleInput)parameters[1];
            ModuleOutput wasConnectedToPeviousOutput = (ModuleOutput)parameters[2];
            if (clickedButton == DialogButtonResult.Ok)
            {
                ConnectOutputCommand cmd = new ConnectOutputCommand(this.mNodisizer, output, connectToInput, wasConnectedToPeviousOutput);
                this.mNodisizer.UndoRedo.AddAndRunCommand(cmd);
            }
        }
        #endregion // Node Connection

        #region Manipulating
        /// <summary>
        /// Scans the current container's modules in order, using cached socket lists, and returns
        /// the first input whose centre lies within the socket's bound height of the pointer. With
        /// a height cap of 40, the bound is 38 high, so the hit radius is 38 while the drawn
        /// circle's radius is 20. On a miss it returns null and a NaN position.
        /// </summary>
        private ModuleInput PickInput(double x, double y, out Vector2 position)
        {
            foreach (var module in this.mNodisizer.CurrentModuleContainer.SubModules)
            {
                var inputs = GetCachedInputs(module);
                foreach (var input in inputs)
                {
                    Vector4 bounds = GetInputBound(input, out bool isAccessible);
                    if (isAccessible)
                    {
                        Vector2 position1 = new Vector2(bounds.CenterX, bounds.CenterY);
                        Vector2 position2 = new Vector2(x, y);
                        double distanceBetween = Vector2.DistanceBetween(position1, position2);
                        if (distanceBetween <= bounds.Height)
                        {
                            position = position2;
                            return input;
                        }
                    }
                }
            }
            position = Vector2.NaN;
            return null;
        }
        /// <summary>
        /// Same test as PickInput, applied to outputs on the right edge of each module.
        /// </summary>
        private ModuleOutput PickOutput(double x, double y, out Vector2 position)
        {
            foreach (var module in this.mNodisizer.CurrentModuleContainer.SubModules)
            {
                var outputs = GetCachedOutputs(module);
                foreach (var output in outputs)
                {
                    Vector4 bounds = GetOutputBound(output, out bool isAccessible);
                    if (isAccessible)
                    {
                        Vector2 position1 = new Vector2(bounds.CenterX, bounds.CenterY);
                        Vector2 position2 = new Vector2(x, y);
                        double distanceBetween = Vector2.DistanceBetween(position1, position2);
                        if (distanceBetween <= bounds.Height)
                        {
                            position = position2;
                            return output;
                        }
                    }
                }
            }
            position = Vector2.NaN;
            return null;
        }
        #endregion //Manipulating
        #region Cache
        /// <summary>
        /// Walks every module the manager holds, not only the current container's. It adds entries
        /// for modules it has not seen and resets the lists of all entries, using the visible
        /// subsets for group modules.
        /// </summary>
        internal void RefreshCache()
        {
            foreach (var module in this.mNodisizer.mModuleManager.Modules)
            {
                if (this.mData.ContainsKey(module) == false)
                {
                    this.mData.Add(module, new CachedModuleInfo());
                }
                this.mData[module].Inputs = module.Inputs;
                if (module is GroupModule)
                {
                    this.mData[module].Inputs = (module as GroupModule).GetVisibleInputs();
                }
                this.mData[module].Outputs = module.Outputs;
                if (module is GroupModule)
                {
                    this.mData[module].Outputs = (module as GroupModule).GetVisibleOutputs();
                }

            }
        }
        /// <summary>
        /// A cache miss triggers a full refresh. A module the manager does not hold is still
        /// missing afterwards, and the dictionary indexer then throws KeyNotFoundException.
        /// </summary>
        private IList<ModuleInput> GetCachedInputs(BaseModule module)
        {
            if (this.mData.ContainsKey(module) == false)
            {
                this.RefreshCache();
            }
            return this.mData[module].Inputs;
        }
        /// <summary>
        /// True when the module is a direct submodule of any ancestor of currentGroup, checked one
        /// parent at a time upward. It is false once a group with no parent is reached. Each
        /// ancestor is expected to be a GroupModule.
        /// </summary>
        private bool ModuleExistOutsideThisGroup(GroupModule currentGroup, BaseModule module)
        {
            if (currentGroup.ParentModule == null)
            {
                return false;
            }
            if ((currentGroup.ParentModule as GroupModule).SubModules.Contains(module) == true)
            {
                return true;
            }
            return this.ModuleExistOutsideThisGroup(currentGroup.ParentModule as GroupModule, module);
        }
        private IList<ModuleOutput> GetCachedOutputs(BaseModule module)
        {
            if (this.mData.ContainsKey(module) == false)
            {
                this.RefreshCache();
            }
            return this.mData[module].Outputs;
        }
        /// <summary>
        /// Socket lists stored for one module.
        /// </summary>
        private class CachedModuleInfo
        {
            public IList<ModuleInput> Inputs;
            public IList<ModuleOutput> Outputs;
        }
        #endregion // Cache
        #region Drawing

        /// <summary>
        /// Draws the overlay for each panel: outputs down the right edge, inputs down the left,
        /// names beside each socket, and wires between them. Label alpha comes from the pinch
        /// scale: alpha = max(scale) × 0.35, clamped to [0, 1] and cubed when below 1. For example,
        /// scale 2 gives 0.7, cubed to 0.343, while scale 3 gives 1.05, which clamps to full
        /// opacity, so names fade as the view zooms out.
        /// </summary>
        private void DrawLayer(IGraphicsDevice device)
        {
            this.mLayerGraphics.BeginDraw();
            double alpha = Math.Max(this.PinchArea.Scale.X, this.PinchArea.Scale.Y) * 0.35;
            alpha = Math.Min(1, Math.Max(0, alpha));
            if (alpha < 1)
            {
                alpha = alpha * alpha * alpha;
            }
            this.mLabel.TextColor = new Color(1, 1, 1, alpha);
            int numObjects = this.SequencerObjectCount();
            for (int i = 0; i < numObjects; i++)
            {
                TrackModulePanel p = (TrackModulePanel)this.GetSequencerObject(i);
                if (p != null)
                {
                    Vector4 moduleBounds = new Vector4(p.RealX, p.RealY, p.RealX + p.RealWidth, p.RealY + p.RealHeight);
                    // A minimum of 5 pixels in each direction keeps the socket slots from
                    // collapsing when a panel is tiny on screen.
                    if (moduleBounds.Width < 5)
                    {
                        moduleBounds.Width = 5;
                    }
                    if (moduleBounds.Height < 5)
                    {
                        moduleBounds.Height = 5;
                    }
                    double maxConnectWidth = Math.Max(moduleBounds.Width / 3, 40);
                    double height = 40;
                    IList<ModuleInput> inputs = GetCachedInputs(p.Module);
                    IList<ModuleOutput> outputs = GetCachedOutputs(p.Module);
                    int currentIndex = 0;

                    if (outputs.Count > 0)
                    {
                        // Each socket gets an equal slice of the panel height, with its circle
                        // height capped at 40. For example, a 200-high panel with 4 outputs has
                        // slices of 50, and output i spans Y1 + 50i + 1 to Y1 + 50i + 39.
                        double inputPadding = moduleBounds.Height / outputs.Count;
                        height = Math.Min(40, moduleBounds.Height / outputs.Count);
                        foreach (var output in outputs)
                        {
                            // A module ID of −1 makes the pass refresh the cache, close the shape
                            // batch and stop; the remaining sockets are drawn on a later frame.
                            if (output.Module.ID == -1)
                            {
                                this.RefreshCache();
                                this.mLayerGraphics.EndDraw();
                                return;
                            }
                            double partial = currentIndex * inputPadding;
                            double x1 = moduleBounds.X2;
                            double y1 = moduleBounds.Y1 + partial + 1;
                            double x2 = moduleBounds.X2;
                            double y2 = moduleBounds.Y1 + partial + height - 1;

                            Vector4 bounds = new Vector4(x1, y1, x2, y2);
                            double radius = height * 0.5;
                            // Brightness factor from 1 to 3: 1 + 4 × VisualForce when connected,
                            // capped at 3. For example, a VisualForce of 0.25 gives 2.
                            double alphaform = Math.Min(3, 1 + (output.IsConnected ? output.VisualForce * 4 : 0));
                            Color color = GetColor(output);
                            Color c = color * alphaform;
                            // MIDI sockets use the force-scaled type colour with full alpha. Other
                            // types draw with black and the boosted colour, and add a waveform
                            // preview of the output buffer across the socket.
                            if (output.ActualType == IOType.Midi)
                            {
                                c = color * (output.VisualForce * 4);
                                c.A = 255;
                                this.mLayerGraphics.DrawFilledCircle(bounds.CenterX, bounds.CenterY, radius, c, color);
                            }
                            else
                            {
                                this.mLayerGraphics.DrawFilledCircle(bounds.CenterX, bounds.CenterY, radius, Color.Black, c);
                                this.DrawWaves(mLayerGraphics, (int)(x1 - radius), (int)(x2 + radius), (int)y1, (int)y2, output.AudioBuffer.Buffer, c);
                            }


                            // The output's name sits just right of the socket circle.
                            this.mLabel.X = bounds.X2 + radius;
                            this.mLabel.Y = bounds.Y1;
                            this.mLabel.Width = this.ScreenParent.Width;
                            this.mLabel.Height = bounds.Height;
                            this.mLabel.Text = output.ShortName;
                            this.mLabel.BackgroundColor = Color.Transparent;
                            this.mLabel.Render(this.GraphicsHost.GraphicsDevice, this.ScreenParent);
                            currentIndex++;
                            //Draw Output connection to other modules out of the module scope
                            foreach (var input in output.ConnectedInputs)
                            {
                                if (ModuleExistOutsideThisGroup(this.mNodisizer.CurrentModuleContainer, input.Module))
                                {
                                    Vector2 a = new Vector2(this.mLabel.X, bounds.CenterY);
                                    Vector2 b = new Vector2(this.GraphicsHost.GraphicsDevice.RenderWidth, bounds.CenterY);
                                    this.mLayerGraphics.DrawLine(a.X, a.Y, b.X, b.Y, GetColor(output));
                                }
                            }
                        }
                    }

                    if (inputs.Count > 0)
                    {
                        currentIndex = 0;
                        double inputPadding = moduleBounds.Height / inputs.Count;
                        height = Math.Min(40, moduleBounds.Height / inputs.Count);
                        foreach (var input in inputs)
                        {
                            if (input.Module.ID == -1)
                            {
                                this.RefreshCache();
                                this.mLayerGraphics.EndDraw();
                                return;
                            }
                            double partial = currentIndex * inputPadding;
                            double x1 = moduleBounds.X1;
                            double y1 = moduleBounds.Y1 + partial + 1;
                            double x2 = moduleBounds.X1;
                            double y2 = moduleBounds.Y1 + partial + height - 1;
                            double radius = height * 0.5;
                            Vector4 bounds = new Vector4(x1, y1, x2, y2);
                            bool connectedState = input.IsConnected;
                            // An input's brightness follows the force of the output feeding it.
                            double alphaform = Math.Min(3, 1 + (connectedState ? input.FromOutput.VisualForce * 4 : 0));
                            Color color = GetColor(input) * alphaform;
                            this.mLayerGraphics.DrawFilledCircle(bounds.CenterX, bounds.CenterY, radius, Color.Black, color);

                            currentIndex++;
                            bool isAccessible;
                            Vector4 inputBound = GetInputBound(input, out isAccessible);
                            bool isInputAccessible = isAccessible; ;
                            // If the source output has no panel in the current container, the wire
                            // runs from the left edge of the screen to the socket. Otherwise a
                            // curved wire joins the left side of the input circle to the right
                            // side of the output circle. While this input is being dragged, the
                            // wire's output end follows the pointer instead.
                            if (connectedState == true)
                            {
                                Vector4 outputBound = GetOutputBound(input.FromOutput, out isAccessible);
                                bool isOutputAccessible = isAccessible;
                                if (isOutputAccessible == false)
                                {
                                    Vector2 a = new Vector2(0, inputBound.CenterY);
                                    Vector2 b = new Vector2(inputBound.CenterX, inputBound.CenterY);
                                    this.mLayerGraphics.DrawLine(a.X, a.Y, b.X, b.Y, color);
                                }
                                else
                                {
                                    double outputRadius = outputBound.Height * 0.5;
                                    Vector2 a = new Vector2(inputBound.X1 - radius, inputBound.CenterY);
                                    Vector2 b = new Vector2(outputBound.X2 + outputRadius, outputBound.CenterY);
                                    if (input == this.mSelectedInput)
                                    {
                                        b = this.mSelectedInputDrawPosition;
                                    }
                                    DrawCurvedLine(this.mLayerGraphics, a, b, color);
                                }
                            }
                            else if (this.mSelectedInputLastConnectedOutput == null && this.mSelectedInput == input)
                            {
                                Vector2 a = new Vector2(inputBound.X1 - radius, inputBound.CenterY);
                                DrawCurvedLine(this.mLayerGraphics, a, this.mSelectedInputDrawPosition, color);
                            }


                            this.mLabel.X = 0;
                            this.mLabel.Y = bounds.Y1;
                            this.mLabel.Width = this.ScreenParent.Width;
                            this.mLabel.Height = bounds.Height;
                            this.mLabel.Text = input.ShortName;
                            // The first render, with a null device, is there so
                            // LastCalculatedTextWidth reflects this name. The second render
                            // right-aligns the name just left of the socket circle.
                            this.mLabel.Render(null, this.ScreenParent);
                            this.mLabel.X = bounds.X1 - radius - this.mLabel.LastCalculatedTextWidth;
                            this.mLabel.Render(this.GraphicsHost.GraphicsDevice, this.ScreenParent);
                        }
                    }

                }
            }
            this.mLayerGraphics.EndDraw();
        }

        /// <summary>
        /// Samples the buffer once per pixel column with a stride of Length / width. Each value is
        /// negated because screen Y grows downward, then clamped to ±1 and halved, so the trace
        /// stays within the socket height around its centre. For example, width 40 and 256 samples
        /// give a stride of 6.4, so column 10 reads sample 64. With a width of 0 the loop does not
        /// run.
        /// </summary>
        private void DrawWaves(ShapesManager canvas, int left, int right, int top, int bottom, double[] audio, Color color)
        {
            var width = right - left;
            var height = bottom - top;
            double center = top + (bottom - top) * 0.5;
            double ff = (double)audio.Length / width;
            Vector2 t1 = Vector2.Zero;


            for (int j = 0; j < width; j++)
            {
                Vector2 t2 = Vector2.Zero;
                double val = -audio[(int)(j * ff)];
                val = Math.Min(1, Math.Max(-1, val)) * 0.5;
                t2.X = left + j;
                t2.Y = center + val * height;
                if (j != 0)
                    canvas.DrawLine(t1.X, t1.Y, t2.X, t2.Y, color, 0.7);
                t1 = t2;
            }
        }

        /// <summary>
        /// Recomputes an input socket's rectangle from the module's control in the current
        /// container, using the same slice layout as DrawLayer. The slice size is computed with
        /// integer division: a height of 250 with 3 inputs gives 83 rather than 83.33. A module
        /// with no control there yields accessible false and a zero vector.
        /// </summary>
        private Vector4 GetInputBound(ModuleInput input, out bool accessible)
        {
            var moduleUI = this.mNodisizer.GetModuleUIPanel(input.Module, this.mNodisizer.CurrentModuleContainer);
            if (moduleUI == null)
            {
                accessible = false;
                return Vector4.Zero;
            }
            int index;
            IList<ModuleInput> inputs = null;
            // Group modules take the cached visible list so the index matches the drawn order;
            // other modules use their full input list.
            if (moduleUI.Module is GroupModule)
            {
                inputs = GetCachedInputs(moduleUI.Module);
            }
            else
            {
                inputs = moduleUI.Module.Inputs;
            }
            index = inputs.IndexOf(input);
            if (moduleUI == null)
            {
                accessible = false;
                return Vector4.Zero;
            }
            else
            {
                accessible = true;
                Vector4 moduleBounds = new Vector4(moduleUI.RealX, moduleUI.RealY, moduleUI.RealX + moduleUI.RealWidth, moduleUI.RealY + moduleUI.RealHeight);
                int inputPadding = (int)moduleBounds.Height / inputs.Count;
                double maxConnectWidth = Math.Max(moduleBounds.Width / 3, 40);
                double height = Math.Min(40, moduleBounds.Height / inputs.Count);
                double partial = index * inputPadding;
                double x1 = moduleBounds.X1;
                double y1 = moduleBounds.Y1 + partial + 1;
                double x2 = moduleBounds.X1;
                double y2 = moduleBounds.Y1 + partial + height - 1;

                return new Vector4(x1, y1, x2, y2);
            }

        }
        /// <summary>
        /// Mirror of GetInputBound for outputs, placed on the right edge of the control.
        /// </summary>
        private Vector4 GetOutputBound(ModuleOutput output, out bool accessible)
        {
            var moduleUI = this.mNodisizer.GetModuleUIPanel(output.Module, this.mNodisizer.CurrentModuleContainer);
            if (moduleUI == null)
            {
                accessible = false;
                return Vector4.Zero;
            }
            int index;
            IList<ModuleOutput> outputs = null;
            if (moduleUI.Module is GroupModule)
            {
                outputs = GetCachedOutputs(moduleUI.Module);
            }
            else
            {
                outputs = moduleUI.Module.Outputs;
            }

            index = outputs.IndexOf(output);
            if (moduleUI == null)
            {
                accessible = false;
                return Vector4.Zero;
            }
            else
            {
                accessible = true;
                Vector4 moduleBounds = new Vector4(moduleUI.RealX, moduleUI.RealY, moduleUI.RealX + moduleUI.RealWidth, moduleUI.RealY + moduleUI.RealHeight);
                int inputPadding = (int)moduleBounds.Height / outputs.Count;
                double maxConnectWidth = Math.Max(moduleBounds.Width / 3, 40);
                double height = Math.Min(40, moduleBounds.Height / outputs.Count);
                double partial = index * inputPadding;
                double x1 = moduleBounds.X2;
                double y1 = moduleBounds.Y1 + partial + 1;
                double x2 = moduleBounds.X2;
                double y2 = moduleBounds.Y1 + partial + height - 1;

                return new Vector4(x1, y1, x2, y2);
            }
        }


        /// <summary>
        /// Maps the socket's actual type to its module colour; any type not listed gets pink.
        /// </summary>
        internal static Color GetColor(ModuleIO moduleIO)
        {

            switch (moduleIO.ActualType)
            {
                case IOType.Audio:
                    return ModulePanel.COLOR_AUDIO;
                case IOType.Midi:
                    return ModulePanel.COLOR_MIDI;
                case IOType.Waveform:
                    return ModulePanel.COLOR_WAVEFORM;
                case IOType.AudioOrWaveform:
                    return ModulePanel.COLOR_AUDIO_OR_WAVEFORM;
            }
            return SharpDepend.Datatypes.Color.Pink;
        }
        /// <summary>
        /// Builds an S-shaped cubic curve whose two middle control points sit at the midpoint's X
        /// and at each end's Y, so the wire leaves both sockets horizontally. The segment count is
        /// distance × 0.05, clamped to 3..80: 400 pixels gives 20 segments, and 2000 pixels would
        /// give 100, capped at 80.
        /// </summary>
        private static void DrawCurvedLine(ShapesManager canvas, Vector2 pos1, Vector2 pos2, Color color)
        {
            double distance = SharpDepend.Utils.Math.Distance(pos1, pos2);
            int quality = Math.Min(80, Math.Max(3, (int)(distance * 0.05)));
            Vector2 mid = pos1 + (pos2 - pos1) * 0.5;
            Vector2 a = new Vector2(mid.X, pos2.Y);
            Vector2 d = new Vector2(mid.X, pos1.Y);
            CurvedLine(canvas, pos1, d, a, pos2, color, quality);
        }
        /// <summary>
        /// Quadratic curve evaluated by repeated interpolation at quality + 1 evenly spaced steps.
        /// The first step draws a zero-length segment at a.
        /// </summary>
        private static void CurvedLine(ShapesManager canvas, Vector2 a, Vector2 b, Vector2 c, Color color, int quality)
        {
            Vector2 aa = a;
            for (int i = 0; i < quality + 1; i++)
            {
                double perc = (1.0 / quality) * i;
                Vector2 leap1 = Leap(a, b, perc);
                Vector2 leap2 = Leap(b, c, perc);
                Vector2 leap3 = Leap(leap1, leap2, perc);
                canvas.DrawLine(aa.X, aa.Y, leap3.X, leap3.Y, color);
                aa = leap3;
            }
        }
        /// <summary>
        /// Cubic curve evaluated by three rounds of interpolation at steps i / quality for i from 0
        /// to quality, each joined to the previous point by a line.
        /// </summary>
        private static void CurvedLine(ShapesManager canvas, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color color, int quality)
        {
            Vector2 aa = a;
            for (int i = 0; i < quality + 1; i++)
            {
                double perc = (1.0 / quality) * i;
                Vector2 leap1 = Leap(a, b, perc);
                Vector2 leap2 = Leap(b, c, perc);
                Vector2 leap3 = Leap(c, d, perc);
                Vector2 leap4 = Leap(leap1, leap2, perc);
                Vector2 leap5 = Leap(leap2, leap3, perc);
                Vector2 leap6 = Leap(leap4, leap5, perc);
                canvas.DrawLine(aa.X, aa.Y, leap6.X, leap6.Y, color);
                aa = leap6;
            }
        }
        /// <summary>
        /// Linear interpolation: percent 0 gives a, 1 gives b, and 0.5 the midpoint.
        /// </summary>
        private static Vector2 Leap(Vector2 a, Vector2 b, double percent)
        {
            return a + (b - a) * percent;
        }

        #endregion
        /// <summary>
        /// Creates the shared label and the selector buttons. The left, move, right and up/down
        /// buttons share one drag pattern: a press records the start track position, begins screen
        /// movement and opens a transform command; each move feeds the offset into that command; a
        /// release ends the movement and commits the command.
        /// </summary>
        protected override void OnSelectorInitialized()
        {
            this.mLabel = new Label(this.GuiManager);
            this.mLabel.AutoSize = true;
            Color buttonColor = Color.DarkGray;
            // Alpha 180 makes the buttons partly transparent over the canvas.
            buttonColor.A = 180;
            #region Left
            this.left = new Button(this.GuiManager);
            this.left.SetButtonColor(buttonColor);
            this.left.setTextureIcon("Images/Icons/arrow_left.png");
            this.left.Events.OnMousePressing += (object sender, double x, double y, int id) =>
            {
                this.mTrackXStart = this.GetTrackPositionX(x, false);
                this.mTrackYStart = this.GetTrackPositionY(y);
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.BeginProcessScreenMovement(this.Editor.SequencerArguments);
                SelectorButtonMouseStart(x, y);
            };
            this.left.Events.OnMouseMoving += (object sender, double x, double y, int id) =>
            {
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.ProcessScreenMovement(this.Editor.SequencerArguments);
                // The offset is measured from the press position, not from the last move, so the
                // command always receives the total displacement.
                this.mOngoingReferenceTransforming.DeltaMoveLeft(Snap(this.GetTrackPositionX(x, false) - this.mTrackXStart));
                this.Editor.SelectorHandler.Update();
            };
            this.left.Events.OnMouseUnpressing += (object a, double b, double c, int d) =>
            {
                this.EndProcessScreenMovement(this.Editor.SequencerArguments);

                SelectorButtonMouseRelease();
            };
            this.left.Width = 80;
            this.left.Height = 80;
            this.AddSelectorButton(this.left, 0);
            #endregion

            #region move
            this.move = new Button(this.GuiManager);
            this.move.SetButtonColor(buttonColor);
            this.move.setTextureIcon("Images/Icons/move.png");
            this.move.Events.OnMousePressing += (object sender, double x, double y, int id) =>
            {
                this.mTrackXStart = this.GetTrackPositionX(x, false);
                this.mTrackYStart = this.GetTrackPositionY(y);
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.BeginProcessScreenMovement(this.Editor.SequencerArguments);
                SelectorButtonMouseStart(x, y);
            };
            this.move.Events.OnMouseMoving += (object sender, double x, double y, int id) =>
            {
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.ProcessScreenMovement(this.Editor.SequencerArguments);
                this.mOngoingReferenceTransforming.DeltaMove(
                    Snap(this.GetTrackPositionX(x, false) - this.mTrackXStart),
                    this.GetTrackPositionY(y) - this.mTrackYStart);
                this.Editor.SelectorHandler.Update();
            };
            this.move.Events.OnMouseUnpressing += (object a, double b, double c, int d) =>
            {
                this.EndProcessScreenMovement(this.Editor.SequencerArguments);
                SelectorButtonMouseRelease();
            };
            this.move.Width = 80;
            this.move.Height = 80;
            this.AddSelectorButton(this.move, 0);
            #endregion

            #region Right
            this.right = new Button(this.GuiManager);
            this.right.SetButtonColor(buttonColor);
            this.right.setTextureIcon("Images/Icons/arrow_right.png");
            this.right.Events.OnMousePressing += (object sender, double x, double y, int id) =>
            {
                this.mTrackXStart = this.GetTrackPositionX(x, false);
                this.mTrackYStart = this.GetTrackPositionY(y);
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.BeginProcessScreenMovement(this.Editor.SequencerArguments);
                SelectorButtonMouseStart(x, y);
            };
            this.right.Events.OnMouseMoving += (object sender, double x, double y, int id) =>
            {
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.ProcessScreenMovement(this.Editor.SequencerArguments);
                this.mOngoingReferenceTransforming.DeltaMoveRight(Snap(this.GetTrackPositionX(x, false) - this.mTrackXStart));
                this.Editor.SelectorHandler.Update();
                // Right and up/down also reposition the selector buttons while dragging.
                this.UpdateSelectorButtons();
            };
            this.right.Events.OnMouseUnpressing += (object a, double b, double c, int d) =>
            {
                this.EndProcessScreenMovement(this.Editor.SequencerArguments);
                SelectorButtonMouseRelease();
            };
            this.right.Width = 80;
            this.right.Height = 80;
            this.AddSelectorButton(this.right, 0);
            #endregion

            #region Unmark
            Button unmark = new Button(this.GuiManager);
            unmark.SetButtonColor(buttonColor);
            unmark.setTextureIcon("Images/Icons/icon_unmark.png");
            unmark.OnClicked += (object a, double posX, double posY, int id) =>
            {
                // Clears the selection and empties the toolbox.
                this.Editor.SelectorHandler.ClearSelection();
                this.mNodisizer.Backend.Toolbox.SetModuleForEdit(null);
            };
            unmark.Width = 80;
            unmark.Height = 80;
            this.AddSelectorButton(unmark, 1);
            #endregion

            #region UpDown
            this.upDown = new Button(this.GuiManager);
            this.upDown.SetButtonColor(buttonColor);
            this.upDown.setTextureIcon("Images/Icons/arrow_down.png");
            this.upDown.Events.OnMousePressing += (object sender, double x, double y, int id) =>
            {
                this.mTrackXStart = this.GetTrackPositionX(x, false);
                this.mTrackYStart = this.GetTrackPositionY(y);
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.BeginProcessScreenMovement(this.Editor.SequencerArguments);
                SelectorButtonMouseStart(x, y);
            };
            this.upDown.Events.OnMouseMoving += (object sender, double x, double y, int id) =>
            {
                this.Editor.SequencerArguments.PositionX = x;
                this.Editor.SequencerArguments.PositionY = y;
                this.ProcessScreenMovement(this.Editor.SequencerArguments);
                // Vertical offsets are not passed through Snap.
                this.mOngoingReferenceTransforming.DeltaMoveUpDown(this.GetTrackPositionY(y) - this.mTrackYStart);
                this.Editor.SelectorHandler.Update();
                this.UpdateSelectorButtons();
            };
            this.upDown.Events.OnMouseUnpressing += (object a, double b, double c, int d) =>
            {
                this.EndProcessScreenMovement(this.Editor.SequencerArguments);
                SelectorButtonMouseRelease();
            };
            this.upDown.Width = 80;
            this.upDown.Height = 80;
            this.AddSelectorButton(this.upDown, 1);
            #endregion

            #region Duplicate
            Button duplicate = new Button(this.GuiManager);
            duplicate.SetButtonColor(buttonColor);
            duplicate.setTextureIcon("Images/Icons/icon_x2.png");
            duplicate.OnClicked += (object a, double posX, double posY, int id) =>
            {
                var list = this.Editor.SelectorHandler.SelectedObjects;
                this.DuplicateModules(list);
                this.mNodisizer.Backend.Toolbox.SetModuleForEdit(null);
            };

            duplicate.Width = 80;
            duplicate.Height = 80;
            this.AddSelectorButton(duplicate, 1);
            #endregion
            #region GoInto
            Button goInto = new Button(this.GuiManager);
            goInto.SetButtonColor(buttonColor);
            goInto.setTextureIcon("Images/Icons/zoomin.png");
            goInto.OnClicked += (object a, double posX, double posY, int id) =>
            {
                // Reads the first selected panel. The button's predicate below allows it only when
                // exactly one panel is selected and its module is a container.
                TrackModulePanel panel = (TrackModulePanel)this.Editor.SelectorHandler.SelectedObjects[0];
                this.mNodisizer.GoInto(panel.Module, true);
                this.mNodisizer.Backend.Toolbox.SetModuleForEdit(null);
            };

            goInto.Width = 80;
            goInto.Height = 80;
            this.AddSelectorButton(goInto, 1, (Panel sender) =>
            {
                if (this.Editor.SelectorHandler.SelectedObjects.Count == 1 && 
                ((TrackModulePanel)this.Editor.SelectorHandler.SelectedObjects[0]).Module is IModuleContainer)
                {
                    return true;
                }
                return false;
            });
            #endregion
            #region Group
            Button group = new Button(this.GuiManager);
            group.SetButtonColor(buttonColor);
            group.setText("Group");
            group.OnClicked += (object a, double posX, double posY, int id) =>
            {
                var list = this.Editor.SelectorHandler.SelectedObjects;
                // Offered only when more than one panel is selected.
                this.mNodisizer.MakeGroup(list);
            };

            group.Width = 80;
            group.Height = 80;
            this.AddSelectorButton(group, 1, (Panel sender) =>
            {
                return this.Editor.SelectorHandler.SelectedObjects.Count > 1;
            });
            #endregion
            #region Remove
            Button remove = new Button(this.GuiManager);
            remove.SetButtonColor(buttonColor);
            remove.setTextureIcon("Images/Icons/delete.png");
            remove.OnClicked += (object a, double posX, double posY, int id) =>
            {
                var list = this.Editor.SelectorHandler.SelectedObjects;
                this.RemoveModules(list);
                // The selector is updated after removal so it reflects the new state.
                this.Editor.SelectorHandler.Update();
                this.mNodisizer.Backend.Toolbox.SetModuleForEdit(null);
            };

            remove.Width = 80;
            remove.Height = 80;
            this.AddSelectorButton(remove, 1);
            #endregion
        }

        /// <summary>
        /// Called once, from the first render with a nonzero width.
        /// </summary>
        private void GraphicsHost_DeviceLoaded()
        {
            this.mLayerGraphics.SetGraphicsDevice(this.GraphicsHost.GraphicsDevice);
        }
        /// <summary>
        /// All or nothing. The first protected module stops the scan and shows a message, and an
        /// empty list is returned. Otherwise a single undoable command duplicates every module, and
        /// the new modules are returned. Every element must be a TrackModulePanel.
        /// </summary>
        public IEnumerable<BaseModule> DuplicateModules(IEnumerable<ITransformSequenceObject> modulePanels)
        {
            if (modulePanels == null)
            {
                throw new ArgumentNullException("modulePanels");
            }
            bool hasErrors = false;
            List<BaseModule> list = new List<BaseModule>(modulePanels.Count());
            foreach (TrackModulePanel panel in modulePanels)
            {
                if (this.mNodisizer.mModuleManager.IsProtectedModule(panel.Module) == false)
                {
                    list.Add(panel.Module);
                }
                else
                {
                    hasErrors = true;
                    break;
                }
            }
            if (hasErrors == true)
            {
                DialogManager.Show("Can not duplicate protected module.", "Duplicate module", DialogIcon.Information);
            }
            else
            {
                DuplicateModuleCommand cmd = new DuplicateModuleCommand(this, this.mNodisizer, list);
                this.mNodisizer.UndoRedo.AddAndRunCommand(cmd);
                return cmd.NewModules;
            }
            // Cleared so the caller receives an empty sequence after a refusal.
            list.Clear();
            return list;
        }
        /// <summary>
        /// Partial. Unprotected modules are merged into one pooled command, so a single undo
        /// restores them all. Protected modules are skipped and reported after the pool has run;
        /// the pool runs even if it is empty.
        /// </summary>
        private void RemoveModules(IEnumerable<ITransformSequenceObject> modulePanels)
        {
            if (modulePanels == null)
            {
                throw new ArgumentNullException("modulePanels");
            }
            bool hasErrors = false;
            EmptyCommand pool = new EmptyCommand("Removed modules.");
            foreach (TrackModulePanel panel in modulePanels)
            {
                if (this.mNodisizer.mModuleManager.IsProtectedModule(panel.Module) == false)
                {
                    RemoveModuleCommand cmd = new RemoveModuleCommand(this.mNodisizer, panel.Module);
                    pool.Merge(cmd);
                }
                else
                {
                    hasErrors = true;
                }
            }
            this.mNodisizer.UndoRedo.AddAndRunCommand(pool);
            if (hasErrors == true)
            {
                DialogManager.Show("Can not remove protected module.", "Remove module", DialogIcon.Information);
            }
        }

        #region Selector Panels
        /// <summary>
        /// Each press opens a new transform command over the current selection.
        /// </summary>
        private void SelectorButtonMouseStart(double x, double y)
        {
            this.mMousePosition.X = x;
            this.mMousePosition.Y = y;
            this.mOngoingReferenceTransforming = new TransformModuleCommand(this.HostContext.Application, this.mNodisizer, this, this.Editor.SelectorHandler.SelectedObjects);
        }
        /// <summary>
        /// The command is added to the undo/redo stack only when FinishTransform returns true. The
        /// field is cleared either way.
        /// </summary>
        private void SelectorButtonMouseRelease()
        {
            if (this.mOngoingReferenceTransforming != null)
            {
                if (this.mOngoingReferenceTransforming.FinishTransform())
                {
                    this.mNodisizer.UndoRedo.AddAndRunCommand(this.mOngoingReferenceTransforming);
                }
                this.mOngoingReferenceTransforming = null;

            }
        }

        /// <summary>
        /// Transform command open between a selector button's press and release.
        /// </summary>
        private TransformModuleCommand mOngoingReferenceTransforming;
        /// <summary>
        /// Keeps the selector handler in step with the view after pointer moves and camera
        /// animation.
        /// </summary>
        protected override void OnUpdatedAfterMouseMove()
        {
            this.Editor.SelectorHandler.Update();
        }
        protected override void OnCameraAnimation()
        {
            this.Editor.SelectorHandler.Update();
        }
        #region BELOW IS USELESS
        /// <summary>
        /// Draws nothing: the module canvas has no timeline.
        /// </summary>
        protected override void RenderTimelines()
        {
        }
        #endregion
        #endregion
        #region SelectorTools
        /// <summary>
        /// Track positions at press time; all drag offsets are computed against them.
        /// </summary>
        private double mTrackXStart;
        private double mTrackYStart;
        private Button left;
        private Button move;
        private Button right;
        private Button upDown;
        #endregion

        /// <summary>
        /// Stores the created editor so the constructor's Initialize call can reach it.
        /// </summary>
        protected override BaseSequencerEditor<TrackAreaArgs, ITransformSequenceObject, BasicSequenceState> OnCreateEditorInstance()
        {
            this.mNodisizerEditor = new NodisizerEditor(this, this.SequenceObjectHeight);
            return this.mNodisizerEditor;
        }

        /// <summary>
        /// Routes the base editor's clone, create, pick and transform operations to module commands
        /// on the host.
        /// </summary>
        internal class NodisizerEditor : BaseSequencerEditor<TrackAreaArgs, ITransformSequenceObject, BasicSequenceState>
        {
            public NodisizerEditor(ModulizerTrackArea baseArea, double sequenceObjectHeight) : base(baseArea, sequenceObjectHeight)
            {
                if (baseArea == null)
                {
                    throw new ArgumentNullException("baseArea");
                }
                this.mBaseArea = baseArea;
            }
            internal void Initialize(ModulizerUIv2 nodisizer)
            {
                if (nodisizer == null)
                {
                    throw new ArgumentNullException("nodisizer");
                }
                this.mNodisizer = nodisizer;
            }

            /// <summary>
            /// Duplicates the objects, then scans the current panels for those whose module is
            /// among the new ones. The result follows the container's order, and it is empty when
            /// duplication is refused.
            /// </summary>
            protected override IEnumerable<ITransformSequenceObject> OnCloned(IEnumerable<ITransformSequenceObject> objects)
            {
                var dup = this.mBaseArea.DuplicateModules(objects);
                var sequencerObjects = new List<TrackModulePanel>();
                for (int i = 0, numObjects = this.mBaseArea.SequencerObjectCount(); i < numObjects; i++)
                {
                    TrackModulePanel p = (TrackModulePanel)this.mBaseArea.GetSequencerObject(i);
                    if (dup.Contains(p.Module))
                    {
                        sequencerObjects.Add(p);
                    }
                }
                return sequencerObjects;
            }

            /// <summary>
            /// Asks the host for a new module; null cancels. The module is added through an
            /// undoable command at (x, y) with a rectangle 100 wide and 1 high, and the panel for
            /// the command's added module is returned.
            /// </summary>
            protected override ITransformSequenceObject OnCreatedObject(double x, double y)
            {
                TrackModulePanel ret = this.mNodisizer.CreateModule();
                if (ret != null)
                {
                    Vector4 pos = new Vector4(x, y, x + 100, y + 1);
                    AddModuleCommand cmd = new AddModuleCommand(this.mNodisizer, pos, ret.Module);
                    this.mNodisizer.UndoRedo.AddAndRunCommand(cmd);
                    return this.mNodisizer.GetModulePanel(cmd.AddedModule);
                }
                return null;
            }

            protected override void OnPickedSequeneObject(ITransformSequenceObject sequenceObject)
            {
                this.mNodisizer.UpdateModuleForEdit((sequenceObject as TrackModulePanel).Module);
            }

            /// <summary>
            /// Uses the same transform command type as the selector buttons, so editor drags and
            /// button drags undo the same way.
            /// </summary>
            protected override BaseTransformCommand<ITransformSequenceObject, BasicSequenceState> OnCreatedTransforCommandObject(IEnumerable<ITransformSequenceObject> objects)
            {
                return new TransformModuleCommand(this.Application, this.mNodisizer, this.mBaseArea, objects);
            }

            protected override void OnInitialized()
            {
            }

            protected override void OnRemovedObject(ITransformSequenceObject obj)
            {
            }
            #region Data
            private ModulizerUIv2 mNodisizer = null;
            private ModulizerTrackArea mBaseArea = null;
            #endregion
        }
    }
}
