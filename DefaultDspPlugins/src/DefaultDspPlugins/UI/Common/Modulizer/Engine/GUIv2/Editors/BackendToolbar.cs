/*
 * Builds a horizontal toolbar for the node editor's track area: an optional piano toggle, a button
 * that leaves the current module, a button that fits the camera to all objects, and three tool
 * buttons for pan, select and pen. The constructor gives every button the same style and chains
 * them left to right through SetPanelAfterH, so each button takes its position and height from the
 * one before it. The three tool buttons share mLastToolUsed: activating one records it, switches
 * the other two off and sets the track area's Tool. A deactivate on the recorded button turns it
 * back on without events, which keeps one tool selected.
 */
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Resources;
using ValraVo.Touch.Events;
using ValraVo.TrackArea;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    class BackendToolbar : ScrollPanel
    {
        /// <summary>
        /// Multiplies button widths and the gaps between buttons. The constructor sets it to 1, so
        /// each button is 100 wide.
        /// </summary>
        double mDpiScale;
        ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.ModuleManager.ModulizerType mType;
        bool mPianoShown;
        /// <summary>
        /// The tool button activated most recently. The deactivate handlers compare against it to
        /// tell apart a user switching off the current tool and a tool switched off because another
        /// one was chosen.
        /// </summary>
        Button mLastToolUsed;
        ModulizerTrackArea mTrackArea;
        ModulizerUIv2 mModulizerUI;

        Button pianoButton, goOut, fillScreen, pan, select, add;

        public BackendToolbar(BasicGuiManager Gui, ModulizerTrackArea trackArea, ModulizerUIv2 modulizerUI):base(Gui, true)
        {
            mTrackArea = trackArea;
            mDpiScale = 1;
            mModulizerUI = modulizerUI;

            var componentColor = GlobalColors.BaseAudioColor;
            Events.OnScaleChanged += Events_OnScaleChanged;

            Panel leftElement = null;

            #region PianoButton
            // The piano button exists only for the Poly_Midi type. leftElement stays null
            // otherwise, which makes goOut the first button at X = 2.
            if (mType == ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.ModuleManager.ModulizerType.Poly_Midi)
            {
                pianoButton = new Button(Gui);
                pianoButton.BackgroundColor = new SharpDepend.Datatypes.Color(65, 65, 65);
                pianoButton.setBgColorPressed(componentColor);
                pianoButton.setColorIconPressed(SharpDepend.Datatypes.Color.Black);
                pianoButton.Width = 100 * mDpiScale;
                pianoButton.setTextureIcon("Images/Icons/piano.png");
                pianoButton.ActiveButton = true;
                pianoButton.IsActivated = true;
                pianoButton.OnActivate += new EventOnClick((a,b,c,d) => { ShowPiano(); });
                pianoButton.OnDeactivate += new EventOnClick((a, b, c, d) => { HidePiano(); });
                this.AddComponent(pianoButton);
                // A null predecessor places the piano button at the left edge, X = 2.
                SetPanelAfterH(null, pianoButton);
                ShowPiano(); //Shows the piano by default
                leftElement = pianoButton;
            }
            #endregion

            #region GoOutButton
            //This button is just to go one layer out when you are entered into a module
            goOut = new Button(Gui);
            goOut.BackgroundColor = new SharpDepend.Datatypes.Color(65, 65, 65);
            goOut.setBgColorPressed(componentColor);
            goOut.setColorIconPressed(SharpDepend.Datatypes.Color.Black);
            goOut.Width = 100 * mDpiScale;
            goOut.setTextureIcon("Images/Icons/zoomout.png");
            goOut.OnClick += GoOut_OnClick;
            this.AddComponent(goOut);
            // Chains after the piano button when there is one. With leftElement null, goOut only
            // gets X = 2.
            SetPanelAfterH(leftElement, goOut);
            #endregion

            #region FillScreen
            fillScreen = new Button(Gui);
            fillScreen.BackgroundColor = new SharpDepend.Datatypes.Color(65, 65, 65);
            fillScreen.setBgColorPressed(componentColor);
            fillScreen.setColorIconPressed(SharpDepend.Datatypes.Color.Black);
            fillScreen.Width = 100 * mDpiScale;
            fillScreen.setTextureIcon("Images/Icons/icon_fillscreen.png");
            fillScreen.OnClick += new EventOnClick((a, b, c, d) =>
            {
                // Every component of the axis stays zero except Width. Width gets the track
                // position of the visible area's right edge, which is the render width minus the
                // track area's front-end offset.
                var axis = SharpDepend.Datatypes.Vector4.Zero;
                axis.Width = mTrackArea.GetAbsoluteTrackPositionX(Gui.Display.GraphicsDevice.RenderWidth - mTrackArea.FrontEndPositionX);
                mTrackArea.AnimateCameraToFillAllObjects(axis);
            });
            this.AddComponent(fillScreen);
            SetPanelAfterH(goOut, fillScreen);
            #endregion
            
            #region ToolButtons
            pan = new Button(Gui);
            select = new Button(Gui);
            add = new Button(Gui);

            pan.BackgroundColor = new SharpDepend.Datatypes.Color(65, 65, 65);
            pan.setBgColorPressed(componentColor);
            pan.setColorIconPressed(SharpDepend.Datatypes.Color.Black);
            pan.Width = 100 * mDpiScale;
            pan.setTextureIcon("Images/Icons/move2.png");
            pan.ActiveButton = true;
            // Pan starts as the active tool, and select and add start inactive, so the toolbar's
            // state matches one selected tool.
            pan.IsActivated = true;
            pan.OnActivate += new EventOnClick((a, b, c, d) => 
            {
                // Records the tool before switching the others off. Their deactivate handlers then
                // see that they are not the last tool used and stay off instead of reactivating
                // themselves.
                mLastToolUsed = pan; 
                select.IsActivated = false; 
                add.IsActivated = false;
                mTrackArea.Tool = ToolButton.Pan;
            });
            pan.OnDeactivate += new EventOnClick((a, b, c, d) =>
            {
                // Only the current tool blocks being switched off. ActivateWithoutEvents restores
                // it without running OnActivate again, so Tool is not reassigned and the other
                // buttons are not touched.
                if (pan == mLastToolUsed)
                {
                    pan.ActivateWithoutEvents();
                }
            });
            this.AddComponent(pan);
            SetPanelAfterH(fillScreen, pan);


            select.BackgroundColor = new SharpDepend.Datatypes.Color(65, 65, 65);
            select.setBgColorPressed(componentColor);
            select.setColorIconPressed(SharpDepend.Datatypes.Color.Black);
            select.Width = 100 * mDpiScale;
            select.setTextureIcon("Images/Icons/icon_select.png");
            select.ActiveButton = true;
            select.IsActivated = false;
            select.OnActivate += new EventOnClick((a, b, c, d) => 
            {
                // Same pattern as pan: record first, then clear the other two, then switch the
                // track area to the selector tool.
                mLastToolUsed = select; 
                pan.IsActivated = false; 
                add.IsActivated = false;
                mTrackArea.Tool = ToolButton.Selector;
            });
            select.OnDeactivate += new EventOnClick((a, b, c, d) =>
            {
                if (select == mLastToolUsed)
                {
                    select.ActivateWithoutEvents();
                }
            });
            this.AddComponent(select);
            SetPanelAfterH(pan, select);


            add.BackgroundColor = new SharpDepend.Datatypes.Color(65, 65, 65);
            add.setBgColorPressed(componentColor);
            add.setColorIconPressed(SharpDepend.Datatypes.Color.Black);
            add.Width = 100 * mDpiScale;
            add.setTextureIcon("Images/Icons/pen.png");
            add.ActiveButton = true;
            add.IsActivated = false;
            add.OnActivate += new EventOnClick((a, b, c, d) => 
            {
                // Same pattern as pan, here selecting the pen tool.
                mLastToolUsed = add; 
                pan.IsActivated = false; 
                select.IsActivated = false;
                mTrackArea.Tool = ToolButton.Pen;
            });
            add.OnDeactivate += new EventOnClick((a, b, c, d) =>
            {
                if (add == mLastToolUsed)
                {
                    add.ActivateWithoutEvents();
                }
            });
            this.AddComponent(add);
            SetPanelAfterH(select, add);
            #endregion
        }

        void Events_OnScaleChanged()
        {
            // All buttons take the toolbar's current height so they fill the strip after a scale
            // change; the piano button exists only for the Poly_Midi type.
            if (pianoButton != null)
                pianoButton.Height = RealHeight;
            goOut.Height = RealHeight;
            fillScreen.Height = RealHeight;
            pan.Height = RealHeight;
            select.Height = RealHeight;
            add.Height = RealHeight;
        }

        /// <summary>
        /// Moves up one layer only when a container is shown and its parent is itself a container.
        /// At the top layer the click does nothing. After the move the selection is cleared and the
        /// camera is refitted to the objects of the parent layer.
        /// </summary>
        void GoOut_OnClick(object sender, double x, double y, int id)
        {
            var layer = mModulizerUI.CurrentModuleContainer;
            if (layer != null && layer.ParentModule is IModuleContainer)
            {
                mModulizerUI.GoInto(layer.ParentModule, true);
                mTrackArea.Editor.SelectorHandler.ClearSelection();
                mTrackArea.AnimateCameraToFillAllObjects();
            }
        }

        /// <summary>
        /// Places applyOn to the right of afterThis with a gap of 2 × mDpiScale and copies its Y
        /// and Height. For example, goOut at X 2 with width 100 puts fillScreen at X 104. With a
        /// null predecessor only X is set to 2, and Y and Height keep their values.
        /// </summary>
        void SetPanelAfterH(Panel afterThis, Panel applyOn)
        {
            if (afterThis == null)
            {
                applyOn.X = 2;
                return;
            }
            applyOn.X = afterThis.X + afterThis.Width + 2 * mDpiScale;
            applyOn.Y = afterThis.Y;
            applyOn.Height = afterThis.Height;
        }

        void ShowPiano()
        {
            ShowPianoAnimation(true);
        }

        void HidePiano()
        {
            ShowPianoAnimation(false);
        }

        void ShowPianoAnimation(bool visibility)
        {
            return;
        }
    }
}
