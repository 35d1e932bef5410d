/*
 * Builds and hosts one module's editable panel from the layout stored on its BaseModuleUI. It
 * binds each control that carries a DspParameter property to the matching module parameter and
 * writes control value changes back to that parameter. The static constructor registers extra
 * layout properties (ExpR/G/B and grid placement) whose getters and setters forward to the
 * ModuleUI, so loading or saving a layout reads and writes ModuleUI state. LoadStructure tears
 * down the previous UI, rebuilds the components from SerializedLayout, rebinds parameters and
 * raises the created hook before Refresh. SaveStructure stores the panel's current layout back on
 * the ModuleUI.
 */
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls;
using System;
using System.Linq;
using RaltaTo.Core.Components.Calculator;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using SharpDepend.Datatypes;
using SharpDepend.Storage;
using static SharpDepend.Manager;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents
{
    public class ModuleUIPanel : Panel
    {
        /// <summary>
        /// A 256 by 256 grid that sizes the shared expression engine and its X and Y input arrays.
        /// </summary>
        const int PANEL_TEXTURE_WIDTH = 256;
        const int PANEL_TEXTURE_HEIGHT = 256;
        static CalculatorEngine mExpressionEngine;

        string mLastR;
        string mLastG;
        string mLastB;

        /// <summary>
        /// These are static, so every panel shares these buffers and the single expression engine.
        /// </summary>
        static double[] mExpressionResults = new double[PANEL_TEXTURE_WIDTH * PANEL_TEXTURE_HEIGHT];
        static double[] mXValues = new double[PANEL_TEXTURE_WIDTH * PANEL_TEXTURE_HEIGHT];
        static double[] mYValues = new double[PANEL_TEXTURE_WIDTH * PANEL_TEXTURE_HEIGHT];

        /// <summary>
        /// Stays false until the first LoadStructure, which lets that first load skip the destroyed
        /// hook because no UI exists yet.
        /// </summary>
        bool mFirstInit = false;

        ModulizerUIv2 mModulizerUI;

        public BaseModuleUI ModuleUI { get; private set; }
        public BaseModule Module { get { return ModuleUI.Module; } }

        static ModuleUIPanel()
        {
            mExpressionEngine = new CalculatorEngine(PANEL_TEXTURE_WIDTH * PANEL_TEXTURE_HEIGHT);

            // Fills the inputs in row-major order: index 300 gives X = 300 % 256 = 44 and Y = 300
            // / 256 = 1.
            for (int i = 0; i < mXValues.Length; i++)
            {
                mXValues[i] = i % PANEL_TEXTURE_WIDTH;
                mYValues[i] = i / PANEL_TEXTURE_WIDTH;
            }
            mExpressionEngine['X'] = mXValues;
            mExpressionEngine['Y'] = mYValues;

            DefinedProperties.AddProperty("ExpR", new EntityString<ModuleUIPanel>(BaseObject_Set_ExpR, BaseObject_Get_ExpR));
            DefinedProperties.AddProperty("ExpG", new EntityString<ModuleUIPanel>(BaseObject_Set_ExpG, BaseObject_Get_ExpG));
            DefinedProperties.AddProperty("ExpB", new EntityString<ModuleUIPanel>(BaseObject_Set_ExpB, BaseObject_Get_ExpB));

            DefinedProperties.AddProperty("Row", new EntityInteger<ModuleUIPanel>(BaseObject_Set_Row, BaseObject_Get_Row));
            DefinedProperties.AddProperty("RowSpan", new EntityInteger<ModuleUIPanel>(BaseObject_Set_RowSpan, BaseObject_Get_RowSpan));
            DefinedProperties.AddProperty("Column", new EntityInteger<ModuleUIPanel>(BaseObject_Set_Column, BaseObject_Get_Column));
            DefinedProperties.AddProperty("ColumnSpan", new EntityInteger<ModuleUIPanel>(BaseObject_Set_ColumnSpan, BaseObject_Get_ColumnSpan));

            DefinedProperties.IgnoreProperty(typeof(ModuleUIPanel), "Name");
            DefinedProperties.IgnoreProperty(typeof(ModuleUIPanel), "TagName");
            DefinedProperties.IgnoreProperty(typeof(ModuleUIPanel), "Visible");
            DefinedProperties.IgnoreProperty(typeof(ModuleUIPanel), "Position");
            DefinedProperties.IgnoreProperty(typeof(ModuleUIPanel), "Rotation");
            DefinedProperties.IgnoreProperty(typeof(ModuleUIPanel), "Scale");
            DefinedProperties.IgnoreProperty(typeof(ModuleUIPanel), "Dimension procent");
        }

        /// <summary>
        /// The colour setters store the expression text on ModuleUI.Background and recompute the
        /// tint immediately, so loading a layout also updates the colour.
        /// </summary>
        private static void BaseObject_Set_ExpR(ModuleUIPanel obj, string value)
        {
            obj.ModuleUI.Background.R = value;
            obj.InvalidateExpression();
        }

        private static string BaseObject_Get_ExpR(ModuleUIPanel obj)
        {
            return obj.ModuleUI.Background.R;
        }

        private static void BaseObject_Set_ExpG(ModuleUIPanel obj, string value)
        {
            obj.ModuleUI.Background.G = value;
            obj.InvalidateExpression();
        }

        private static string BaseObject_Get_ExpG(ModuleUIPanel obj)
        {
            return obj.ModuleUI.Background.G;
        }

        private static void BaseObject_Set_ExpB(ModuleUIPanel obj, string value)
        {
            obj.ModuleUI.Background.B = value;
            obj.InvalidateExpression();
        }

        private static string BaseObject_Get_ExpB(ModuleUIPanel obj)
        {
            return obj.ModuleUI.Background.B;
        }

        /// <summary>
        /// The grid placement properties keep no state on the panel; they read and write the
        /// ModuleUI directly.
        /// </summary>
        private static void BaseObject_Set_Row(ModuleUIPanel obj, int value) { obj.ModuleUI.Row = value; }
        private static int BaseObject_Get_Row(ModuleUIPanel obj) { return obj.ModuleUI.Row; }


        private static void BaseObject_Set_RowSpan(ModuleUIPanel obj, int value) { obj.ModuleUI.RowSpan = value; }
        private static int BaseObject_Get_RowSpan(ModuleUIPanel obj) { return obj.ModuleUI.RowSpan; }


        private static void BaseObject_Set_Column(ModuleUIPanel obj, int value) { obj.ModuleUI.Column = value; }
        private static int BaseObject_Get_Column(ModuleUIPanel obj) { return obj.ModuleUI.Column; }


        private static void BaseObject_Set_ColumnSpan(ModuleUIPanel obj, int value) { obj.ModuleUI.ColumnSpan = value; }
        private static int BaseObject_Get_ColumnSpan(ModuleUIPanel obj) { return obj.ModuleUI.ColumnSpan; }




        /// <summary>
        /// ModuleUI and the modulizer UI are assigned before LoadStructure because loading calls
        /// ModuleUI.DoLayout, runs property setters that write to ModuleUI, and binds IDspControls
        /// with mModulizerUI.
        /// </summary>
        public ModuleUIPanel(BasicGuiManager engineCore, BaseModuleUI moduleUI, ModulizerUIv2 modulizerUI)
            : base(engineCore, false)
        {
            this.DimensionInProcent = true;
            this.ModuleUI = moduleUI;
            this.mModulizerUI = modulizerUI;
            LoadStructure();
            InvalidateExpression();

            // LoadStructure has already bound the parameters, but this second call adds no
            // duplicate handlers because each handler is removed before it is added.
            UpdateUIModuleParameterConnections();
        }

        public void SaveStructure()
        {
            // Percentages are forced on while saving so the stored layout does not depend on the
            // current size; the caller's setting is restored afterwards.
            bool oldProc = this.DimensionInProcent;
            this.DimensionInProcent = true;

            CustomNode node = new CustomNode();

            EngineCore.Save(this, node);

            this.DimensionInProcent = oldProc;

            // This panel is the first child of the saved tree, and that child becomes the layout
            // that LoadStructure reads later.
            ModuleUI.SerializedLayout = node.Nodes[0];
        }

        public void LoadStructure()
        {
            if (mFirstInit == false) mFirstInit = true;
            else
            {
                // On every load after the first, the module UI is told its old UI is gone before
                // any components are cleared.
                this.ModuleUI.RaiseOnUIDestroyed(this);
            }

            // Called before SerializedLayout is read, so whatever DoLayout leaves there is what
            // gets loaded.
            ModuleUI.DoLayout();

            CustomNode node = ModuleUI.SerializedLayout;

            // AutoRenameNames is turned on only for this load and then put back, which leaves the
            // global setting unchanged for other code.
            bool autoName = BaseObject.AutoRenameNames;
            BaseObject.AutoRenameNames = true;
            {
                // Old components and parts are removed first so that reloading does not stack a
                // second copy of the layout.
                ClearComponents();
                ClearParts();

                EngineCore.LoadUICodeToPanel(node, this, false, true);
            }
            BaseObject.AutoRenameNames = autoName;

            // Controls are bound to parameters before OnUICreated is raised and before Refresh
            // runs, so both see controls that are already bound.
            UpdateUIModuleParameterConnections();
            ModuleUI.RaiseOnUICreated(this);

            Refresh();
        }

        public void Refresh()
        {
            ModuleUI.Refresh();
        }

        public void InvalidateExpression()
        {
            try
            {
                // Does nothing while any channel is empty. Each channel must parse as a plain
                // number: 0.8 for all three gives 0.8, 0.8, 0.8 at alpha 0.3. A formula such as
                // one using X makes double.Parse throw, and the fallback of white at alpha 0.3 is
                // used instead.
                if (ModuleUI.Background.R.Length > 0 && ModuleUI.Background.G.Length > 0 && ModuleUI.Background.B.Length > 0)
                {
                    this.BackgroundColor = new Color(double.Parse(ModuleUI.Background.R), double.Parse(ModuleUI.Background.G),
                        double.Parse(ModuleUI.Background.B), 0.3);
                }
            }
            catch (Exception ex)
            {
                this.BackgroundColor = new Color(1, 1, 1, 0.3);
            }

        }

        /// <summary>
        /// Links all controls like dials and lables to the corresponding parameter
        /// </summary>
        private void UpdateUIModuleParameterConnections()
        {
            foreach (var control in this.GetComponentsByProperty("DspParameter"))
            {
                var impc = (IMinMaxValueControl)control;
                EntityProperty prop = control.GetProperty("DspParameter");
                int paramIdx = (int)prop.GetValue();
                // A negative index leaves the control unbound.
                if (paramIdx > -1)
                {
                    System.Collections.Generic.IList<ParameterProperties> parameters = ((ParameterizedAudioInstance)Module).Parameters;
                    // Chooses the same list that DefaultModule used to number its dials, so the
                    // indices match.
                    if (Module is GroupModule) parameters = ((Module as GroupModule).GetVisibleParameters());

                    // An index past the end shows an error dialog and skips only that control; the
                    // remaining controls still bind.
                    if (paramIdx >= parameters.Count)
                    {
                        DialogManager.Show("Parameter index '" + paramIdx + "'  was out of index.", "Error", SharpDepend.DialogIcon.Error);
                        continue;
                    }

                    ParameterProperties p = parameters[paramIdx];
                    // Tag holds the parameter so that Control_OnValueChanged can find it from the
                    // sender.
                    impc.Tag = p;

                    impc.MinValue = p.MinValue;
                    impc.MaxValue = p.MaxValue;
                    impc.Value = p.RawValue;

                    // Removing the handler before adding it keeps exactly one subscription per
                    // control, even though binding runs on every load and again from the
                    // constructor.
                    impc.OnValueChanged -= Control_OnValueChanged;
                    impc.OnValueChanged += Control_OnValueChanged;

                    if (impc is Controls.IDspControl)
                    {
                        ((impc as Controls.IDspControl)).SetParameter(p, mModulizerUI, this.Module);
                    }
                }
            }
        }

        private void Control_OnValueChanged(object sender, double value)
        {
            // Writes the new value to RawValue, the same raw scale that was used to set the
            // control's minimum, maximum and starting value.
            ParameterProperties prop = (sender as IMinMaxValueControl).Tag as ParameterProperties;
            prop.RawValue = value;
        }
    }
}
