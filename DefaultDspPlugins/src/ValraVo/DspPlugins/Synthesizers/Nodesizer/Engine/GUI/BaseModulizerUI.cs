/*
 * Builds and drives the editor for a node-based modular synth: a toolbar, a sidebar holding a
 * structure editor and a module catalog, an optional on-screen piano, a full-screen parameter
 * overlay, and a grid where module panels sit. One module container is shown at a time.
 * RebuildSynthGraph tears down every module panel and builds panels for that container's
 * submodules, registering their inputs, outputs and sliders in lookup tables. Mouse routing,
 * input-to-output connection dragging and each render pass, which paints output waveforms and
 * connection curves, all read those tables. Connecting, disconnecting and grouping go through
 * undo/redo commands, and InitializeGuiComponents must run before any panel work because it
 * creates the grid and panels the handlers use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using SharpDepend.Storage;
using SoundEngine3;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using ValraVo;
using ValraVo.Commands;
using ValraVo.DspPlugins;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Commands;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.GUI;
using ValraVo.Resources;
using ValraVo.TrackArea;

using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;



namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI
    {
/// <summary>
/// Abstract. The modulizer type given to the constructor is read only when building the toolbar,
/// where it decides whether a piano toggle is added.
/// </summary>
public abstract class BaseModulizerUI : GuiDspPlugin, IModulizerUI
{
    /// <summary>
    /// Height in unscaled pixels of the sidebar's top button row; ToolsShowingTick never lets the
    /// sidebar shrink below this times the DPI scale.
    /// </summary>
    private const int TOP_HEIGHT = 32;
    /// <summary>
    /// Unscaled sidebar width; the toolbar starts at this X so that it sits to the right of the
    /// sidebar.
    /// </summary>
    private const int LEFT_WIDTH = 150;
    /// <summary>
    /// Full piano height before DPI scaling; the show and hide animation scales it, and it is also
    /// kept free below the module list.
    /// </summary>
    private const int PIANO_HEIGHT = 50;
    private const int ELEMENT_HEIGHT = 40;

    /// <summary>
    /// Length of both the piano and the tools slide animations.
    /// </summary>
    private static readonly TimeSpan MENU_ANIMATION_SPEED = TimeSpan.FromMilliseconds(200);
    /// <summary>
    /// Created on the first show or hide and reused afterwards, so only one piano and one tools
    /// animation object exists each.
    /// </summary>
    private CurrentAnimation<bool> mShowingPianoAnimation;
    private CurrentAnimation<bool> mShowingToolsAnimation;
    /// <summary>
    /// Container whose submodules are on screen; it is null until the first RebuildSynthGraph and
    /// is assigned only at the end of that method.
    /// </summary>
    private IModuleContainer mCurrentModuleContainer;

    /// <summary>
    /// The list and the dictionary hold the same panels: the list gives the index order used by
    /// GetModulePanel(int) and by the reverse teardown, and the dictionary gives lookup by module.
    /// Only the private AddModulePanel and RemoveModulePanel pair changes them, which keeps the two
    /// in step.
    /// </summary>
    private List<ModulePanel> mModulePanelsList = new List<ModulePanel>();
    private Dictionary<BaseModule, ModulePanel> mModulePanels = new Dictionary<BaseModule, ModulePanel>();
    /// <summary>
    /// Panels of the inputs and outputs of the modules now shown; the outputs list is scanned while
    /// an input is dragged, to find drop targets.
    /// </summary>
    private List<Panel> mModuleOutputs = new List<Panel>();
    private List<Panel> mModuleInputs = new List<Panel>();
    /// <summary>
    /// Input to panel, for shown modules only. The render pass checks membership here to tell
    /// whether the other end of a connection is on screen.
    /// </summary>
    private Dictionary<ModuleInput, Panel> mMappedInputs = new Dictionary<ModuleInput, Panel>();
    /// <summary>
    /// Sliders grouped per module. A module's key is added with its first slider and dropped when
    /// its last slider is removed, so no empty lists stay behind.
    /// </summary>
    private Dictionary<BaseModule, List<IMinMaxValueControl>> mMappedParameters = new Dictionary<BaseModule, List<IMinMaxValueControl>>();
    /// <summary>
    /// Output to waveform texture panel, for shown modules; each of these textures is repainted on
    /// every frame.
    /// </summary>
    private Dictionary<ModuleOutput, TexturePanel> mMappedOutputs = new Dictionary<ModuleOutput, TexturePanel>();
    private Dictionary<int, TouchedModule> mMouseDownModuleStartPositions = new Dictionary<int, TouchedModule>();
    /// <summary>
    /// Shared background of the toolbar and the sidebar.
    /// </summary>
    private static readonly Color PanelColor = new Color(180, 45, 45, 45);
    /// <summary>
    /// Grid area that draws module panels and owns the camera, the active tool and the selection
    /// handler.
    /// </summary>
    internal NodisizerAreaHandler mGrid;

    internal PianoPanel piano;
    internal ScrollPanel toolbar;
    internal Panel sideBar;
    internal Panel innerGuiPanel;
    internal ScrollPanel GuiPanel;
    internal Panel StructurePanel, ItemsPanel;

    private Panel parameterContainer;
    private ValueEditor parameterName;
    private ValueEditor parameterValue;
    private ValueEditor parameterMaxValue;
    private ValueEditor parameterMinValue;
    private Button parameterInternally;

    private Panel moduleIOContainer;
    private ValueEditor moduleIOName;
    private Label moduleIOConnectedTo;
    private Button moduleIOInternally;
    /// <summary>
    /// Read once in InitializeGuiComponents; every pixel size set afterwards in this class is
    /// multiplied by it.
    /// </summary>
    private double mDpiScale;

    private Panel moduleContainer;
    private ValueEditor moduleName;

    /// <summary>
    /// Pairs a panel with the offset between the pointer and the panel position.
    /// </summary>
    private struct TouchedModule
    {
        public Panel Module;
        public Vector2 RelateMousePosAndPanelPos;
    }

    public IModuleContainer CurrentModuleContainer
    {
        get { return mCurrentModuleContainer; }
    }



    /// <summary>
    /// Registers a panel in both collections. A second panel for the same module throws before
    /// either collection is touched, so each module has at most one panel.
    /// </summary>
    private void AddModulePanel(BaseModule module, ModulePanel panel)
    {
        if (mModulePanels.ContainsKey(module))
            throw new AlreadyExistException("Module panel already exist.");
        mModulePanels.Add(module, panel);
        mModulePanelsList.Add(panel);
    }

    /// <summary>
    /// Throws when the module has no panel; otherwise drops it from both collections.
    /// </summary>
    private void RemoveModulePanel(BaseModule module)
    {
        if (!mModulePanels.ContainsKey(module))
            throw new DoNotExistException("Module panel do not exist.");
        ModulePanel p = mModulePanels[module];
        mModulePanels.Remove(module);
        mModulePanelsList.Remove(p);
    }

    /// <summary>
    /// Returns null instead of throwing, so callers can use it to test whether a module is on
    /// screen.
    /// </summary>
    internal ModulePanel GetModulePanel(BaseModule module)
    {
        if (!mModulePanels.ContainsKey(module))
            return null;
        return mModulePanels[module];
    }

    /// <summary>
    /// True once the base class has created the Gui. RebuildSynthGraph skips all panel work while
    /// this is false.
    /// </summary>
    public bool IsGuiInitialized
    {
		get { return Gui != null; }
    }

    private SoundEngineContext mApplication;
    private ModuleManager.ModulizerType mType;
    private BaseModulizer mModulizer;

    /// <summary>
    /// Only stores its arguments; no GUI element exists until InitializeGuiComponents runs.
    /// </summary>
    public BaseModulizerUI(SoundEngineContext application, ModuleManager.ModulizerType type)
    {
        mApplication = application;
        mType = type;
    }


    internal void UpdateParameterStates()
    {
        mModulizer.UpdateParameterStates();
    }

    /// <summary>
    /// The plugin must be a BaseModulizer, or the cast throws InvalidCastException. The back link
    /// via SetUI is set before the base call, so the modulizer already knows its UI during any base
    /// handling.
    /// </summary>
    protected override void OnSetDspPlugin(BaseDspPluginInstance dsp)
    {
        mModulizer = (BaseModulizer)dsp;

        mModulizer.SetUI(this);

        base.OnSetDspPlugin(dsp);
    }

    /// <summary>
    /// The grid only takes draw and touch input while the plugin window is shown; OnHide turns both
    /// off again.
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

    /// <summary>
    /// Order matters. Root mouse events are hooked first, then the grid is made and bound to the
    /// display, then the toolbar, sidebar, piano and overlay are built, because the press handler
    /// and the render pass use all of them. The root container comes from the modulizer's module
    /// manager. It is rebuilt while the sound engine lock is held, and the camera is then fitted to
    /// show every object.
    /// </summary>
    protected override void InitializeGuiComponents(Panel gui)
    {
        mDpiScale = Application.DPIScaleFactor;

        gui.BackgroundColor = Color.Transparent;

        gui.Events.OnMousePressing2 += Events_OnMousePressing;
        gui.Events.OnMouseMoving += Events_OnMouseMoving;
        gui.Events.OnMouseUnpressing += Events_OnMouseUnpressing;
        gui.Events.OnScaleChanged += Events_OnScaleChanged;

        mGrid = new NodisizerAreaHandler(this, 100);
        mGrid.SetGraphicsHost(Gui.Display);
        mGrid.Initialize(Application, UndoRedo);

        CreateToolBar();
        CreateSideBar();
        CreatePianoBar();
        CreateGUIPanel();


        lock (SoundEngine.SoundLocker)
        {
            RebuildSynthGraph(mModulizer.mModuleManager);
        }

        mGrid.AnimateCameraToFillAllObjects();
    }

    /// <summary>
    /// Only the piano's colour and handlers are set here; its height and Y come from the show
    /// animation ticks, and its width is reset on each render.
    /// </summary>
    private void CreatePianoBar()
    {
        piano = new PianoPanel(Gui, true);
        piano.BackgroundColor = Color.Black;
        piano.DimensionInProcent = false;

        piano.OnNotePressed += Piano_OnNotePressed;
        piano.OnNoteReleased += Piano_OnNoteReleased;

        Gui.MainPanel.AddComponent(piano);
    }

    /// <summary>
    /// Gates the forwarding of move and release events; it is set by the first press that gets past
    /// the early returns of the press handler.
    /// </summary>
    private bool mouseDown = false;

    /// <summary>
    /// Decides whether the grid gets this touch. A press on a grid button gives the grid the touch
    /// and nothing else. While the full-screen overlay is visible the grid is blocked. Otherwise
    /// the press goes to every module panel and to its inputs, outputs and sliders. A hit on any
    /// child of the root, or on any of those controls, turns grid touch off, so dragging a control
    /// does not also pan the view. The handler always returns false.
    /// </summary>
    private bool Events_OnMousePressing(object sender, double x, double y, int id)
    {
        BaseObject panel = (BaseObject)sender;

        if (mGrid.IsOverButton(x, y))
        {
            mGrid.TouchEnabled = true;
            return false;
        }

        if (innerGuiPanel.Visible)
        {
            mGrid.TouchEnabled = false;
            return false;
        }

        // Covers the direct components and parts of the root panel, such as the toolbar, the
        // sidebar and the piano.
        bool b = IsMouseOverAnyChildren(x, y, id, panel);

        foreach (KeyValuePair<BaseModule, ModulePanel> k in mModulePanels)
        {
            // The module panel's own MouseDown result is not used; only its inputs, outputs and
            // sliders can mark the press as handled.
            k.Value.MouseDown(x, y, id);

            foreach (KeyValuePair<ModuleInput, Panel> p in k.Value.ModuleInputPanels)
            {
                // Each break leaves only the inner loop, so every remaining module panel and
                // control group still receives the press.
                if (p.Value.MouseDown(x, y, id))
                {
                    b = true;
                    break;
                }
            }

            foreach (KeyValuePair<ModuleOutput, TexturePanel> p in k.Value.ModuleOutputPanels)
            {
                if (p.Value.MouseDown(x, y, id))
                {
                    b = true;
                    break;
                }
            }

            foreach (KeyValuePair<ParameterProperties, IMinMaxValueControl > p in k.Value.ModuleParameterSliders)
            {
                if ((p.Value as Panel).MouseDown(x, y, id))
                {
                    b = true;
                    break;
                }
            }
        }

		

        // Example: a press on a slider sets b, so the grid gets no touch; a press on empty canvas
        // leaves b false, so the grid can pan or select.
        mGrid.TouchEnabled = !b;
	    mouseDown = true;

        return false;
    }

    /// <summary>
    /// Moves go to every module panel and its input and output panels; sliders are not forwarded
    /// moves from here.
    /// </summary>
    private void Events_OnMouseMoving(object sender, double x, double y, int id)
    {
        if (mouseDown)
        {
            foreach (KeyValuePair<BaseModule, ModulePanel> k in mModulePanels)
            {
                k.Value.MouseMove(x, y, id);

                foreach (KeyValuePair<ModuleInput, Panel> p in k.Value.ModuleInputPanels)
                {
                    p.Value.MouseMove(x, y, id);
                }

                foreach (KeyValuePair<ModuleOutput, TexturePanel> p in k.Value.ModuleOutputPanels)
                {
                    p.Value.MouseMove(x, y, id);
                }
            }
        }
    }

    /// <summary>
    /// Iterates a snapshot of the panels, so release handlers can add or remove module panels
    /// without breaking the enumeration of the dictionary.
    /// </summary>
    private void Events_OnMouseUnpressing(object sender, double x, double y, int id)
    {
        if (mouseDown)
        {
            foreach (ModulePanel k in new List<ModulePanel>(mModulePanels.Values))
            {
                k.MouseUp(x, y, id);

                foreach (KeyValuePair<ModuleInput, Panel> p in k.ModuleInputPanels)
                {
                    p.Value.MouseUp(x, y, id);
                }

                foreach (KeyValuePair<ModuleOutput, TexturePanel> p in k.ModuleOutputPanels)
                {
                    p.Value.MouseUp(x, y, id);
                }
            }
        }
    }

    /// <summary>
    /// Hit-tests the panel's components, then its parts. The second loop runs even after a hit in
    /// the first, but it cannot turn the result back to false.
    /// </summary>
    private bool IsMouseOverAnyChildren(double x, double y, int id, BaseObject panel)
    {
        bool b = false;
        foreach (BaseObject k in panel.GetComponents())
        {
            if (k.IsMouseOver(x, y, id))
            {
                b = true;
                break;
            }
        }

        foreach (BaseObject k in panel.GetParts())
        {
            if (k.IsMouseOver(x, y, id))
            {
                b = true;
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// The toolbar is stretched from its X to the right edge, and the piano spans the full width.
    /// The grid is drawn first, then the waveforms and connection lines are painted over it, and
    /// the base call draws the child components last.
    /// </summary>
    protected override void OnRender(IGraphicsDevice canvas)
    {
        toolbar.Width = canvas.RenderWidth - toolbar.X;

        piano.Width = canvas.RenderWidth;

		
        mGrid.Draw();


        Parent rs = new Parent();
        rs.SetResolution(canvas.RenderWidth, canvas.RenderHeight);

		Events_OnRender (canvas, rs);
        base.OnRender(canvas);
    }

    /// <summary>
    /// Places applyOn to the right of afterThis with a gap of 2 times the DPI scale, and copies its
    /// Y and height. Example with scale 1.5: a previous panel at X 2 with width 150 puts the next
    /// panel at X 155. With null, only X is set, to an unscaled 2.
    /// </summary>
    private void SetPanelAfterH(Panel afterThis, Panel applyOn)
    {
        if (afterThis == null)
        {
            applyOn.X = 2;
        }
        else
        {
            applyOn.X = afterThis.X + afterThis.Width + 2d * mDpiScale;
            applyOn.Y = afterThis.Y;
            applyOn.Height = afterThis.Height;
        }
    }
    /// <summary>
    /// Vertical counterpart: places applyOn below afterThis with a scaled 2-pixel gap and copies
    /// its X and width. Example with scale 1: previous Y 2, height 40 gives Y 44. With null, only Y
    /// is set, to 2 times the scale.
    /// </summary>
    private void SetPanelAfterV(Panel afterThis, Panel applyOn)
    {
        if (afterThis == null)
        {
            applyOn.Y = 2d * mDpiScale;
        }
        else
        {
            applyOn.Y = afterThis.Y + afterThis.Height + 2d * mDpiScale;
            applyOn.X = afterThis.X;
            applyOn.Width = afterThis.Width;
        }
    }

    /// <summary>
    /// Lays out the buttons left to right: an optional piano toggle, zoom out, fill screen, then
    /// the pan, select and pen tools, which act as a radio group bound to the grid's tool.
    /// </summary>
    private void CreateToolBar()
    {
        Color buttonColor = GlobalColors.BaseAudioColor;

        toolbar = new ScrollPanel(Gui);
		toolbar.setBackgroundColor (PanelColor);
        toolbar.DimensionInProcent = false;
		toolbar.X = LEFT_WIDTH * mDpiScale;
        toolbar.Height = 32d * mDpiScale;
        toolbar.BackgroundColor = PanelColor;
        toolbar.Scrollable = true;
		toolbar.setLockedHeight (true);

        Gui.MainPanel.AddComponent(toolbar);
        Panel lastButton = null;

        // Only the Poly_Midi type gets a piano toggle. It starts active, and ShowPiano runs at
        // once so the piano matches the toggle.
        if (mType == ModuleManager.ModulizerType.Poly_Midi)
        {
            Button b = new Button(Gui);
            b.BackgroundColor = new Color(65, 65, 65);
            b.setBgColorPressed(buttonColor);
            b.setColorIconPressed(Color.Black);
            b.Width = 100d * mDpiScale;
            b.Height = toolbar.Height;
            b.setTextureIcon("Images/Icons/piano.png");
            b.ActiveButton = true;
            b.IsActivated = true;

            b.OnActivate += (object a, double ro, double co, int idd) => { ShowPiano(); };
            b.OnDeactivate += (object a, double ro, double co, int idd) => { HidePiano(); };

            toolbar.AddComponent(b);
            lastButton = b;
            SetPanelAfterH(null, b);
            ShowPiano();
        }


        Button goOut = new Button(Gui);
        goOut.BackgroundColor = new Color(65, 65, 65);
        goOut.setBgColorPressed(buttonColor);
        goOut.setColorIconPressed(Color.Black);
        goOut.Width = 100d * mDpiScale;
        goOut.Height = toolbar.Height;
        goOut.setTextureIcon("Images/Icons/zoomout.png");

        goOut.OnClick += GoOut_OnClick;

        toolbar.AddComponent(goOut);
        // lastButton is still null when there is no piano toggle, so the zoom-out button then
        // starts at X 2.
        SetPanelAfterH(lastButton, goOut);

        Button fillScreen = new Button(Gui);
        fillScreen.BackgroundColor = new Color(65, 65, 65);
        fillScreen.setBgColorPressed(buttonColor);
        fillScreen.setColorIconPressed(Color.Black);
        fillScreen.Width = 100d * mDpiScale;
        fillScreen.Height = toolbar.Height;
        fillScreen.setTextureIcon("Images/Icons/icon_fillscreen.png");

        fillScreen.OnClick += (object a, double ro, double co, int idd) =>
            {
                mGrid.AnimateCameraToFillAllObjects();
            };

        toolbar.AddComponent(fillScreen);
        SetPanelAfterH(goOut, fillScreen);


        // All three tool buttons are created before any handler is attached, so each lambda can
        // refer to the other two.
        Button pan = new Button(Gui);
        Button select = new Button(Gui);
        Button add = new Button(Gui);

        pan.BackgroundColor = new Color(65, 65, 65);
        pan.setBgColorPressed(buttonColor);
        pan.setColorIconPressed(Color.Black);
        pan.Width = 100d * mDpiScale;
        pan.setTextureIcon("Images/Icons/move2.png");
        pan.ActiveButton = true;
        pan.IsActivated = true;
        // mLastToolUsed is assigned before the other tools are switched off, so their deactivate
        // handlers see that they are no longer current and stay off.
        pan.OnActivate += (object sender, double x, double y, int id) =>
        {
            mLastToolUsed = pan;
            select.IsActivated = false;
            add.IsActivated = false;
            mGrid.Tool = ToolButton.Pan;
        };
        // Reactivates the button without events if it is still the current tool, so clicking the
        // active tool again cannot leave the grid with no tool selected.
        pan.OnDeactivate += (object sender, double x, double y, int id) =>
            {
                if (pan == mLastToolUsed)
                    pan.ActivateWithoutEvents();
            };

        toolbar.AddComponent(pan);
        // pan, select and add get no height of their own; SetPanelAfterH copies it from the button
        // to their left.
        SetPanelAfterH(fillScreen, pan);

        select.BackgroundColor = new Color(65, 65, 65);
        select.setBgColorPressed(buttonColor);
        select.setColorIconPressed(Color.Black);
        select.Width = 100d * mDpiScale;
        select.setTextureIcon("Images/Icons/icon_select.png");
        select.ActiveButton = true;
        select.IsActivated = false;
        select.OnActivate += (object sender, double x, double y, int id) =>
        {
            mLastToolUsed = select;
            pan.IsActivated = false;
            add.IsActivated = false;
            mGrid.Tool = ToolButton.Selector;
        };

        select.OnDeactivate += (object sender, double x, double y, int id) =>
        {
            if (select == mLastToolUsed)
                select.ActivateWithoutEvents();
        };
        toolbar.AddComponent(select);
        SetPanelAfterH(pan, select);

        add.BackgroundColor = new Color(65, 65, 65);
        add.setBgColorPressed(buttonColor);
        add.setColorIconPressed(Color.Black);
        add.Width = 100d * mDpiScale;
        add.setTextureIcon("Images/Icons/pen.png");
        add.ActiveButton = true;
        add.IsActivated = false;
        add.OnActivate += (object sender, double x, double y, int id) =>
        {
            mLastToolUsed = add;
            pan.IsActivated = false;
            select.IsActivated = false;
            mGrid.Tool = ToolButton.Pen;
        };

        add.OnDeactivate += (object sender, double x, double y, int id) =>
        {
            if (add == mLastToolUsed)
                add.ActivateWithoutEvents();
        };
        toolbar.AddComponent(add);
        SetPanelAfterH(select, add);

    }

    /// <summary>
    /// Runs when the display size changes. Both slide animations are replayed to their current
    /// targets so heights are recomputed for the new size. A ShowUI call that was deferred because
    /// the Gui was missing runs now. The catalog is resized to the height that remains. Example
    /// with scale 1, main height 800 and list RealY 100: the items panel gets 700 and the list gets
    /// 800 - 100 - 50 - 10 = 640.
    /// </summary>
    private void Events_OnScaleChanged()
    {
        ShowToolsAnimation(mToolsShown);
        ShowPianoAnimation(mPianoShown);

        if (mCallShowUI)
        {
            ShowUI();
            mCallShowUI = false;
        }        
        
        ItemsPanel.Height = Gui.MainPanel.Height - moduleList.RealY;
        moduleList.Height = Gui.MainPanel.Height - moduleList.RealY - PIANO_HEIGHT * mDpiScale - 10;
    }

    private void ShowPiano()
    {
        ShowPianoAnimation(true);
    }

    private void HidePiano()
    {
        ShowPianoAnimation(false);
    }

    /// <summary>
    /// Records the target visibility so a scale change can replay it. The first call creates the
    /// animation; later calls stop the running one and restart it with the new target, so a new
    /// request overrides an unfinished slide.
    /// </summary>
    private void ShowPianoAnimation(bool visibility)
    {
        mPianoShown = visibility;

        if (mShowingPianoAnimation == null)
        {
            mShowingPianoAnimation = AnimationUtils<bool>.Run(MENU_ANIMATION_SPEED, PianoShowingTick, AnimationBase.Tanh, visibility);
            return;
        }

        AnimationUtils<bool>.Stop(mShowingPianoAnimation);
        AnimationUtils<bool>.ReuseRun(mShowingPianoAnimation, MENU_ANIMATION_SPEED, PianoShowingTick, visibility);
    }

    /// <summary>
    /// The tick scales the height by value, so a value of 1 means full height. Y keeps the piano's
    /// bottom edge on the render bottom: with scale 2 and value 0.5 the height is 50 and Y is
    /// RenderHeight - 50. When hiding, the piano stays visible and hit-testable until finish, so it
    /// is drawn while it slides out.
    /// </summary>
    private void PianoShowingTick(double value, bool finish, bool visibility)
    {
        if(visibility)
        {
            piano.Height = PIANO_HEIGHT * mDpiScale * value;
            piano.Y = Gui.Display.GraphicsDevice.RenderHeight - piano.Height;
            piano.Visible = true;
            piano.Intersectable = true;
        }
        else
        {
            piano.Height = PIANO_HEIGHT * mDpiScale * (1 - value);
            piano.Y = Gui.Display.GraphicsDevice.RenderHeight - piano.Height;
            if(finish)
            {
                piano.Visible = false;
                piano.Intersectable = false;
            }
        }
    }

    /// <summary>
    /// The button text names the action that the next click performs, so "Hide" is shown while the
    /// tools are visible.
    /// </summary>
    private void ShowTools()
    {
        toolsVisibility.setText("Hide");
        ShowToolsAnimation(true);
    }

    private void HideTools()
    {
        toolsVisibility.setText("Show");
        ShowToolsAnimation(false);
    }

    /// <summary>
    /// Same stop-and-reuse pattern as ShowPianoAnimation, for the sidebar's height.
    /// </summary>
    private void ShowToolsAnimation(bool visibility)
    {
        mToolsShown = visibility;
        if (mShowingToolsAnimation == null)
        {
            mShowingToolsAnimation = AnimationUtils<bool>.Run(MENU_ANIMATION_SPEED, ToolsShowingTick, AnimationBase.Tanh, visibility);
            return;
        }

        AnimationUtils<bool>.Stop(mShowingToolsAnimation);
        AnimationUtils<bool>.ReuseRun(mShowingToolsAnimation, MENU_ANIMATION_SPEED, ToolsShowingTick, visibility);
    }

    /// <summary>
    /// The sidebar height runs between the top button row (TOP_HEIGHT times the scale) and the
    /// render height plus that row. Example with scale 1, render height 600 and value 1 while
    /// showing: 632. Ticks are skipped while there is no graphics host.
    /// </summary>
    private void ToolsShowingTick(double value, bool finish, bool visibility)
    {
        var display = GraphicsHost;
        if (display != null)
        {
            if (visibility)
            {
                this.sideBar.Height = display.GraphicsDevice.RenderHeight * value + TOP_HEIGHT * mDpiScale;
            }
            else
            {
                this.sideBar.Height = display.GraphicsDevice.RenderHeight * (1 - value) + TOP_HEIGHT * mDpiScale;
            }
        }
    }

    /// <summary>
    /// Collects the modules behind the given panels and runs the group command through undo/redo,
    /// then clears the grid selection.
    /// </summary>
    public void MakeGroup(IEnumerable<ModulePanel> modulePanels)
    {
        List<BaseModule> l = new List<BaseModule>(modulePanels.Count());
        foreach (ModulePanel k in modulePanels)
        {
            l.Add(k.Module);
        }
        MakeGroupCommand cmd = new MakeGroupCommand(mGrid, this, l);
        UndoRedo.AddAndRunCommand(cmd);

        mGrid.Editor.SelectorHandler.ClearSelection();
    }

    /// <summary>
    /// A module that is not a container becomes null through the as cast, and RebuildSynthGraph
    /// then throws ArgumentNullException. After the switch, the selection is cleared and the camera
    /// is fitted to the new contents.
    /// </summary>
    public void GoInto(BaseModule module)
    {
        RebuildSynthGraph(module as IModuleContainer);
        mGrid.Editor.SelectorHandler.ClearSelection();
        mGrid.AnimateCameraToFillAllObjects();
    }

    /// <summary>
    /// Note numbers and velocities are cast to byte unchecked, so values above 255 wrap around.
    /// </summary>
    private void Piano_OnNotePressed(int note, int velocity)
    {
        mModulizer.PressNote((byte)note, (byte)velocity, 0);
    }

    private void Piano_OnNoteReleased(int note)
    {
        mModulizer.ReleaseNote((byte)note, 0, 0);
    }

    /// <summary>
    /// Rebuilds the current container in place; it does nothing before the first rebuild.
    /// </summary>
    private void ReloadTest_OnClick(object sender, double x, double y, int id)
    {
        IModuleContainer m = mCurrentModuleContainer;
        if (m != null)
        {
            RebuildSynthGraph(m);
        }
    }

    /// <summary>
    /// Moves one level up. At the top level, where the parent is null or not a container, the is
    /// check fails and the click does nothing.
    /// </summary>
    private void GoOut_OnClick(object sender, double x, double y, int id)
    {
        IModuleContainer m = mCurrentModuleContainer;
        if (m != null)
        {
            if (m.ParentModule is IModuleContainer)
            {
                RebuildSynthGraph(m.ParentModule as IModuleContainer);
                mGrid.Editor.SelectorHandler.ClearSelection();
                mGrid.AnimateCameraToFillAllObjects();
            }
        }
    }

    /// <summary>
    /// Builds a 2x2 grid of 75x32 buttons, scaled: tools visibility top-left, structure top-right,
    /// catalog bottom-left, overlay UI bottom-right. The structure and items panels start below
    /// that grid. Example with scale 1: 32 + 32 + 5 = 69.
    /// </summary>
    private void CreateSideBar()
    {
        sideBar = new Panel(Gui);
        sideBar.DimensionInProcent = false;
        sideBar.Width = LEFT_WIDTH * mDpiScale;
        sideBar.BackgroundColor = PanelColor;
        Gui.MainPanel.AddComponent(sideBar);

        double width = 75d * mDpiScale;
        double heigh = 32d * mDpiScale;
        double pos1 = 0d;
        double pos2 = 75d * mDpiScale;
        double pos3 = 0;
        double pos4 = 32d * mDpiScale;


        Button closeWindows = new Button(Gui);
        closeWindows.BackgroundColor = new Color(65, 65, 65);
        closeWindows.Label.Text = "UI";
        closeWindows.Y = pos4;
        closeWindows.X = pos2;
        closeWindows.Width = width;
        closeWindows.Height = heigh;
        closeWindows.OnClick += (object a, double ro, double co, int idd) =>
        {
            ShowUI();
        };
        sideBar.AddComponent(closeWindows);




        //Create structure button
        Button openStructure = new Button(Gui);
        openStructure.BackgroundColor = new Color(65, 65, 65);

        openStructure.setTextureIcon("Images/Icons/icon_ham_preference.png");
        openStructure.Y = pos3;
        openStructure.X = pos2;
        openStructure.Width = width;
        openStructure.Height = heigh;
        // The structure editor and the module catalog share the same space below the buttons, so
        // opening one hides the other.
        openStructure.OnClick += (object a, double ro, double co, int idd) =>
        {
            StructurePanel.Visible = true;
            ItemsPanel.Visible = false;
        };
        sideBar.AddComponent(openStructure);





        //Tools button
        Button openTools = new Button(Gui);
        openTools.BackgroundColor = new Color(65, 65, 65);

        openTools.setTextureIcon("Images/Icons/tools.png");
        openTools.Y = pos4;
        openTools.X = pos1;
        openTools.Width = width;
        openTools.Height = heigh;
        openTools.OnClick += (object a, double ro, double co, int idd) =>
        {
            StructurePanel.Visible = false;
            ItemsPanel.Visible = true;
        };
        sideBar.AddComponent(openTools);





        // A toggle that starts active. ShowTools right after its creation replaces the initial
        // "Show" with "Hide" and opens the sidebar.
        toolsVisibility = new Button(Gui);
        toolsVisibility.BackgroundColor = new Color(65, 65, 65);
        toolsVisibility.Y = pos3;
        toolsVisibility.X = pos1;
        toolsVisibility.Width = width;
        toolsVisibility.Height = heigh;
        toolsVisibility.setText("Show");
        toolsVisibility.ActiveButton = true;
        toolsVisibility.IsActivated = true;

        toolsVisibility.OnActivate += (object a, double ro, double co, int idd) =>
            {
                ShowTools();
            };

        toolsVisibility.OnDeactivate += (object a, double ro, double co, int idd) =>
            {
                HideTools();
            };

        sideBar.AddComponent(toolsVisibility);
        ShowTools();

        CreateStructurePanel(pos4 + heigh + 5d);
        CreateItemsPanel(pos4 + heigh + 5d);

        // The module catalog is the panel shown first.
        StructurePanel.Visible = false;
        ItemsPanel.Visible = true;
    }

    private Button mLastToolUsed;
    private Button toolsVisibility;
    /// <summary>
    /// Set when ShowUI is called before the Gui exists; Events_OnScaleChanged consumes it and then
    /// clears it.
    /// </summary>
    private bool mCallShowUI = false;
    /// <summary>
    /// Last requested visibility of the tools and the piano, replayed on every scale change.
    /// </summary>
    private bool mToolsShown;
    private bool mPianoShown;
    private Listbox moduleList;


    /// <summary>
    /// The "ui" flag loaded from saved data. GetCustomData reports it back while the overlay panel
    /// does not exist yet, so a save before the GUI is built keeps the flag.
    /// </summary>
    private bool mInitShowUI = false;

	/// <summary>
	/// Defers itself when there is no Gui yet. Otherwise the overlay is moved back on screen at X
	/// 0, made visible, and its scroll panel is refilled through BuildParameters.
	/// </summary>
	private void ShowUI()
	{
	    if(Gui == null)
	    {
	        mCallShowUI = true;
	        return;
	    }


		innerGuiPanel.X = 0;
		innerGuiPanel.Visible = true;
		BuildParameters(GuiPanel, false);
	}

	/// <summary>
	/// The missing "ui" property reads as false; only a true value opens the overlay.
	/// </summary>
	public void SetCustomData(CustomNode custom)
	{
	    if (custom.GetPropertyValue<bool>("ui", false))
	    {
	        mInitShowUI = true;
            ShowUI();
	    }
	}

	public void GetCustomData(CustomNode customData)
	{
        customData.AddProperty("ui", innerGuiPanel == null ? mInitShowUI : innerGuiPanel.Visible);
	}

	/// <summary>
	/// The overlay uses percent units to cover the whole main panel. It is hidden both by Visible
	/// and by moving it far off screen. A close button takes the top-left 15% by 10%, and a scroll
	/// panel fills the 90% height below it.
	/// </summary>
	private void CreateGUIPanel()
    {
        innerGuiPanel = new Panel(Gui);
        innerGuiPanel.BackgroundColor = Color.Black;
        innerGuiPanel.DimensionInProcent = true;
        innerGuiPanel.Width = 100;
        innerGuiPanel.Height = 100;
		innerGuiPanel.X = -10000000000;
		innerGuiPanel.Visible = false;

		Button closeUI = new Button(Gui);
		closeUI.DimensionInProcent = true;
		closeUI.Width = 15;
		closeUI.Height = 10;
		closeUI.setTextureIcon("Images/Icons/tools.png");
		closeUI.OnClicked += (object a, double ro, double co, int idd) =>
		{
			innerGuiPanel.Visible = false;
			innerGuiPanel.X = -1000000000;
		};
		innerGuiPanel.AddComponent(closeUI);

		GuiPanel = new ScrollPanel(Gui);
		GuiPanel.setLockedWidth(true);
        GuiPanel.DimensionInProcent = true;
		GuiPanel.Y = 10;
        GuiPanel.Width = 100;
        GuiPanel.Height = 90;
        GuiPanel.BackgroundColor = Color.Transparent;
		innerGuiPanel.AddComponent(GuiPanel);


        Gui.MainPanel.AddComponent(innerGuiPanel);
    }

    /// <summary>
    /// The three editors below share one spot. The parameter, IO and module editors are stacked,
    /// and only one is visible at a time: UpdateParameterForEdit, UpdateModuleIOForEdit and
    /// UpdateModuleForEdit each switch to their own. Width is the sidebar width minus a margin on
    /// each side: 150 - 4 = 146 at scale 1.
    /// </summary>
    private void CreateStructurePanel(double positionY)
    {
        StructurePanel = new Panel(Gui);
        StructurePanel.X = 2d * mDpiScale;
        StructurePanel.Y = positionY;
        StructurePanel.Width = sideBar.Width - StructurePanel.X * 2d;
        StructurePanel.Height = 2000d * mDpiScale;
        StructurePanel.BackgroundColor = Color.Transparent;
        sideBar.AddComponent(StructurePanel);




        ParameterStructureContainer();
        ModuleIOStructureContainer();
        ModuleStructureContainer();


    }

    /// <summary>
    /// A single name editor; every text change renames mLastEditedModule at once and refreshes its
    /// panel labels.
    /// </summary>
    private void ModuleStructureContainer()
	{
        moduleContainer = new Panel(Gui);
        moduleContainer.X = 2d * mDpiScale;
        moduleContainer.Y = 0;
        moduleContainer.Width = sideBar.Width - moduleContainer.X * 2d;
        moduleContainer.Height = 2000d * mDpiScale;
        moduleContainer.BackgroundColor = Color.Transparent;
        moduleContainer.Visible = false;
        StructurePanel.AddComponent(moduleContainer);


        moduleName = new ValueEditor(Gui, "Name:");
        moduleName.X = 2d * mDpiScale;
        moduleName.Y = 120d * mDpiScale;
        moduleName.Width = 150d * mDpiScale;
        moduleName.Height = 40d;
        moduleName.OnTextChanged += (string text) =>
            {
                SetName(mLastEditedModule, text);
            };
        moduleContainer.AddComponent(moduleName);
        // Moves the editor to 2 times the scale from the top, replacing the Y of 120 set above.
        SetPanelAfterV(null, moduleName);
    }

    /// <summary>
    /// Name editor, connection label and "Internally" toggle for the selected input or output,
    /// stacked with SetPanelAfterV.
    /// </summary>
    private void ModuleIOStructureContainer()
    {
        moduleIOContainer = new Panel(Gui);
        moduleIOContainer.X = 2d * mDpiScale;
        moduleIOContainer.Y = 0;
        moduleIOContainer.Width = sideBar.Width - moduleIOContainer.X * 2d;
        moduleIOContainer.Height = 2000d * mDpiScale;
        moduleIOContainer.BackgroundColor = Color.Transparent;
        moduleIOContainer.Visible = false;
        StructurePanel.AddComponent(moduleIOContainer);


        moduleIOName = new ValueEditor(Gui, "Name:");
        moduleIOName.X = 2d * mDpiScale;
        moduleIOName.Y = 120d * mDpiScale;
        moduleIOName.Width = 150d * mDpiScale;
        moduleIOName.Height = 40d;
        moduleIOName.OnTextChanged += (string text) =>
            {
                SetName(mLastEditedIO, text);
            };
        moduleIOContainer.AddComponent(moduleIOName);
        SetPanelAfterV(null, moduleIOName);

        moduleIOConnectedTo = new Label(Gui);
        moduleIOConnectedTo.Height = 40d;
        moduleIOContainer.AddComponent(moduleIOConnectedTo);
        SetPanelAfterV(moduleIOName, moduleIOConnectedTo);

        moduleIOInternally = new Button(Gui);
        moduleIOInternally.SetButtonColor(new Color(15, 15, 15));
        moduleIOInternally.Height = 40d;
        moduleIOInternally.ActiveButton = true;
        moduleIOInternally.Label.Text = "Internally";
        // Both the activate and the deactivate handler copy the button's ActivateOn state into the
        // IO, then ask the modulizer to recompute parameter states.
        moduleIOInternally.OnDeactivate += (object sender, double x, double y, int id) =>
            {
                mLastEditedIO.InternallyVisible = moduleIOInternally.ActivateOn;

                mModulizer.UpdateParameterStates();
            };
        moduleIOInternally.OnActivate += (object sender, double x, double y, int id) =>
            {
                mLastEditedIO.InternallyVisible = moduleIOInternally.ActivateOn;


                mModulizer.UpdateParameterStates();
            };
        moduleIOContainer.AddComponent(moduleIOInternally);
        SetPanelAfterV(moduleIOConnectedTo, moduleIOInternally);
    }

    /// <summary>
    /// Name, value, max, min and "Internally" editors for the selected parameter, stacked top to
    /// bottom with SetPanelAfterV.
    /// </summary>
    private void ParameterStructureContainer()
    {
        parameterContainer = new Panel(Gui);
        parameterContainer.X = 2d * mDpiScale;
        parameterContainer.Y = 0;
        parameterContainer.Width = sideBar.Width - parameterContainer.X * 2d;
        parameterContainer.Height = 2000d * mDpiScale;
        parameterContainer.BackgroundColor = Color.Transparent;
        parameterContainer.Visible = false;
        StructurePanel.AddComponent(parameterContainer);


        parameterName = new ValueEditor(Gui, "Name:");
        parameterName.X = 2d * mDpiScale;
        parameterName.Y = 5d * mDpiScale;
        parameterName.Width = 150d * mDpiScale;
        parameterName.Height = 40d;
        parameterName.OnTextChanged += (string text) =>
            {
                SetName(mLastEditedParameter, text);
            };
        parameterContainer.AddComponent(parameterName);
        SetPanelAfterV(null, parameterName);

        //Value controler
        parameterValue = new ValueEditor(Gui, "Value:");
        parameterValue.Height = 40d;
        // String parameters store the text as is. Numeric ones accept the text only if
        // double.TryParse, in the current culture, succeeds; the value is then written and pushed
        // to every bound control. Example: "0.5" sets RawValue 0.5, while "abc" marks the editor
        // invalid and leaves the parameter unchanged. Flags must equal StringValue exactly to take
        // the string path.
        parameterValue.OnTextChanged += (string text) =>
            {
                if (mLastEditedParameter.Flags == ParameterPropertiesFlags.StringValue)
                {
                    mLastEditedParameter.RawObjectValue = text;
                    return;
                }

                double v;
                if (double.TryParse(text, out v))
                {
                    mLastEditedParameter.RawValue = v;

                    foreach (IMinMaxValueControl c in GetBindedParameters(mLastEditedParameter))
                    {
                        c.Value = v;
                        // The editor is marked valid again only when at least one bound control is
                        // a HorizontalSlider.
                        if (c as HorizontalSlider != null)
                                parameterValue.IsValid = true;                        
                    }
                }
                else
                {
                    parameterValue.IsValid = false;
                }
            };
        parameterContainer.AddComponent(parameterValue);
        SetPanelAfterV(parameterName, parameterValue);


        //Max value controler
        parameterMaxValue = new ValueEditor(Gui, "Max value:");
        parameterMaxValue.Height = 40d;
        // Same parse-then-push pattern as the value editor, applied to MaxValue of the parameter
        // and of its bound controls.
        parameterMaxValue.OnTextChanged += (string text) =>
            {
                double v;
                if (double.TryParse(text, out v))
                {
                    mLastEditedParameter.MaxValue = v;

                    foreach (IMinMaxValueControl c in GetBindedParameters(mLastEditedParameter))
                    {
                        c.MaxValue = v;
                        if (c as HorizontalSlider != null)
                                parameterMaxValue.IsValid = true;
                    }
                }
                else
                {
                    parameterMaxValue.IsValid = false;
                }
            };
        parameterContainer.AddComponent(parameterMaxValue);
        SetPanelAfterV(parameterValue, parameterMaxValue);


        //Min value controler
        parameterMinValue = new ValueEditor(Gui, "Min value:");
        parameterMinValue.Height = 40d;
        // Same pattern for MinValue.
        parameterMinValue.OnTextChanged += (string text) =>
            {
                double v;
                if (double.TryParse(text, out v))
                {
                    mLastEditedParameter.MinValue = v;

                    foreach (IMinMaxValueControl c in GetBindedParameters(mLastEditedParameter))
                    {
                        c.MinValue = v;
                        if (c as HorizontalSlider != null)
                                parameterMinValue.IsValid = true;
                    }
                }
                else
                {
                    parameterMinValue.IsValid = false;
                }
            };
        parameterContainer.AddComponent(parameterMinValue);
        SetPanelAfterV(parameterMaxValue, parameterMinValue);


        //Internally value controler
        parameterInternally = new Button(Gui);
        parameterInternally.SetButtonColor(new Color(15, 15, 15));
        parameterInternally.Height = 40d;
        parameterInternally.ActiveButton = true;
        parameterInternally.Label.Text = "Internally";
        // Like the IO toggle, both handlers mirror the button state into InternallyVisible of the
        // parameter and refresh the modulizer's parameter states.
        parameterInternally.OnDeactivate += (object sender, double x, double y, int id) =>
            {
                mLastEditedParameter.InternallyVisible = parameterInternally.ActivateOn;

                mModulizer.UpdateParameterStates();
            };
        parameterInternally.OnActivate += (object sender, double x, double y, int id) =>
            {
                mLastEditedParameter.InternallyVisible = parameterInternally.ActivateOn;


                mModulizer.UpdateParameterStates();
            };
        parameterContainer.AddComponent(parameterInternally);

        SetPanelAfterV(parameterMinValue, parameterInternally);
    }

    /// <summary>
    /// The three SetName overloads are chosen by the static type of the edited target. Each renames
    /// it, then refreshes the labels of the panel of the module that owns it.
    /// </summary>
    private void SetName(ModuleParameter parameter, string name)
    {
        parameter.Label = name;
        RefreshModuleLabels(parameter.Module);
    }

    private void SetName(BaseModule module, string name)
    {
        module.Name = name;
        RefreshModuleLabels(module);
    }

    private void SetName(ModuleIO moduleIO, string name)
    {
        moduleIO.Name = name;
        RefreshModuleLabels(moduleIO.Module);
    }

    /// <summary>
    /// Does nothing when the module has no panel, for example when it sits in a container that is
    /// not shown.
    /// </summary>
    private void RefreshModuleLabels(BaseModule module)
    {
        if (mModulePanels.ContainsKey(module))
        {
            mModulePanels[module].RefreshLabels();
        }
    }

    /// <summary>
    /// Fills the catalog with every registered module type, sorted by ModuleInfo's own comparison.
    /// Each item carries its Type, which CreateModule later instantiates. Heights are fixed in
    /// Events_OnScaleChanged.
    /// </summary>
    private void CreateItemsPanel(double positionY)
    {
        ItemsPanel = new Panel(Gui);
        ItemsPanel.X = 2d * mDpiScale;
        ItemsPanel.Y = positionY;
        ItemsPanel.Width = 196 * mDpiScale;
        ItemsPanel.BackgroundColor = Color.Transparent;
        sideBar.AddComponent(ItemsPanel);






        moduleList = new Listbox(Gui);
        moduleList.SetBackgroundColor(new Color(80, ELEMENT_HEIGHT, ELEMENT_HEIGHT, ELEMENT_HEIGHT));
        moduleList.Width = 196 * mDpiScale;
        moduleList.Y = 0;
        moduleList.BackgroundColor = new Color(LEFT_WIDTH, 30, 30, 30);

        List<ModulesRegistration.ModuleInfo> mInfoList = new List<ModulesRegistration.ModuleInfo>(
            ModulesRegistration.Modules);
        mInfoList.Sort();

        foreach (ModulesRegistration.ModuleInfo k in mInfoList)
        {
            ListboxItem li = new ListboxItem(Gui, k.Display, k.ModuleType);
            li.ItemPanel.Height = 23d;
            moduleList.AddItem(li);
        }
        ItemsPanel.AddComponent(moduleList);
    }

    #region Modules Handling

    /// <summary>
    /// Copies each submodule's GuiPosition into its panel: X to Start, Y to HeightPosition, Width
    /// to DisplayLength, Height to DisplayHeight. Modules without a panel are skipped; a current
    /// container must already be set.
    /// </summary>
    public void RefreshPositions()
    {
        foreach (BaseModule k in mCurrentModuleContainer.SubModules)
        {
            Vector4 v = k.GuiPosition;
            ModulePanel m = GetModulePanel(k);
            if (m != null)
            {
                m.Start = v.X;
                m.HeightPosition = v.Y;
                m.DisplayLength = v.Width;
                m.DisplayHeight = v.Height;
            }
        }
    }

    /// <summary>
    /// Both null checks throw ArgumentNullException. If the parent is not the container on screen,
    /// GoInto switches to it, which also clears the selection and refits the camera; otherwise the
    /// parent is rebuilt in place and the camera stays put.
    /// </summary>
    public void RebuildSynthGraphModuleParent(BaseModule module)
    {
        if (module == null)
            throw new ArgumentNullException("module");

        BaseModule p = module.ParentModule;

        if (p == null)
            throw new ArgumentNullException("module.ParentModule");

        if (mCurrentModuleContainer != p)
        {
            GoInto(p);
        }
        else
        {
            RebuildSynthGraph(p as IModuleContainer);
        }
    }

    public void RebuildSynthGraph()
    {
        RebuildSynthGraph(mCurrentModuleContainer);
    }

    /// <summary>
    /// Throws on null. Without a Gui it only records the container. Otherwise every panel is
    /// destroyed, walking the list backwards because each destroy removes an entry, which keeps the
    /// lower indexes valid. Then each submodule gets a panel.
    /// </summary>
    public void RebuildSynthGraph(IModuleContainer moduleContainer)
    {
        if (moduleContainer == null)
            throw new ArgumentNullException("moduleContainer");
        if (IsGuiInitialized)
        {
            for (int i = mModulePanelsList.Count - 1; i >= 0; i--)
            {
                ModulePanel panel = mModulePanelsList[i];
                DestroyModulePanel(panel.Module);
            }

            for (int i = 0; i < moduleContainer.SubModules.Count; ++i)
            {
                BaseModule module = moduleContainer.SubModules[i];
                ModulePanel panel = GetModulePanel(module);
                // The teardown above has emptied the dictionary, so each submodule reaches
                // CreateModulePanel here.
                if (panel == null)
                {
                    CreateModulePanel(module);
                }
                else
                {
                    ShowModulePanel(panel);
                }
            }
        }
        mCurrentModuleContainer = moduleContainer;
    }

    internal ModulePanel CreateModulePanel(BaseModule module)
    {
        ModulePanel panel = new ModulePanel(this, module);
        AddModulePanel(panel);
        return panel;
    }
     
    /// <summary>
    /// A duplicate module throws before any other change. The panel is placed from the module's
    /// GuiPosition. Each slider is recorded for its module, bound to its parameter and hooked to
    /// Dial_OnValueChanged. ShowModulePanel then registers the inputs and outputs.
    /// </summary>
    internal void AddModulePanel(ModulePanel modulePanel)
    {
        BaseModule module = modulePanel.Module;

        AddModulePanel(module, modulePanel);

        modulePanel.Start = module.GuiPosition.X;
        modulePanel.HeightPosition = module.GuiPosition.Y;
        modulePanel.DisplayLength = module.GuiPosition.Width;
        modulePanel.DisplayHeight = module.GuiPosition.Height;
        foreach (KeyValuePair<ParameterProperties, IMinMaxValueControl> k in modulePanel.ModuleParameterSliders)
        {
            if (!mMappedParameters.ContainsKey(module))
            {
                mMappedParameters.Add(module, new List<IMinMaxValueControl>());
            }
            mMappedParameters[module].Add(k.Value);
            BindParameter(k.Key, k.Value, true);
            k.Value.OnValueChanged += Dial_OnValueChanged;
        }
        ShowModulePanel(modulePanel);
    }

    /// <summary>
    /// Hides first so that handlers are never attached twice and Dictionary.Add never meets a key
    /// that already exists, which would throw. The panel's inputs get press, move and release
    /// handlers for connection dragging; outputs only get a press handler.
    /// </summary>
    internal void ShowModulePanel(ModulePanel modulePanel)
    {
        HideModulePanel(modulePanel);

        BaseModule module = modulePanel.Module;

        modulePanel.Visible = true;

        foreach (KeyValuePair<ModuleInput, Panel> k in modulePanel.ModuleInputPanels)
        {
            k.Value.Events.OnMousePressing += Input_Pressed;
            k.Value.Events.OnMouseMoving += Input_Moving;
            k.Value.Events.OnMouseUnpressing += Input_Released;
        }

        foreach (KeyValuePair<ModuleInput, Panel> k in modulePanel.ModuleInputPanels)
        {
            mModuleInputs.Add(k.Value);
            mMappedInputs.Add(k.Key, k.Value);
        }

        foreach (KeyValuePair<ModuleOutput, TexturePanel> k in modulePanel.ModuleOutputPanels)
        {
            k.Value.Events.OnMousePressing += Output_Pressed;
            mModuleOutputs.Add(k.Value);
            mMappedOutputs.Add(k.Key, k.Value);
        }
    }

    /// <summary>
    /// Throws when the module has no panel, so callers must only destroy panels that exist.
    /// </summary>
    internal void DestroyModulePanel(BaseModule module)
    {
        if (!mModulePanels.ContainsKey(module))
            throw new DoNotExistException("Can not remove module from UI, module do not exist.");

        ModulePanel panel = mModulePanels[module];
        RemoveModulePanel(panel);
    }

    internal void RemoveModulePanel(ModulePanel modulePanel)
    {
        BaseModule module = modulePanel.Module;

        RemoveModulePanel(module);

        // Every module's sliders were bound in AddModulePanel, so each is unbound here.
        foreach (KeyValuePair<ParameterProperties, IMinMaxValueControl> k in modulePanel.ModuleParameterSliders)
        {
            if (mMappedParameters.ContainsKey(module))
            {
                // Both branches remove the slider; when it was the module's last one, the module
                // key is dropped too.
                if (mMappedParameters[module].Count > 1)
                {
                    mMappedParameters[module].Remove(k.Value);
                }
                else
                {
                    mMappedParameters[module].Remove(k.Value);
                    mMappedParameters.Remove(module);
                }
            }
            UnbindParameter(k.Key);
            k.Value.OnValueChanged -= Dial_OnValueChanged;
        }

        // Unregisters the inputs and outputs after the slider cleanup; HideModulePanel also hides
        // the panel.
        HideModulePanel(modulePanel);
    }

    /// <summary>
    /// Reverses ShowModulePanel. List.Remove and Dictionary.Remove return false for missing items,
    /// so hiding an already hidden panel leaves the lookups unchanged.
    /// </summary>
    internal void HideModulePanel(ModulePanel modulePanel)
    {
        BaseModule module = modulePanel.Module;

        modulePanel.Visible = false;

        foreach (KeyValuePair<ModuleInput, Panel> k in modulePanel.ModuleInputPanels)
        {
            k.Value.Events.OnMousePressing -= Input_Pressed;
            k.Value.Events.OnMouseMoving -= Input_Moving;
            k.Value.Events.OnMouseUnpressing -= Input_Released;
        }

        foreach (KeyValuePair<ModuleInput, Panel> k in modulePanel.ModuleInputPanels)
        {
            mModuleInputs.Remove(k.Value);
            mMappedInputs.Remove(k.Key);
        }

        foreach (KeyValuePair<ModuleOutput, TexturePanel> k in modulePanel.ModuleOutputPanels)
        {
            k.Value.Events.OnMousePressing -= Output_Pressed;
            mModuleOutputs.Remove(k.Value);
            mMappedOutputs.Remove(k.Key);
        }
    }

    /// <summary>
    /// A visible panel is unregistered before ReBuildComponents and registered again after, so the
    /// lookup tables point at the rebuilt input and output panels. Sliders are not rebound here.
    /// </summary>
    internal void UpdateModulePanel(ModulePanel modulePanel)
    {
        bool visible = false;
        if (modulePanel.Visible)
        {
            visible = true;
            HideModulePanel(modulePanel);
        }

        modulePanel.ReBuildComponents();
        if (visible)
        {
            ShowModulePanel(modulePanel);
        }
    }

    /// <summary>
    /// Returns null when nothing is selected in the catalog. The selected item's Type is
    /// instantiated and added to the shown container while the sound engine lock is held. No panel
    /// is created here.
    /// </summary>
    internal BaseModule CreateModule()
    {
        ListboxItem item = moduleList.GetSelectedItem();
        if (item != null)
        {
            lock (SoundEngine.SoundLocker)
            {
                BaseModule module = ModulesRegistration.CreateInstance((Type)item.ItemObject, mModulizer.mModuleManager);
                mCurrentModuleContainer.AddSubModule(module);
                return module;
            }
        }
        return null;
    }

    #endregion

    /// <summary>
    /// The sender must be a HorizontalSlider whose Tag holds its ModuleParameter, or a cast throws.
    /// The sidebar editor switches to that parameter before the new value is written.
    /// </summary>
    private void Dial_OnValueChanged(object sender, double value)
    {
        ModuleParameter moduleParameter = (ModuleParameter)((HorizontalSlider)sender).Tag;
        UpdateParameterForEdit(moduleParameter);
        moduleParameter.RawValue = value;
    }


    #region For artist

    public int ModulePanelCount
    {
        get { return mModulePanelsList.Count; }
    }

    public BaseModulizer Modulizer
    {
        get { return mModulizer; }
    }

    /// <summary>
    /// Indexes the panel list in insertion order; an index out of range throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public ModulePanel GetModulePanel(int index)
    {
        return mModulePanelsList[index];
    }

    #region Editing module/parameter/modeuleIO

    /// <summary>
    /// Targets of the sidebar editors' text and toggle handlers. Each is set by its UpdateXForEdit
    /// method, which also makes the matching container visible, so a handler can only fire after
    /// its target has been set.
    /// </summary>
    private ModuleParameter mLastEditedParameter;
    private ModuleIO mLastEditedIO;
    private BaseModule mLastEditedModule;

    /// <summary>
    /// String parameters show only the value editor, enlarged to 120 with a 100-high text box, and
    /// hide min and max. Numeric ones show all three, back at 40 and 20. The "Internally" button is
    /// synced without events so that loading it does not write back to the parameter or trigger a
    /// state refresh.
    /// </summary>
    public void UpdateParameterForEdit(ModuleParameter parameter)
    {
        mLastEditedParameter = parameter;
	    parameterName.Text = parameter.Label.ToString();

        if (parameter.Flags == ParameterPropertiesFlags.StringValue)
        {
            parameterValue.Text = parameter.RawObjectValue.ToString();

            parameterMinValue.Visible = false;
            parameterMaxValue.Visible = false;

            parameterValue.AutoSize = false;
            parameterValue.textbox.Height = 100;
            parameterValue.Height = 120;
            
        }
        else
        {
            
            parameterValue.Text = parameter.RawValue.ToString();

            parameterMinValue.Text = parameter.MinValue.ToString();
            parameterMaxValue.Text = parameter.MaxValue.ToString();

            parameterMinValue.Visible = true;
            parameterMaxValue.Visible = true;

            parameterValue.AutoSize = true;
            parameterValue.textbox.Height = 20;
            parameterValue.Height = 40;
        }
        parameterValue.TitleHint = "Value";
        parameterValue.DescriptionHint = string.Format("Value of module parameter '{0}'", parameter.Label);

        parameterMinValue.TitleHint = "Min value";
        parameterMinValue.DescriptionHint = string.Format("Min value of module parameter '{0}'", parameter.Label);

        parameterMaxValue.TitleHint = "Max value";
        parameterMaxValue.DescriptionHint = string.Format("Max value of module parameter '{0}'", parameter.Label);

	
        if (parameter.InternallyVisible)
        {
            parameterInternally.ActivateWithoutEvents();
        }
        else
        {
            parameterInternally.UnActivateWithoutEvents();
        }

        parameterContainer.Visible = true;
        moduleIOContainer.Visible = false;
        moduleContainer.Visible = false;
    }

    /// <summary>
    /// Shows the name and the "Internally" state of the selected input or output. An input shows
    /// its source output's name or "Not connected"; an output shows its connected-input count, such
    /// as "3 connected.".
    /// </summary>
    public void UpdateModuleIOForEdit(ModuleIO moduleIO)
    {
        mLastEditedIO = moduleIO;

        moduleIOName.Text = moduleIO.Name;

        moduleIOName.TitleHint = "Name";
        if (moduleIO is ModuleInput)
        {
            moduleIOName.DescriptionHint = string.Format("Input name of module '{0}'", moduleIO.Name);
        }
        else
        {
            moduleIOName.DescriptionHint = string.Format("Output name of module '{0}'", moduleIO.Name);
        }

        if (moduleIO.InternallyVisible)
        {
            moduleIOInternally.ActivateWithoutEvents();
        }
        else
        {
            moduleIOInternally.UnActivateWithoutEvents();
        }


        if (moduleIO is ModuleInput)
        {
            ModuleInput moduleInput = (ModuleInput)moduleIO;

            moduleIOConnectedTo.Text = moduleInput.FromOutput == null ? "Not connected" : moduleInput.FromOutput.Name;
        }
        else
        {
            ModuleOutput mappedModuleOutput = (ModuleOutput)moduleIO;

            moduleIOConnectedTo.Text = mappedModuleOutput.ConnectedInputs.Count + " connected.";
        }

        parameterContainer.Visible = false;
        moduleIOContainer.Visible = true;
        moduleContainer.Visible = false;
    }

    /// <summary>
    /// Loads the module's name into the editor and shows only the module container.
    /// </summary>
    internal void UpdateModuleForEdit(BaseModule module)
    {
        mLastEditedModule = module;

        moduleName.Text = module.Name;

        moduleName.TitleHint = "Name";
        moduleName.DescriptionHint = string.Format("name of module '{0}'", module.Name);
       
        parameterContainer.Visible = false;
        moduleIOContainer.Visible = false;
        moduleContainer.Visible = true;
    }

    /// <summary>
    /// Pressing an output only selects it for editing; connection drags always start from an input.
    /// </summary>
    private void Output_Pressed(object sender, double x, double y, int id)
    {
        ModuleOutput mappedOutput = (ModuleOutput)((Panel)sender).Tag;
        UpdateModuleIOForEdit(mappedOutput);
    }

    /// <summary>
    /// Input panel where the current connection drag began; it is null when no drag is active, and
    /// the move and release handlers ignore every other panel.
    /// </summary>
    private Panel mCurrentPanelMouseDown;
    /// <summary>
    /// Only a press that lands inside the panel selects the input and starts a drag.
    /// AlwaysTouchable is cleared in either case.
    /// </summary>
    private void Input_Pressed(object sender, double x, double y, int id)
    {
        Panel panel = (Panel)sender;

        if (panel.IsMouseOver(x, y, id))
        {
            ModuleInput inputFromPanel = (ModuleInput)panel.Tag;
            UpdateModuleIOForEdit(inputFromPanel);

            mCurrentPanelMouseDown = panel;
        }

        panel.AlwaysTouchable = false;
    }

    /// <summary>
    /// While dragging, an output under the pointer that can accept the dragged input turns red.
    /// Every other output goes back to its type colour from GetColor.
    /// </summary>
    private void Input_Moving(object sender, double x, double y, int id)
    {
        Panel panel = (Panel)sender;

        if (mCurrentPanelMouseDown == panel)
        {
            ModuleInput fromInput = (ModuleInput)panel.Tag;
            foreach (Panel outputPanel in mModuleOutputs)
            {
                ModuleOutput toOutput = outputPanel.Tag as ModuleOutput;
                if (outputPanel.IsMouseOver(x, y, id) && toOutput.PossibleToConnect(fromInput))
                {
                    outputPanel.BackgroundColor = Color.Red;
                }
                else
                {
                    outputPanel.BackgroundColor = GetColor(toOutput);
                }
            }
        }
    }

    /// <summary>
    /// The first output found under the pointer ends the drag. It connects there, with the sound
    /// engine lock held, unless already connected or incompatible, and refreshes both panels'
    /// colours. A release over no output removes the input's existing connection, so dragging a
    /// connected input onto empty space unplugs it.
    /// </summary>
    private void Input_Released(object sender, double x, double y, int id)
    {
        Panel panel = (Panel)sender;

        if (mCurrentPanelMouseDown == panel)
        {
            ModuleInput fromInput = (ModuleInput) panel.Tag;
            foreach (Panel outputPanel in mModuleOutputs)
            {
                if (outputPanel.IsMouseOver(x, y, id))
                {
                    ModuleOutput toOutput = (ModuleOutput)outputPanel.Tag;
                    lock (SoundEngine.SoundLocker)
                    {
                        if (!toOutput.ConnectedInputs.Contains(fromInput) && toOutput.PossibleToConnect(fromInput))
                        {
                            Connect(toOutput, fromInput);

                            GetModulePanel(toOutput.Module)?.UpdateColors();
                            GetModulePanel(fromInput.Module)?.UpdateColors();
                        }
                    }
                    outputPanel.BackgroundColor = GetColor(toOutput);
                    mCurrentPanelMouseDown = null;
                    return;
                }
            }

            if (fromInput.FromOutput != null)
            {
                ModuleOutput o = fromInput.FromOutput;
                Diconnect(fromInput);
                GetModulePanel(o.Module)?.UpdateColors();
                GetModulePanel(fromInput.Module)?.UpdateColors();
            }

            mCurrentPanelMouseDown = null;
        }
    }

    /// <summary>
    /// An input that belongs to an automated parameter needs confirmation first. The dialog
    /// receives the output and the input in an array and calls the private overload when it closes.
    /// All other connections run straight through undo/redo.
    /// </summary>
    public void Connect(ModuleOutput output, ModuleInput connectToInput)
    {
        if (connectToInput is InputModuleParameter.Input_ModuleInput)
        {
            if (((InputModuleParameter.Input_ModuleInput)connectToInput).Owner.IsAutomated)
            {
                DialogManager.Show("This input is automated and will be lost if you continue connect this input. No undo can be done, do you want to continue?", "Connection", DialogButtons.OKCancel, DialogIcon.Warning, Connect, new object[]{output, connectToInput});
                return;
            }
        }

        ConnectOutputCommand cmd = new ConnectOutputCommand(this, output, connectToInput);

        UndoRedo.AddAndRunCommand(cmd);
    }

    /// <summary>
    /// Unpacks the array in the order it was built, output then input, and connects only when OK
    /// was clicked.
    /// </summary>
    private void Connect(DialogButtonResult clickedButton, object parameter)
    {
        object[] p = (object[])parameter;
        ModuleOutput o = (ModuleOutput)p[0];
        ModuleInput i = (ModuleInput) p[1];

        if (clickedButton == DialogButtonResult.Ok)
        {
            ConnectOutputCommand cmd = new ConnectOutputCommand(this, o, i);

            UndoRedo.AddAndRunCommand(cmd);
        }
    }

    /// <summary>
    /// Runs the disconnect as an undoable command.
    /// </summary>
    public void Diconnect(ModuleInput input)
    {
        DisconnectOutputCommand cmd = new DisconnectOutputCommand(this, input);

        UndoRedo.AddAndRunCommand(cmd);
    }

    #endregion

    #region Rendering

    /// <summary>
    /// The number of segments is 5% of the straight distance, clamped to 3..80: 400 pixels give 20,
    /// 30 give 3, 2000 give 80. The two inner control points lie on the horizontal midpoint at each
    /// end's height, so the curve leaves and enters horizontally.
    /// </summary>
    private static void DrawCurvedLine(IGraphicsDevice canvas, Vector2 pos1, Vector2 pos2, Color color)
    {
        double length = SharpDepend.Utils.Math.Distance(pos1, pos2);
        int quality = Math.Min(80, Math.Max(3, (int)(length * 0.05)));

        var half = pos1 + (pos2 - pos1) * 0.5;
        var leftCurve = new Vector2(half.X, pos2.Y);
        var rightCurve = new Vector2(half.X, pos1.Y);

        CurvedLine(canvas, pos1, rightCurve, leftCurve, pos2, color, quality);
    }

    /// <summary>
    /// Quadratic Bezier by repeated interpolation. The loop makes quality + 1 points from percent 0
    /// to 1; the first segment runs from a to a and has zero length.
    /// </summary>
    private static void CurvedLine(IGraphicsDevice canvas, Vector2 a, Vector2 b, Vector2 c, Color color, int quality)
    {
        Vector2 last = a;

        for (int k = 0; k < quality + 1; k++)
        {
            double percent = 1d / quality * k;

            Vector2 first = Leap(a, b, percent);
            Vector2 second = Leap(b, c, percent);

            Vector2 dest = Leap(first, second, percent);

            canvas.DrawLine(last, dest, color);

            last = dest;
        }
    }

    /// <summary>
    /// Cubic Bezier: three levels of linear interpolation for each sample point, drawn as connected
    /// line segments.
    /// </summary>
    private static void CurvedLine(IGraphicsDevice canvas, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color color, int quality)
    {
        Vector2 last = a;

        for (int k = 0; k < quality + 1; k++)
        {
            double percent = 1d / quality * k;

            Vector2 first = Leap(a, b, percent);
            Vector2 second = Leap(b, c, percent);
            Vector2 trird = Leap(c, d, percent);

            Vector2 destF = Leap(first, second, percent);
            Vector2 destT = Leap(second, trird, percent);

            Vector2 dest = Leap(destF, destT, percent);

            canvas.DrawLine(last, dest, color);


            last = dest;
        }
    }

    /// <summary>
    /// Linear interpolation: percent 0 gives a, 1 gives b, 0.5 gives the midpoint.
    /// </summary>
    private static Vector2 Leap(Vector2 a, Vector2 b, double percent)
    {
        return a + (b - a)*percent;
    }

    /// <summary>
    /// Uses ActualType, not Type; any type outside the four handled cases is drawn pink.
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
            default:
                return Color.Pink;
        }
    }

    /// <summary>
    /// Three passes over the lookup tables. First, each output's texture is repainted from its
    /// audio buffer. Then inputs fed by outputs that are not on screen get a line from the left
    /// edge. Last, shown outputs get curves to connected inputs that are on screen, or a line to
    /// the right edge for inputs that are not.
    /// </summary>
    public void Events_OnRender(IGraphicsDevice canvas, Parent parent)
    {
        try
        {
            foreach (KeyValuePair<ModuleOutput, TexturePanel> k in mMappedOutputs)
            {
                TexturePanel p = k.Value;
                double halfPanelHeight = p.TextureHeight * 0.5;
                double samplesPerColumn = 1;
                if (k.Key.Type == IOType.Waveform)
                {
                    // Buffer samples per texture column; 256 samples over 32 columns gives 8, so
                    // column 3 reads sample 24.
                    samplesPerColumn = k.Key.AudioBuffer.Length / p.TextureWidth;
                }
                else
                {
                    samplesPerColumn = (k.Key.AudioBuffer.Length / p.TextureWidth);
                }
                // Clears the whole pixel array to black before drawing the new columns.
                PeformanceHelper.MemSet(p.ManipulateTexturePixels, 0, p.ManipulateTexturePixels.Length, Color.Black.PacketSigned);
                p.BeginEdit();
                for (int i = 0; i < p.TextureWidth; i++)
                {
                    int index = (int)(samplesPerColumn * i);
                    double y = 0;

                    // The sample is negated so positive values draw upward, clamped to -1..1, then
                    // mapped to a row. Example with a texture height of 20: sample 0.5 maps to
                    // -0.5 * 10 + 10 - 1 = 4.
                    y = -k.Key.AudioBuffer[index];
                    y = y > 1 ? 1 : y < -1 ? -1 : y;
                    Vector2 pp = new Vector2(i, y * p.TextureHeight * 0.5 + halfPanelHeight - 1);
                    pp.X = pp.X > p.TextureWidth ? p.TextureWidth : pp.X < 1 ? 1 : pp.X;
                    pp.Y = pp.Y > p.TextureHeight ? p.TextureHeight : pp.Y < 0 ? 0 : pp.Y;
                    // Fills a white bar between the centre row and the sample's row. For the
                    // example row 4, rows 10 down to 5 are filled; each pixel index is row * width
                    // + column.
                    if (pp.Y < halfPanelHeight)
                    {
                        for (int yy = (int)halfPanelHeight; yy > (int)pp.Y; yy--)
                        {
                            int index2 = (p.TextureWidth * yy) + ((int)pp.X);
                            p.ManipulateTexturePixels[index2] = Color.White.PacketSigned;
                        }
                    }
                    else
                    {
                        for (int yy = (int)halfPanelHeight; yy < (int)pp.Y; yy++)
                        {
                            int index2 = (p.TextureWidth * yy) + ((int)pp.X);
                            p.ManipulateTexturePixels[index2] = Color.White.PacketSigned;
                        }
                    }

                }
                p.EndEdit();
                // Outputs carrying a MIDI message are drawn wider, 50 instead of 40, as a visible
                // cue.
                if (k.Key.HasGotMidiMessage())
                    p.Width = 50;
                else
                    p.Width = 40;
            }

            foreach (KeyValuePair<ModuleInput, Panel> k in mMappedInputs)
            {
                var input = k.Key;
                var module = input.Module;

                if (input.IsConnected)
                {
                    ModuleInput mappedInput = k.Key;
                    ModuleOutput mappedOutput = k.Key.FromOutput;

                    ModuleOutput mOutputKey = mappedOutput;
                    Color c = GetColor(mappedOutput);
                    Panel p = mMappedInputs[mappedInput];

                    // Only sources not shown in this view are drawn here; the source output must
                    // still report a connection.
                    if (!mMappedOutputs.ContainsKey(mOutputKey))
                    {
                        if (mappedOutput.IsConnected)
                        {
                            // Straight stub from the screen's left edge to the input's vertical
                            // centre, coloured by the source output's type.
                            Vector2 p1 = new Vector2(0, p.RealY + p.RealHeight * 0.5);
                            Vector2 p2 = new Vector2(p.RealX,
                                p.RealY + p.RealHeight * 0.5);
                            canvas.DrawLine(p1, p2, c);
                        }
                    }
                }
            }
            

            foreach (KeyValuePair<ModuleOutput, TexturePanel> k in mMappedOutputs)
            {
                var output = k.Key;
                var module = output.Module;
                
                if (output.IsConnected)
                {
                    ModuleOutput mappedOutput = k.Key;
                    foreach (ModuleInput inMappedInput in output.ConnectedInputs)
                    {
                        ModuleInput mappedInput = inMappedInput;
                        Color c = GetColor(inMappedInput);
                        Panel p = mMappedOutputs[mappedOutput];
                        // A target input that is not on screen gets a straight stub from the
                        // module panel's right edge to the render's right edge, coloured by the
                        // input's type.
                        if (!mMappedInputs.ContainsKey(mappedInput))
                        {
                            if (inMappedInput.IsConnected)
                            {
                                Vector2 p1 = new Vector2(p.Parent.RealX + p.Parent.RealWidth,
                            p.RealY + p.RealHeight * 0.5);
                                Vector2 p2 = new Vector2(GraphicsHost.GraphicsDevice.RenderWidth,
                            p.RealY + p.RealHeight * 0.5);
                                canvas.DrawLine(p1, p2, c);
                            }
                        }
                        else
                        {


                            Panel p2 = mMappedInputs[mappedInput];
                            // Curve from the right edge of the output's parent panel to the left
                            // edge of the input panel, both at their vertical centres.
                            Vector2 p1 = new Vector2(p.Parent.RealX + p.Parent.RealWidth,
                                p.RealY + p.RealHeight * 0.5);
                            Vector2 p2p = new Vector2(p2.RealX,
                                p2.RealY + p2.RealHeight * 0.5);
                            DrawCurvedLine(canvas, p1, p2p, c);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
    #endregion

    #endregion

    #region IModulizerUI

    public void OnAddedModule(BaseModule module)
    {
        
    }

    public void OnRemovedModule(BaseModule module)
    {
      
    }

    #endregion
	}
}
