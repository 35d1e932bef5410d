/*
 * Hosts the Nodesizer editor as a GUI plugin that splits the screen between a back-end track grid,
 * where module panels are placed and grouped, and a front-end panel showing module UIs, with a
 * draggable handle between them. mPosition, a percentage from 0 to 100, sets where that split
 * lies: dragging, the toggle animation and rendering all read or write it, and
 * UpdateMiddleDragPanel lays out both panels from it. The module manager's add and remove events
 * keep the front-end UIs and the mTrackModules panel map in step. Modules added while no Gui
 * exists are queued, and added events are ignored before initialization or during a data load.
 * Going into a group module clears the track panels and rebuilds them for that container's direct
 * children.
 */
using SharpDepend;
using SoundEngine3;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using SoundEngine3.SequenceContent;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Sequencer;
using ValraVo.Commands;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Touch;
using ValraVo.Touch.Events;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using SharpDepend.Storage;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer
{
    /// <summary>
    /// Must receive a BaseModulizer through OnSetDspPlugin before InitializeGuiComponents runs,
    /// since the GUI setup reads mModulizer right away.
    /// </summary>
    public class ModulizerUIv2 : GuiDspPlugin, IModulizerUI
    {
        /// <summary>
        /// Chooses how UpdateMiddleDragPanel splits the screen; BothHorizontal is the default value
        /// of mAlignment, so the layout starts side by side.
        /// </summary>
        public enum PanelsAlignment
        {
            BothHorizontal,
            BothVertical,
            One
        }

        private BaseModulizer mModulizer;

        private BackEndPanel mBackendLayer;
        private FrontEndPanel mFrontend;
        private PanelsAlignment mAlignment;
        private Panel mMiddleDragPanel;

        /// <summary>
        /// Split position in percent, kept between 0 and 100. In horizontal mode it is the front
        /// end's X; in vertical mode its Y. At 0 the front end covers the whole screen and the grid
        /// is not drawn; at 100 the front end is hidden.
        /// </summary>
        private double mPosition;

        private ModulizerTrackArea mGrid;

        /// <summary>
        /// Holds UI data handed to OnLoadDataUI before the front end exists;
        /// InitializeGuiComponents replays it, and OnSaveDataUI writes it back if a save comes
        /// first.
        /// </summary>
        private CustomNode mTempUIData;
        private Button mTogglePage;
        /// <summary>
        /// Set only at the end of InitializeGuiComponents; until then, added-module events from the
        /// manager are ignored.
        /// </summary>
        private bool mInited;

        /// <summary>
        /// True between BeginLoadData and EndLoadData, so modules restored during a load do not
        /// each create UI through the added event.
        /// </summary>
        private bool mFreezeAddModule;

        /// <summary>
        /// Start and target split positions for one toggle animation; ToggleAnimationTick
        /// interpolates between them.
        /// </summary>
        private struct ToggleAnimation
        {
            public double Old;
            public double New;
        }

        /// <summary>
        /// The module edit window, used to edit the UI of a module.
        /// </summary>
        private ModuleUIEditorWindow mModuleUIEditorWindow;

        /// <summary>
        /// The layout edit window, used to edit where ui is to be placed.
        /// </summary>
        private PanelUIEditorWindow mBaseUIEditorWindow;

        /// <summary>
        /// Non-null only while a toggle animation runs; MTogglePage_OnClicked starts no new one
        /// until the last tick clears it.
        /// </summary>
        private CurrentAnimation<ToggleAnimation> mAnimation;

        internal double FrontEndPositionX
        {
            get { return mFrontend.RealX; }
        }

        internal double FrontEndPositionY
        {
            get { return mFrontend.RealY; }
        }
        internal ModuleManager mModuleManager
        {
            get { return mModulizer.mModuleManager; }
        }

        /// <summary>
        /// Handle synthesizing, parameter mapping etc.
        /// </summary>
        internal BackEndPanel Backend
        {
            get { return mBackendLayer; }
        }

        /// <summary>
        /// Used to construct user interface of the synthesizer.
        /// </summary>
        internal FrontEndPanel FrontEnd
        {
            get { return mFrontend; }
        }

        /// <summary>
        /// Manages the main grid of the app and takes care of animations.
        /// </summary>
        internal ModulizerTrackArea TrackArea
        {
            get { return mGrid; }
        }

        /// <summary>
        /// The group whose direct children currently have track panels; GoInto replaces it.
        /// </summary>
        public GroupModule CurrentModuleContainer
        {
            get { return mParent; }
        }

        /// <summary>
        /// Modules added while Gui was null; LazyInit turns them into track panels and empties the
        /// list.
        /// </summary>
        private List<BaseModule> mLazyInitTrackModules = new List<BaseModule>();
        /// <summary>
        /// Track panels for the current container's modules only, keyed by module. A module can
        /// appear once, since Dictionary.Add throws ArgumentException on a duplicate key.
        /// </summary>
        private Dictionary<BaseModule, TrackModulePanel> mTrackModules = new Dictionary<BaseModule, TrackModulePanel>();

        #region Construct.
        /// <summary>
        /// Registers the Dial control under the default 2D component set once, before any instance
        /// is built.
        /// </summary>
        static ModulizerUIv2()
        {
            DefinedComponents.AddComponent(ValraVo.Graphics.DefinedComponents.DEFAULT_2D, typeof(Dial));
        }

        public ModulizerUIv2(SoundEngineContext application, ModuleManager.ModulizerType type)
        {

        }

        #endregion Construct.

        /// <summary>
        /// The order matters. The grid is built first because the back-end panel takes it, and
        /// mParent is set before GoInto reads it. The manager events are hooked only once the front
        /// end exists, because the handlers use it. Pending UI data is replayed after the front end
        /// is made. LazyInit runs before mInited turns true, so queued modules get their panels.
        /// </summary>
        protected override void InitializeGuiComponents(Panel gui)
        {
            mGrid = new ModulizerTrackArea(this, 100);
            mGrid.SetGraphicsHost(this.Gui.Display);
            mGrid.Initialize(this.Application, this.UndoRedo);

            mParent = mModulizer.mModuleManager;

            #region Background panel behind the controls.
            // Input on the background panel goes to the grid; returning false lets the event
            // continue on.
            gui.Events.OnMousePressing2 += Events_OnMousePressing;
            gui.Events.OnMouseMoving += Events_OnMouseMoving1;
            gui.Events.OnMouseUnpressing += Events_OnMouseUnpressing1;

            gui.BackgroundColor = Color.Transparent;
            #endregion Background panel behind the controls.

            #region BackEnd Panel.
            mBackendLayer = new BackEndPanel(gui.EngineCore, mGrid, this, BaseDspUIPluginAdapter.MobileScreenSupport);
            mBackendLayer.DimensionInProcent = true;
            mBackendLayer.Width = 100;
            mBackendLayer.Height = 100;
            gui.AddPart(mBackendLayer);
            #endregion BackEnd Panel.

            #region Frontend Panel.
            mFrontend = new FrontEndPanel(gui.EngineCore, this);
            mFrontend.DimensionInProcent = true;
            mFrontend.BackgroundColor = Color.Black;
            gui.AddPart(mFrontend);
            #endregion Frontend Panel.

            #region Center panel to move around.
            mMiddleDragPanel = new Panel(gui.EngineCore);
            mMiddleDragPanel.DimensionInProcent = true;
            mMiddleDragPanel.BackgroundColor = Color.DarkGray;
            mMiddleDragPanel.Events.OnMouseMoving += Events_OnMouseMoving;
            mMiddleDragPanel.Events.OnMouseUnpressing += Events_OnMouseUnpressing;
            gui.AddPart(mMiddleDragPanel);
            // Places the front end and handle from the starting mPosition of 0, so the front end
            // begins full screen.
            UpdateMiddleDragPanel();
            #endregion Center panel to move around.

            #region Toggle UI and sequence button.
            // The size and X set here hold only until OnRender, which resizes and repositions the
            // button every frame.
            mTogglePage = FrontEndPanel.GetBaseButton(gui.EngineCore);
            mTogglePage.DimensionInProcent = false;
            mTogglePage.Width = 10;
            mTogglePage.X = 90;
            mTogglePage.Label.Text = "<>";
            mTogglePage.OnClicked += MTogglePage_OnClicked;
            gui.AddPart(mTogglePage);
            #endregion Toggle UI and sequence button.

            #region Module UI Editor window.
            mModuleUIEditorWindow = new ModuleUIEditorWindow(gui.EngineCore);
            mModuleUIEditorWindow.DimensionInProcent = true;
            mModuleUIEditorWindow.X = 5;
            mModuleUIEditorWindow.Y = 5;
            mModuleUIEditorWindow.Width = 90;
            mModuleUIEditorWindow.Height = 90;
            mModuleUIEditorWindow.Visible = false;
            mModuleUIEditorWindow.ModuleUIUpdated += MModuleUIEditorWindow_ModuleUIUpdated;
            gui.AddPart(mModuleUIEditorWindow);
            #endregion Module UI Editor window.

            #region Module Base UI Editor window.
            mBaseUIEditorWindow = new PanelUIEditorWindow(gui.EngineCore);
            mBaseUIEditorWindow.DimensionInProcent = true;
            mBaseUIEditorWindow.X = 5;
            mBaseUIEditorWindow.Y = 5;
            mBaseUIEditorWindow.Width = 90;
            mBaseUIEditorWindow.Height = 90;
            mBaseUIEditorWindow.Visible = false;
            gui.AddPart(mBaseUIEditorWindow);
            #endregion Module Base UI Editor window.

            mModulizer.mModuleManager.OnAddedModule += MModuleManager_OnAddedModule;
            mModulizer.mModuleManager.OnRemovedModule += MModuleManager_OnRemovedModule;

            if (mTempUIData != null)
                OnLoadDataUI(mTempUIData);

            LazyInit();
            mInited = true;
            // Builds track panels for the current container, which at this point is the module
            // manager itself.
            GoInto(CurrentModuleContainer);
        }

        /// <summary>
        /// Animates the split over 500 ms with Tanh2 easing. Any position above 0 goes back to 0,
        /// and 0 goes to 100. For example, from 37 it returns to 0, showing the front end full
        /// screen. Clicks during a running animation are ignored.
        /// </summary>
        void MTogglePage_OnClicked(object sender, double x, double y, int id)
        {
            if (mPosition > 0)
            {
                if (mAnimation == null)
                    mAnimation = AnimationUtils<ToggleAnimation>.Run(new TimeSpan(0, 0, 0, 0, 500), ToggleAnimationTick, AnimationBase.Tanh2,
                        new ToggleAnimation()
                        {
                            Old = mPosition,
                            New = 0
                        });
            }
            else
            {
                if (mAnimation == null)
                    mAnimation = AnimationUtils<ToggleAnimation>.Run(new TimeSpan(0, 0, 0, 0, 500), ToggleAnimationTick, AnimationBase.Tanh2,
                        new ToggleAnimation()
                        {
                            Old = mPosition,
                            New = 100
                        });
            }
        }

        #region Front-end handling.
        /// <summary>
        /// Adds a module to the front-end of the synth.
        /// </summary>
        /// <param name="module">Module to add to the front-end.</param>
        internal void AddModuleToFrontEnd(BaseModule module, bool addUIModule)
        {
            // Only group modules and modules with at least one parameter get a front-end UI; any
            // other module is skipped even when addUIModule is true.
            if (addUIModule)
            {
                //if the module is a container or contains parameters then we add it.
                if (module is GroupModule || module.Parameters.Count != 0)
                {
                    // The second argument is false only for direct children of the module manager
                    // that are not protected; nested or protected modules pass true.
                    if (IsTopModule(module) && !mModulizer.mModuleManager.IsProtectedModule(module))
                    {
                        // We allow deleting top modules, so tell the module to allow deleting as well.
                        mFrontend.AddModule(module, false);
                    }
                    else
                        mFrontend.AddModule(module, true);
                }
            }
        }

        #endregion Front-end handling.

        #region Animation handling.
        /// <summary>
        /// Interpolates linearly by the eased value. For example, with Old 100, New 0 and value
        /// 0.25, mPosition becomes 75. On finish it snaps exactly to New and clears mAnimation so
        /// another toggle can start.
        /// </summary>
        private void ToggleAnimationTick(double value, bool finish, ToggleAnimation data)
        {
            if (finish)
            {
                mAnimation = null;
                mPosition = data.New;
            }
            else
            {
                mPosition = data.Old + (data.New - data.Old) * value;
            }
            UpdateMiddleDragPanel();
        }

        /// <summary>
        /// Forwards the press to the grid; the move and release handlers below do the same, so the
        /// grid sees a whole gesture.
        /// </summary>
        private bool Events_OnMousePressing(object sender, double x, double y, int id)
        {
            mGrid.MouseDown(x, y, id);
            return false; //true to block event.
        }

        private void Events_OnMouseMoving1(object sender, double x, double y, int id)
        {
            mGrid.MouseMove(x, y, id);
        }

        private void Events_OnMouseUnpressing1(object sender, double x, double y, int id)
        {
            mGrid.MouseUp(x, y, id);
        }
        #endregion Animation handler.

        #region Persistence storage handling.
        /// <summary>
        /// The ModuleUIPanels child is always added. If the GUI was never built, node.Reset is
        /// given the data kept from OnLoadDataUI, so loaded UI data survives a save made before the
        /// front end exists.
        /// </summary>
        protected override void OnSaveDataUI(CustomNode node)
        {
            CustomNode moduleData = new CustomNode();
            moduleData.Name = "ModuleUIPanels";

            node.AddNode(moduleData);

            if (mFrontend == null)
            {
                if (mTempUIData != null)
                {
                    node.Reset(mTempUIData);
                }
            }
            else
            {
                mFrontend.SaveModuleUIPanels(moduleData);
            }
        }

        /// <summary>
        /// Before the front end exists, the node is only stored; InitializeGuiComponents loads it
        /// later through this same method.
        /// </summary>
        protected override void OnLoadDataUI(CustomNode node)
        {
            if (mFrontend == null)
            {
                mTempUIData = node;
            }
            else
            {
                #region Load UI Panel data.
                // Reads the same child name that OnSaveDataUI writes.
                CustomNode moduleData = node.Get("ModuleUIPanels");
                mFrontend.LoadModuleUIPanels(moduleData, mModulizer);
                #endregion Load UI Panel data.
            }
        }
        #endregion Persistence storage handling.

        /// <summary>
        /// Is the mouse on the back panel instead of the front panel?
        /// </summary>
        /// <param name="x">mouse x</param>
        /// <param name="y">mouse y</param>
        internal bool IsInArea(double x, double y)
        {
            // True only when the point is over the back end and not over the front end, the drag
            // handle or a visible module UI editor, so grid input is not taken from controls lying
            // above it.
            bool backIn = mBackendLayer.IsInArea(x, y);
            bool frontIn = mFrontend.IsMouseOver(x, y, 0);
            bool middleDrag = mMiddleDragPanel.IsMouseOver(x, y, 0);
            bool uiEditor = mModuleUIEditorWindow.Visible && mModuleUIEditorWindow.IsMouseOver(x, y, 0);
            
            return backIn && !frontIn && !middleDrag && !uiEditor;
        }

        /// <summary>
        /// Pushes edits made in the module UI editor into the front end's copy of that module's UI.
        /// </summary>
        private void MModuleUIEditorWindow_ModuleUIUpdated(BaseModuleUI moduleUI)
        {
            mFrontend.UpdateModule(moduleUI);
        }
        
        /// <summary>
        /// Show the Module UI editor. The Module UI is be edited through this editor.
        /// </summary>
        public void ShowModuleUIEditor(BaseModuleUI moduleUI, ModulizerUIv2 modulizerUI)
        {
            // A second call while the editor is open is ignored. Grid touch stays off until
            // HideModuleUIEditor turns it back on, so taps in the editor do not reach the grid.
            if (!mModuleUIEditorWindow.Visible)
            {
                ModuleUIPanel panel = new ModuleUIPanel(this.Gui, moduleUI, this);
                panel.LoadStructure();
                mModuleUIEditorWindow.CurrentModuleUI = panel;
                mModuleUIEditorWindow.Show();
                mGrid.TouchEnabled = false;
            }
        }
        
        /// <summary>
        /// Show the Module Base UI editor. The Module UI, with controls, is edited through this editor.
        /// </summary>
        public void ShowModuleUIEditor(Panel panel, ModulizerUIv2 modulizerUI)
        {
            if (!mModuleUIEditorWindow.Visible)
            {
                // The layout panel is made once and reused on later openings.
                if (mBaseUIPanelLayout == null)
                {
                    mBaseUIPanelLayout = new Panel(this.Gui);
                }
                mBaseUIEditorWindow.CurrentPanelUI = mBaseUIPanelLayout;
                mBaseUIEditorWindow.Show();
                mGrid.TouchEnabled = false;
            }
        }

        Panel mBaseUIPanelLayout;

        /// <summary>
        /// Hides both editors whichever is open and gives touch back to the grid.
        /// </summary>
        public void HideModuleUIEditor()
        {
            mModuleUIEditorWindow.Hide();
            mBaseUIEditorWindow.Hide();
            mGrid.TouchEnabled = true;
        }

        /// <summary>
        /// The grid follows the plugin's visibility, taking no input and doing no work while the
        /// plugin is hidden.
        /// </summary>
        protected override void OnShown()
        {
            mGrid.Enabled = true;
            mGrid.TouchEnabled = true;
        }

        protected override void OnHide()
        {
            mGrid.Enabled = false;
            mGrid.TouchEnabled = false;
        }

        protected override void OnRender(IGraphicsDevice canvas)
        {
            // The button is three toolbar heights wide and sits at the right edge of the render
            // area, level with the toolbar.
            double togglePageBtnWidth = mBackendLayer.Toolbar.RealHeight * 3;

            mTogglePage.Height = mBackendLayer.Toolbar.RealHeight;
            mTogglePage.X = this.Gui.Display.GraphicsDevice.RenderWidth - togglePageBtnWidth;
            mTogglePage.Width = togglePageBtnWidth;

            // At mPosition 0 the front end covers everything, so drawing the grid is skipped.
            if (mPosition > 0)
                mGrid.Draw();
            mFrontend.Visible = mPosition != 100;
            base.OnRender(canvas);
        }

        /// <summary>
        /// Fires while the handle is dragged. Grid touch is switched off until release, so the drag
        /// does not also move grid objects.
        /// </summary>
        private void Events_OnMouseMoving(object sender, double x, double y, int id)
        {
            mGrid.TouchEnabled = false;

            // The top or bottom 20% of the height switches to a vertical split, and the left or
            // right 20% of the width to a horizontal one; the middle keeps the current alignment.
            // For example, with a render height of 1000, y = 150 selects BothVertical.
            if (y < this.Gui.Display.GraphicsDevice.RenderHeight * 0.2 || y > this.Gui.Display.GraphicsDevice.RenderHeight * 0.8)
            {
                SetAlignmentPosition(PanelsAlignment.BothVertical, true);
            }
            else if (x < this.Gui.Display.GraphicsDevice.RenderWidth * 0.2 || x > this.Gui.Display.GraphicsDevice.RenderWidth * 0.8)
            {
                SetAlignmentPosition(PanelsAlignment.BothHorizontal, true);
            }

            switch (mAlignment)
            {
                case PanelsAlignment.BothHorizontal:
                    {
                        // The pointer's X as a percentage becomes the split position, clamped to
                        // 0..100 by Limit.
                        mPosition = Limit(mMiddleDragPanel.ConvertPixelsToProcentX(x));
                        UpdateMiddleDragPanel();
                    }
                    break;
                case PanelsAlignment.BothVertical:
                    {
                        mPosition = Limit(mMiddleDragPanel.ConvertPixelsToProcentY(y));
                        UpdateMiddleDragPanel();
                    }
                    break;
                case PanelsAlignment.One:
                    break;
            }
        }

        /// <summary>
        /// Ends the drag by giving touch back to the grid.
        /// </summary>
        private void Events_OnMouseUnpressing(object sender, double x, double y, int id)
        {
            mGrid.TouchEnabled = true;
        }

        /// <summary>
        /// Clamps to 0..100. For example, 130 gives 100, -4 gives 0 and 42 stays 42.
        /// </summary>
        private double Limit(double value)
        {
            return value > 100 ? 100 : (value < 0 ? 0 : value);
        }



        /// <summary>
        /// Only records the alignment when it changes; the next UpdateMiddleDragPanel call applies
        /// it.
        /// </summary>
        public void SetAlignmentPosition(PanelsAlignment alignment, bool animate)
        {
            if (mAlignment != alignment)
            {
                mAlignment = alignment;
                switch (alignment)
                {
                    case PanelsAlignment.BothHorizontal:
                        {
                        }
                        break;
                    case PanelsAlignment.BothVertical:
                        {
                        }
                        break;
                    case PanelsAlignment.One:
                        {
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// All values are in percent of the parent. In horizontal mode, mPosition 30 gives the
        /// front end X 30 and width 70. The 5-wide handle then sits at X 27.5, centered on the
        /// boundary and spanning 40 to 60 vertically. Vertical mode mirrors this on the Y axis. For
        /// One, nothing is moved.
        /// </summary>
        private void UpdateMiddleDragPanel()
        {
            switch (mAlignment)
            {
                case PanelsAlignment.BothHorizontal:
                    {
                        #region Both Horizontal.
                        mFrontend.X = 50;
                        mFrontend.Width = 50;
                        mFrontend.Height = 100;
                        mFrontend.Y = 0;

                        mFrontend.X = mPosition;
                        mFrontend.Width = 100 - mFrontend.X;

                        mMiddleDragPanel.Width = 5;
                        mMiddleDragPanel.Y = 40;
                        mMiddleDragPanel.Height = 20;
                        mMiddleDragPanel.X = mFrontend.X - mMiddleDragPanel.Width * 0.5;
                        #endregion Both Horizontal.
                    }
                    break;
                case PanelsAlignment.BothVertical:
                    {
                        #region Both Vertical.
                        mFrontend.Y = 50;
                        mFrontend.Height = 50;
                        mFrontend.Width = 100;
                        mFrontend.X = 0;

                        mFrontend.Y = mPosition;
                        mFrontend.Height = 100 - mFrontend.Y;

                        mMiddleDragPanel.Height = 5;
                        mMiddleDragPanel.X = 40;
                        mMiddleDragPanel.Width = 20;
                        mMiddleDragPanel.Y = mFrontend.Y - mMiddleDragPanel.Height * 0.5;
                        #endregion Both Vertical.
                    }
                    break;
                case PanelsAlignment.One:
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// A plugin that is not a BaseModulizer leaves mModulizer null, and the SetUI call then
        /// throws NullReferenceException.
        /// </summary>
        protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
        {
            mModulizer = dsp as BaseModulizer;

            mModulizer.SetUI(this);
            base.OnSetDspPlugin(dsp);
        }

        public override void OnParametersLoaded()
        {
            
        }

        /// <summary>
        /// True only for direct children of the module manager; deeper modules and modules without
        /// a parent give false.
        /// </summary>
        private bool IsTopModule(BaseModule module)
        {
            if (module.ParentModule != null && module.ParentModule == mModuleManager)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Skipped before initialization and during a data load; InitializeGuiComponents and GoInto
        /// rebuild the panels afterwards.
        /// </summary>
        private void MModuleManager_OnAddedModule(BaseModule module)
        {
            if (mInited && !mFreezeAddModule)
            {
                AddModule(module, true);
            }
        }

        /// <summary>
        /// The front end is updated at once. A track panel is made now when a Gui exists, and
        /// otherwise the module waits in the lazy list.
        /// </summary>
        private void AddModule(BaseModule module, bool addUIModule)
        {
            AddModuleToFrontEnd(module, addUIModule);

            if (Gui == null)
            {
                mLazyInitTrackModules.Add(module);
            }
            else
            {
                AddTrackModulePanel(module);
            }
        }

        /// <summary>
        /// Throws ArgumentException if the module already has a panel.
        /// </summary>
        private void AddTrackModulePanel(BaseModule module)
        {
            TrackModulePanel trackmodule = new TrackModulePanel(module, this.Gui);
            mTrackModules.Add(module, trackmodule);
        }

        public override void BeginLoadData()
        {
            mFreezeAddModule = true;
        }

        public override void EndLoadData()
        {
            mFreezeAddModule = false;
        }

        /// <summary>
        /// Removal from the manager also removes the module's front-end UI.
        /// </summary>
        private void MModuleManager_OnRemovedModule(BaseModule obj)
        {
            Removemodule(obj, true);
        }

        /// <summary>
        /// With removeUIModule false only the track panel is dropped, and the front end keeps the
        /// module. This is how ClearUIModules switches containers without touching the front end.
        /// </summary>
        private void Removemodule(BaseModule obj, bool removeUIModule)
        {
            if (removeUIModule)
            {
                if (IsTopModule(obj) && !mModulizer.mModuleManager.IsProtectedModule(obj))
                {
                    // We allow deleting top modules, so tell the module to allow deleting as well.
                    mFrontend.RemoveModule(obj, false);
                }
                else
                    mFrontend.RemoveModule(obj, true);
            }

            if (Gui != null)
                mTrackModules.Remove(obj);
            else
                mLazyInitTrackModules.Remove(obj);
        }

        private void ClearUIModules()
        {
            // Iterates over a copy of the keys, because Removemodule removes entries and changing
            // a dictionary during its own enumeration throws InvalidOperationException.
            foreach (var item in new List<BaseModule>(mTrackModules.Keys))
            {
                Removemodule(item, false);
            }
        }

        /// <summary>
        /// Adds only direct submodules, with addUIModule false, so the front end is left as it is
        /// and only track panels are rebuilt for this level.
        /// </summary>
        private void RebuildSynthGraph(IModuleContainer parent)
        {
            foreach (var subModule in parent.SubModules)
            {
                AddModule(subModule, false);
            }
        }

        GroupModule mParent;

        /// <summary>
        /// Ignores anything that is not a GroupModule. The selection is cleared last because it may
        /// refer to panels that were just discarded.
        /// </summary>
        internal void GoInto(BaseModule module, bool animateCameraToFill = true)
        {
            if (module is GroupModule)
            {
                ClearUIModules();
                mParent = module as GroupModule;
                RebuildSynthGraph(mParent);
                if (animateCameraToFill)
                    mGrid.AnimateCameraToFillAllObjects();
                mGrid.Editor.SelectorHandler.ClearSelection();
            }
        }

        /// <summary>
        /// Each selected object is cast to TrackModulePanel by the foreach, which throws
        /// InvalidCastException for any other type. One protected module cancels the whole group
        /// with a warning before any change, and the change runs as an undoable command.
        /// </summary>
        internal void MakeGroup(ReadOnlyCollection<ITransformSequenceObject> selectedReferences)
        {
            List<BaseModule> mods = new List<BaseModule>(selectedReferences.Count);
            foreach (TrackModulePanel m in selectedReferences)
            {
                if (mModuleManager.IsProtectedModule(m.Module))
                {
                    DialogManager.Show("Can not make group when it contains protected modules.", "Make group", DialogIcon.Warning);
                    return;
                }
                mods.Add(m.Module);
            }

            MakeGroupCommand mg = new MakeGroupCommand(this, mods);
            UndoRedo.AddAndRunCommand(mg);

            mGrid.Editor.SelectorHandler.ClearSelection();
        }

        /// <summary>
        /// Must run only once Gui exists, since AddTrackModulePanel passes it to each new panel.
        /// </summary>
        private void LazyInit()
        {
            if (mLazyInitTrackModules.Count > 0)
            {
                foreach (var item in mLazyInitTrackModules)
                {
                    AddTrackModulePanel(item);
                }
                mLazyInitTrackModules.Clear();
            }
        }

        /// <summary>
        /// Replays the added-module handler for every module, so the mInited and load-freeze checks
        /// still apply.
        /// </summary>
        private void InvalidateAllModules()
        {
            foreach (var module in mModulizer.mModuleManager.Modules)
            {
                MModuleManager_OnAddedModule(module);
            }
        }

        internal void UpdateModuleForEdit(BaseModule module)
        {
        }

        /// <summary>
        /// Returns null for modules without a panel at the current container level.
        /// </summary>
        internal ITransformSequenceObject GetModulePanel(BaseModule module)
        {
            if (mTrackModules.ContainsKey(module))
                return mTrackModules[module];
            return null;
        }

        /// <summary>
        /// Does nothing before the front end exists.
        /// </summary>
        internal void UpdateModuleUIUp(BaseModule module)
        {
            if (mFrontend != null)
            {
                UpdateModuleUIRecursiveUp(module);
                mFrontend.UpdateLayout();
                mGrid.RefreshCache();
            }
        }

        /// <summary>
        /// Stops at the module manager. Each parent is handled through UpdateModuleUIUp, so every
        /// level also updates the front-end layout and refreshes the grid cache. The panel returned
        /// by GetModuleUIPanel is used directly.
        /// </summary>
        private void UpdateModuleUIRecursiveUp(BaseModule module)
        {
            if (module != mModuleManager)
            {
                ModuleUIPanel modulePanel = mFrontend.GetModuleUIPanel(module);
                mFrontend.UpdateModule(modulePanel.ModuleUI);

                if (module.ParentModule != null)
                {
                    UpdateModuleUIUp(module.ParentModule);
                }
            }
        }

        internal ModuleUIPanel GetModuleUIPanel(BaseModule module)
        {
            return mFrontend.GetModuleUIPanel(module);
        }

        /// <summary>
        /// When IsSuperGroupOf gives true, the panel of the realSuper it outputs is returned;
        /// otherwise the module's own panel is. Either lookup gives null when that module has no
        /// panel at the current level.
        /// </summary>
        internal TrackModulePanel GetModuleUIPanel(BaseModule module, BaseModule superGroupOf)
        {
            BaseModule realSuper;
            if (module.IsSuperGroupOf(superGroupOf, out realSuper))
            {
                if (mTrackModules.ContainsKey(realSuper))
                    return mTrackModules[realSuper];
                else
                    return null;
            }
            else
            {
                if (mTrackModules.ContainsKey(module))
                    return mTrackModules[module];
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns null when no module type is chosen in the toolbox. The new module starts 20 wide
        /// and 1 high.
        /// </summary>
        internal TrackModulePanel CreateModule()
        {
            Type searchType = mBackendLayer.Toolbox.SelectedModule;
            if (searchType != null)
            {
                TrackModulePanel trackModule;
                // Creation and insertion run while holding SoundEngine.SoundLocker, so no other
                // code holding that lock runs during the change.
                lock (SoundEngine.SoundLocker)
                {
                    BaseModule moduleOfType = ModulesRegistration.CreateInstance(searchType, mModulizer.mModuleManager);
                    moduleOfType.GuiPosition.Width = 20;
                    moduleOfType.GuiPosition.Height = 1;
                    trackModule = AddModule(moduleOfType);
                }
                return trackModule;
            }
            return null;
        }

        /// <summary>
        /// The lookup expects that adding the submodule has already created a panel through
        /// OnAddedModule. When no entry exists, for example during a data load or before
        /// initialization, the indexer throws KeyNotFoundException.
        /// </summary>
        public TrackModulePanel AddModule(BaseModule module)
        {
            CurrentModuleContainer.AddSubModule(module);
            return mTrackModules[module];
        }

        internal void UpdateParameterStates()
        {
            mModulizer.UpdateParameterStates();
        }

        public void OnAddedModule(BaseModule module)
        {

        }

        public void OnRemovedModule(BaseModule module)
        {

        }

        /// <summary>
        /// Ignored until the grid exists. A container that is not a GroupModule is passed through
        /// and then ignored by GoInto.
        /// </summary>
        void IModulizerUI.RebuildSynthGraph(IModuleContainer moduleContainer)
        {
            if (mGrid != null)
                GoInto(moduleContainer as BaseModule);
        }


        public void SetCustomData(CustomNode custom)
        {

        }

        public void GetCustomData(CustomNode customData)
        {

        }
    }
}
