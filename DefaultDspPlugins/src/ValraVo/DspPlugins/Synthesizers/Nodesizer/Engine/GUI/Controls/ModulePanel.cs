/*
 * Shows one synthesizer module as a framed panel: a header with the module name, a column of input
 * panels on the left, output panels on the right, and one horizontal slider with a label per
 * parameter in the middle. The constructor builds the header and middle strip, then calls
 * ReBuildComponents. ReBuildComponents hides every cached control and shows again only those for
 * the module's current parameters, inputs and outputs, creating any it has not seen before.
 * Controls stay cached in mParameterPanels, mInputPanels and mOutputPanels, while the public
 * ModuleXxx dictionaries hold only what is currently shown. Render lays everything out again on
 * every frame from the panel size and the grid's pinch zoom, then draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.GUI;
using ValraVo;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.SequenceContent;
using Datatypes = SharpDepend.Datatypes;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls
{
    public class ModulePanel : FramePanel, ITransformSequenceObject
    {
        public static readonly Datatypes.Color COLOR_AUDIO = Datatypes.Color.Green.Grayed(.5);
        public static readonly Datatypes.Color COLOR_MIDI = new Datatypes.Color(43, 191, 255);
        public static readonly Datatypes.Color COLOR_WAVEFORM = Datatypes.Color.Orange.Grayed(.5);
        public static readonly Datatypes.Color COLOR_AUDIO_OR_WAVEFORM = Datatypes.Color.Gray;

        /// <summary>
        /// Owner UI. It supplies the Gui for the base constructor and the grid whose pinch-zoom
        /// scale Render reads on every frame.
        /// </summary>
        private BaseModulizerUI mNodisizer;

        /// <summary>
        /// Only the output panels currently shown; Clear empties it and ReBuildComponents refills
        /// it, while mOutputPanels keeps every panel ever created.
        /// </summary>
        public Dictionary<ModuleOutput, TexturePanel> ModuleOutputPanels { get; private set; }
        public Dictionary<ModuleInput, Panel> ModuleInputPanels { get; private set; }
        /// <summary>
        /// The module is stored in Tag by the constructor. The cast throws if Tag is later set to
        /// something that is not a BaseModule.
        /// </summary>
        public BaseModule Module { get { return (BaseModule)Tag; } }
        public Dictionary<ParameterProperties, IMinMaxValueControl> ModuleParameterSliders { get; private set; }

        /// <summary>
        /// mLabels holds every label created for parameters, inputs and outputs, and Render
        /// recolours all of them. mSliderLabels holds only the parameter labels, which Render hides
        /// before showing the ones whose sliders are current.
        /// </summary>
        private List<Label> mLabels = new List<Label>();
        private List<Label> mSliderLabels = new List<Label>();
        /// <summary>
        /// Caches keyed by the module's own objects; entries are never removed, so a control is
        /// created at most once per parameter, input or output and is reused across rebuilds.
        /// </summary>
        private Dictionary<ModuleOutput, TexturePanel> mOutputPanels = new Dictionary<ModuleOutput, TexturePanel>();
        private Dictionary<ModuleInput, Panel> mInputPanels = new Dictionary<ModuleInput, Panel>();
        private Dictionary<ParameterProperties, HorizontalSlider> mParameterPanels = new Dictionary<ParameterProperties, HorizontalSlider>();

        /// <summary>
        /// Label lookups used by RefreshLabels to update texts and by Render to pair each slider
        /// with its label.
        /// </summary>
        private Dictionary<ParameterProperties, Label> LabelForParameters = new Dictionary<ParameterProperties, Label>();
        private Dictionary<ModuleInput, Label> LabelForInputs = new Dictionary<ModuleInput, Label>();
        private Dictionary<ModuleOutput, Label> LabelForOutputs = new Dictionary<ModuleOutput, Label>();

        private Panel header;
        private Panel middle;
        private Label moduleLbl;

        public ModulePanel(BaseModulizerUI nodisizer, BaseModule module)
            : base(nodisizer.Gui, true)
        {
            mNodisizer = nodisizer;
            ModuleOutputPanels = new Dictionary<ModuleOutput, TexturePanel>();
            ModuleInputPanels = new Dictionary<ModuleInput, Panel>();
            ModuleParameterSliders = new Dictionary<ParameterProperties, IMinMaxValueControl>();
            Touchable = true;
            Intersectable = false;

            SetBorderColor(new Datatypes.Color(140, 140, 140));
            BackgroundColor = new Datatypes.Color(70, 70, 70);
            // Tag must be set before ReBuildComponents below, because Module reads it.
            Tag = module;

            middle = new Panel(EngineCore);
            middle.TagName = "middle";
            middle.Touchable = false;
            middle.Intersectable = false;
            // Lightens the grey background, e.g. 70 * 1.3 = 91 per channel, then forces alpha to
            // 255; Render replaces that alpha with the zoom fade on every frame.
            Datatypes.Color color = BackgroundColor * 1.3;
            color.A = 255;
            middle.BackgroundColor = color;
            AddComponent(middle);

            header = new Panel(EngineCore);
            header.TagName = "header";
            header.Touchable = true;
            header.Intersectable = false;
            header.Height = 20;
            header.BackgroundColor = new Datatypes.Color(100, 120, 150);
            AddComponent(header);

            moduleLbl = new Label(EngineCore);
            moduleLbl.TagName = "moduleLbl";
            moduleLbl.Y = 5;
            // Text size equals the header height of 20.
            moduleLbl.TextSize = header.Height;
            moduleLbl.Height = header.Height;
            moduleLbl.AutoSize = true;
            header.AddComponent(moduleLbl);

            ReBuildComponents();
        }

        /// <summary>
        /// Hides and unregisters every cached control but keeps it in its cache and among this
        /// panel's components, so a later rebuild can show it again. It enumerates the cache
        /// dictionaries while removing from the public ones, which are different dictionaries.
        /// Afterwards the three public dictionaries are empty, because each of their entries came
        /// from a cache.
        /// </summary>
        private void Clear()
        {
            foreach (var panel in mParameterPanels)
            {
                RemoveParameterPanel(panel.Value);
            }

            foreach (var panel in mInputPanels)
            {
                RemoveInputPanel(panel.Value);
            }

            foreach (var panel in mOutputPanels)
            {
                RemoveOutputPanel(panel.Value);
            }
        }

        /// <summary>
        /// The Add* helpers use Dictionary.Add on the public dictionaries, so a parameter, input or
        /// output listed twice in one rebuild throws. That is why Clear must run first. A
        /// GroupModule shows only its visible subsets.
        /// </summary>
        public void ReBuildComponents()
        {
            Clear();
            var module = Module;
            IEnumerable<ParameterProperties> parameters = module.Parameters;

            if (module is GroupModule)
            {
                parameters = (module as GroupModule).GetVisibleParameters();
            }

            foreach (var param in parameters)
            {
                if (mParameterPanels.ContainsKey(param))
                {
                    // A cached slider is shown again, and AddParameterPanel rereads its min and
                    // max range.
                    AddParameterPanel(mParameterPanels[param]);
                }
                else
                {
                    CreateParameterPanel(param);
                }

                // Any earlier subscription is detached first, so the handler stays attached once
                // per parameter however often the panel is rebuilt. Removed unsubscribes once per
                // parameter.
                param.OnValueChanged -= Parameter_OnValueChanged;
                param.OnValueChanged += Parameter_OnValueChanged;
            }

            IEnumerable<ModuleInput> inputs = module.Inputs;

            if (module is GroupModule)
            {
                inputs = (module as GroupModule).GetVisibleInputs();
            }

            foreach (var input in inputs)
            {
                if (mInputPanels.ContainsKey(input))
                {
                    AddInputPanel(mInputPanels[input]);
                }
                else
                {
                    CreateInputPanel(input);
                }
            }

            IEnumerable<ModuleOutput> outputs = module.Outputs;

            if (module is GroupModule)
            {
                outputs = (module as GroupModule).GetVisibleOutputs();
            }

            foreach (var output in outputs)
            {
                if (mOutputPanels.ContainsKey(output))
                {
                    AddOutputPanel(mOutputPanels[output]);
                }
                else
                {
                    CreateOutputPanel(output);
                }
            }

            RefreshLabels();
        }

        /// <summary>
        /// Writes into the cached slider, so the slider keeps in step even while hidden. Every
        /// subscribed parameter got a cached slider in ReBuildComponents, so the lookup finds it.
        /// </summary>
        private void Parameter_OnValueChanged(ParameterProperties obj)
        {
            mParameterPanels[obj].Value = obj.RawValue;
        }

        /// <summary>
        /// Creates a slider and its label as direct children of this panel. Their positions and
        /// sizes are set later, in Render.
        /// </summary>
        private void CreateParameterPanel(ParameterProperties parameter)
        {
            var slider = new HorizontalSlider(EngineCore);
            slider.Tag = parameter;

            Label label = new Label(EngineCore);
            label.AutoSize = true;
            label.Text = parameter.Label;

            AddComponent(label);

            mLabels.Add(label);
            mSliderLabels.Add(label);

            LabelForParameters.Add(parameter, label);

            if (mParameterPanels.ContainsKey(parameter))
            {
                throw new AlreadyExistException("Parameter panel");
            }
            else
            {
                mParameterPanels.Add(parameter, slider);
                AddComponent(slider);
                AddParameterPanel(slider);
            }
        }

        private void AddParameterPanel(HorizontalSlider slider)
        {
            // The range is read again on each show, so a changed parameter range reaches the
            // slider on the next rebuild.
            ParameterProperties parameter = slider.Tag as ParameterProperties;
            slider.MinValue = parameter.MinValue;
            slider.MaxValue = parameter.MaxValue;

            slider.Tag = parameter;
            slider.Visible = true;
            ModuleParameterSliders.Add(parameter, slider);
        }

        private void RemoveParameterPanel(HorizontalSlider slider)
        {
            // Its label stays visible here; Render hides all slider labels before showing those of
            // registered sliders.
            slider.Visible = false;
            ModuleParameterSliders.Remove(slider.Tag as ParameterProperties);
        }

        /// <summary>
        /// Creates a black framed input panel whose border colour comes from
        /// BaseModulizerUI.GetColor. The label text is filled in by RefreshLabels at the end of the
        /// rebuild.
        /// </summary>
        private void CreateInputPanel(ModuleInput input)
        {
            FramePanel panel = new FramePanel(EngineCore);
            panel.BorderSize = 2;
            panel.BackgroundColor = Datatypes.Color.Black;
            Label label = new Label(EngineCore);

            panel.Tag = input;
            panel.AddComponent(label);

            mLabels.Add(label);

            LabelForInputs.Add(input, label);

            panel.Touchable = true;
            panel.Intersectable = false;

            panel.SetBorderColor(BaseModulizerUI.GetColor(input));
            // Initial size and position only; SetBounds resets X, Y, Width and Height on every
            // render.
            panel.Width = 40;
            panel.X = 100 - panel.Height;
            AddComponent(panel);

            if (mInputPanels.ContainsKey(input))
            {
                throw new AlreadyExistException("Input panel");
            }
            else
            {
                mInputPanels.Add(input, panel);
                AddInputPanel(panel);
            }
        }

        private void AddInputPanel(Panel inputPanel)
        {
            ModuleInput input = inputPanel.Tag as ModuleInput;

            inputPanel.Visible = true;
            ModuleInputPanels.Add(input, inputPanel);
        }

        private void RemoveInputPanel(Panel inputPanel)
        {
            ModuleInput input = inputPanel.Tag as ModuleInput;

            inputPanel.Visible = false;
            ModuleInputPanels.Remove(input);
        }

        private void CreateOutputPanel(ModuleOutput output)
        {
            // Output panel with a 40x40 default texture. The X of -100 below is initial only;
            // SetBounds moves the panel to the right edge.
            OutputTexturePanel panel = new OutputTexturePanel(EngineCore, 40, 40, true);
            panel.TagName = "output";
            panel.SetBorderColor(BaseModulizerUI.GetColor(output));
            panel.Touchable = true;
            panel.Intersectable = false;

            panel.Width = 40;
            panel.X = -100;
            panel.Tag = output;

            AddComponent(panel);

            Label label = new Label(EngineCore);
            label.RightToLeft = true;
            panel.AddComponent(label);

            mLabels.Add(label);

            LabelForOutputs.Add(output, label);

            if (mOutputPanels.ContainsKey(output))
            {
                throw new AlreadyExistException("Output panel");
            }
            else
            {
                mOutputPanels.Add(output, panel);
                AddOutputPanel(panel);
            }
        }

        /// <summary>
        /// Only the visible flag and the public registration change; the panel remains a child
        /// component either way.
        /// </summary>
        private void AddOutputPanel(TexturePanel outputPanel)
        {
            ModuleOutput output = outputPanel.Tag as ModuleOutput;

            outputPanel.Visible = true;
            ModuleOutputPanels.Add(output, outputPanel);
        }

        private void RemoveOutputPanel(TexturePanel outputPanel)
        {
            ModuleOutput output = outputPanel.Tag as ModuleOutput;

            outputPanel.Visible = false;
            ModuleOutputPanels.Remove(output);
        }

        /// <summary>
        /// The layout is recomputed before every draw. scaleBoth = s/(s+1) where s = min zoom *
        /// 0.125: zoom 1 gives 0.125/1.125 ≈ 0.111 (slider height ≈ 8.9), and zoom 8 gives 0.5
        /// (height 40). It stays below 1, so slider height stays under 80.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            SetBounds();
            header.Width = Width;
            double scaleBoth = Math.Min(mNodisizer.mGrid.PinchArea.Scale.X, mNodisizer.mGrid.PinchArea.Scale.Y) * 0.125;
            scaleBoth /= (scaleBoth * 1 + 1);

            // The fade starts at zoom 0.5: alpha = min(255, (zoom - 0.5) * 100), clamped at 0.
            // Zoom 1 gives 50, and zoom 3.05 or more gives 255, so at low zoom the text, sliders
            // and middle strip vanish.
            double threshold = Math.Min(mNodisizer.mGrid.PinchArea.Scale.X, mNodisizer.mGrid.PinchArea.Scale.Y) - 0.5;
            // Text colour of the general labels; its alpha follows the zoom fade below. The
            // panel's own background is left unchanged.
            Datatypes.Color labelColor = Datatypes.Color.White;
            if (threshold < 0)
            {
                threshold = 0;
            }
            double labelPreAlpha = Math.Min(255, threshold * 100);
            labelColor.A = (byte)(labelPreAlpha);

            // The side column width is Width/4 capped at 90: Width 200 gives 50, Width 400 gives
            // 90. SetBounds uses the same formula, so the middle strip fits exactly between the
            // input and output columns.
            double inputW = Math.Min(90, Width*0.25);
            double slidersOffsetX = 80;

            // middle
            middle.Height = Height;
            middle.X = inputW;
            middle.Width = Width-inputW*2;

            // sliders
            int paramCounter = 0;
            foreach (var kvp in ModuleParameterSliders)
            {
                HorizontalSlider slider = (HorizontalSlider)kvp.Value;
                slider.X = inputW;
                slider.Width = Width - inputW*2;
                slider.Height = slidersOffsetX*scaleBoth;
                // Rows are two slider heights apart, starting two heights down: with a height of
                // 8.9, index 0 sits at 17.8 and index 1 at 35.6.
                slider.Y = slider.Height*paramCounter*2 + slider.Height*2;
                // Slider alpha uses the 0..1 scale of the same fade as the text.
                slider.Alpha = labelPreAlpha/255.0;

                paramCounter++;
            }

            Datatypes.Color c = middle.BackgroundColor;
            c.A = (byte)labelPreAlpha;
            middle.BackgroundColor = c;

            // material Labels
            paramCounter = 0;
            // Slider labels are hidden together with their sliders when Clear removes them, so
            // only labels of visible sliders are drawn.
            foreach (var label in mSliderLabels)
            {
                label.Visible = false;
            }
            foreach (var kvp in ModuleParameterSliders)
            {
                Label label = LabelForParameters[kvp.Key];
                label.Visible = true;
                label.X = inputW;
                label.Width = Width - inputW*2;
                // In row i the label spans 160*s*i + 80*s to 160*s*i + 140*s, and its slider
                // starts at 160*s*i + 160*s, so each label sits just above its slider with a gap
                // of 20*s.
                label.Height = 60*scaleBoth;
                // Slider labels use the same pitch as the sliders (80 * scaleBoth * 2 per row), so
                // each label stays paired by index with its slider. Both loops walk
                // ModuleParameterSliders, so they list parameters in the same order.
                label.Y = slidersOffsetX*scaleBoth*paramCounter*2 + 20*scaleBoth + label.Height;
                label.TextColor = new Datatypes.Color((int)labelPreAlpha, 255, 255, 255);
                paramCounter++;
            }

            // general Labels
            foreach (var label in mLabels)
            {
                // Slider labels are also in mLabels, so their colour is reassigned here; both
                // passes use white with the fade alpha, so the result is the same.
                label.TextColor = labelColor;
            }

            // draw after
            base.Render(canvas, parent);
        }


        /// <summary>
        /// Splits the height into Count+1 equal slots and offsets the first row by one slot, capped
        /// at 65, below the top. Height 200 with 3 inputs gives Y = 50, 100, 150 and panel height
        /// 45. Height 400 with 1 input gives Y = 65 and height 58.5. A count of zero still divides
        /// by 1, and the loop then does nothing.
        /// </summary>
        private void SetBounds()
        {
            double h = Height;
            // size based on inputs

            int inputAmount = ModuleInputPanels.Count + 1;
            double sizePart = h / inputAmount;
            double sizeCorrected = Math.Min(65, h / inputAmount);
            double inputW = Math.Min(90, Width*0.25);
            int inputCounter = 0;
            foreach (var kvp in ModuleInputPanels)
            {
                Panel panel = kvp.Value;
                panel.Width = inputW;
                panel.X = 0;
                
                panel.Y = sizePart * inputCounter++ + sizeCorrected;

                panel.Height = sizeCorrected*0.9;
            }

            // size based on outputs
            int outputAmount = ModuleOutputPanels.Count + 1;
            double sizePartOut = h / outputAmount;
            double sizeCorrectedOut = Math.Min(65, h / outputAmount);

            int outputCounter = 0;
            foreach (var kvp in ModuleOutputPanels)
            {
                TexturePanel panel = kvp.Value;
                // Outputs sit flush with the right edge in a column of the same width as the
                // inputs.
                panel.X = Width - inputW;

                panel.Y = sizePartOut * outputCounter++ + sizeCorrectedOut;

                panel.Width = inputW;
                panel.Height = sizeCorrectedOut * 0.9;
            }
        }

        /// <summary>
        /// These position members read and write Module.GuiPosition directly, so the panel keeps no
        /// position of its own. DisplayLength and Length both map to its Width.
        /// </summary>
        public double DisplayLength { get { return Module.GuiPosition.Width; } set { Module.GuiPosition.Width = value; } }
        public double HeightPosition { get { return Module.GuiPosition.Y; } set { Module.GuiPosition.Y = value; } }
        public double Length { get { return Module.GuiPosition.Width; } set { Module.GuiPosition.Width = value; } }
        public double Start { get { return Module.GuiPosition.X; } set { Module.GuiPosition.X = value; } }
        public double DisplayHeight { get { return Module.GuiPosition.Height; } set { Module.GuiPosition.Height = value; } }

        /// <summary>
        /// Unsubscribes every parameter that has a cached slider, including those hidden by a
        /// rebuild; the controls themselves are not removed here.
        /// </summary>
        public void Removed()
        {
            foreach (var kvp in mParameterPanels)
            {
                kvp.Key.OnValueChanged -= Parameter_OnValueChanged;
            }
        }

        public override string ToString()
        {
            return Module.ToString();
        }

        /// <summary>
        /// Walks the caches, so hidden panels also get current colours before they are shown again.
        /// The foreach casts hold because CreateInputPanel stores FramePanels and CreateOutputPanel
        /// stores OutputTexturePanels.
        /// </summary>
        public void UpdateColors()
        {
            foreach (FramePanel panel in mInputPanels.Values)
            {
                ModuleInput input = panel.Tag as ModuleInput;
                panel.SetBorderColor(BaseModulizerUI.GetColor(input));
            }

            foreach (OutputTexturePanel panel in mOutputPanels.Values)
            {
                ModuleOutput output = panel.Tag as ModuleOutput;
                panel.SetBorderColor(BaseModulizerUI.GetColor(output));
            }
        }


        /// <summary>
        /// Copies current names into every cached label, hidden or not. ReBuildComponents calls it
        /// last, so labels created there get their text.
        /// </summary>
        public void RefreshLabels()
        {
            moduleLbl.Text = Module.Name;

            foreach (var kvp in LabelForParameters)
            {
                kvp.Value.Text = kvp.Key.Label;
            }

            foreach (var kvp in LabelForInputs)
            {
                kvp.Value.Text = kvp.Key.ShortName;
            }

            foreach (var kvp in LabelForOutputs)
            {
                kvp.Value.Text = kvp.Key.ShortName;
            }
        }

        /// <summary>
        /// Output panel that overlays a transparent, 2-pixel framed part covering 100% of its area,
        /// so a coloured border is drawn over the texture.
        /// </summary>
        private class OutputTexturePanel : TexturePanel
        {
            private FramePanel mComposite;

            public OutputTexturePanel(ValraVo.Graphics.GUI.BasicGuiManager engineCore, int defaultTextureWidth, int defaultTextureHeight, bool isPart)
                : base(engineCore, defaultTextureWidth, defaultTextureHeight, isPart)
            {
                mComposite = new FramePanel(engineCore, true);
                mComposite.BackgroundColor = Datatypes.Color.Transparent;
                mComposite.BorderSize = 2;
                mComposite.DimensionInProcent = true;
                mComposite.Width = 100;
                mComposite.Height = 100;
                AddPart(mComposite);
            }

            /// <summary>
            /// Colours both the frame and the panel background, so the whole output panel takes the
            /// connection colour.
            /// </summary>
            internal void SetBorderColor(Datatypes.Color color)
            {
                mComposite.SetBorderColor(color);
                BackgroundColor = color;
            }
        }
    }
}
