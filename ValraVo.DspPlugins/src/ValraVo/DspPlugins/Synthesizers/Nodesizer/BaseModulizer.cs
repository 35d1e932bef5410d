/*
 * Hosts a node-graph synthesizer as a DSP plugin: a ModuleManager owns the module graph, and this
 * class mirrors module parameters into the plugin's parameter list, forwards engine events (buffer
 * size, channels, sample rate, stop, MIDI) to every module, and copies the graph's stereo output
 * into its own buffer. Saving walks container modules recursively into CustomNode trees, and
 * loading runs in two phases: first every module is created and its IDs are recorded, then
 * connections, names, visibility flags, parameters and module data are applied. Graph changes and
 * saves run under SoundEngine.SoundLocker, and an optional IModulizerUI is told about added and
 * removed modules and graph rebuilds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpDepend.Datatypes;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using SoundEngine3;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.Core.Utils;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer
{
    /// <summary>
    /// Base for synthesizers built from modules; derived classes supply the initial graph through
    /// CreateDefaultBuilder and react to finished loads through OnUnpacked.
    /// </summary>
    public abstract class BaseModulizer : CoreDspPlugin
    {
        /// <summary>
        /// Owns every module in the graph; its add and remove events keep mAllParameters and the
        /// plugin's parameter list in step.
        /// </summary>
        internal readonly ModuleManager mModuleManager;
        /// <summary>
        /// Static, so parameter IDs keep counting across every BaseModulizer instance in the
        /// process, starting at 0.
        /// </summary>
        private static int sParameterIDNext;
        /// <summary>
        /// Every parameter of every non-group module, including ones currently left out of the
        /// plugin's parameter list by UpdateParameterStates.
        /// </summary>
        List<ModuleParameter> mAllParameters = new List<ModuleParameter>();
        /// <summary>
        /// Buffer returned from OnProcessOutput; its channel count and length follow the sound
        /// engine context.
        /// </summary>
        BaseAudioBuffer m_internal_output;
        IModulizerUI mUI;

        /// <summary>
        /// The order of steps matters: the event handlers are attached before CreateDefaultBuilder
        /// so modules it creates get their parameters registered, and the output buffer must exist
        /// before ReCreateBuffer sizes it.
        /// </summary>
        public BaseModulizer(RaltaToContext coreContext,
            DspPluginInfo dspPlugin,
            ModuleManager.ModulizerType type) :
            base(coreContext, dspPlugin)
        {
            // Turned off before any parameter is added, so parameters coming from modules are not
            // passed through the base class's unique-parameter handling.
            UniqueParameters.Enable = false;

            mModuleManager = new ModuleManager(
                coreContext.SoundEngine.SoundEngineContext, 
                this, 
                type, 
                new SoundEngine3.Internal.UniqueIdentityManager<ParameterProperties>());
            mModuleManager.OnAddedModule += OnAddedModule;
            mModuleManager.OnRemovedModule += OnRemovedModule;
            // Raises OnAddedModule for each module the derived class builds, while mUI is still
            // null.
            CreateDefaultBuilder();
            m_internal_output = new BaseAudioBuffer(this);
            ReCreateBuffer();
            SupportAudioProcessing = true;
        }

        protected abstract void CreateDefaultBuilder();

        /// <summary>
        /// Called at the end of UnpackDataToAdd, while the sound lock is still held.
        /// </summary>
        protected abstract void OnUnpacked();

        /// <summary>
        /// Internal use only
        /// </summary>
        internal void SetUI(IModulizerUI ui)
        {
            // May be null; every use of mUI checks for null first.
            mUI = ui;
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        internal void UpdateParameterStates()
        {
            // Brings the plugin's parameter list into line with IsParameterValid: valid parameters
            // that are missing are added back, invalid ones that are present are removed, and
            // parameters already in the right state are left alone.
            for (int i = 0; i < mAllParameters.Count; i++)
            {
                ModuleParameter par = mAllParameters[i];

                if (IsParameterValid(par))
                {
                    if (!ContainsParameter(par))
                    {
                        // Reused is called before the parameter goes back into the list, matching
                        // the order used in OnAddedModule.
                        par.Reused();
                        AddParameter(par);
                    }
                }
                else if (ContainsParameter(par))
                {
                    RemoveParameter(par);
                }
            }
        }

        /// <summary>
        /// A parameter is exposed only when it is not marked internally visible and, for an input
        /// parameter, when its input module has no connection; a connected input hides the matching
        /// knob.
        /// </summary>
        bool IsParameterValid(ModuleParameter parameter)
        {
            if (parameter.InternallyVisible)
                return false;
            if (parameter is InputModuleParameter &&
                ((InputModuleParameter)parameter).InternalInputModule.IsConnected)
            {
                return false;
            }
            return true;
        }

        void OnAddedModule(BaseModule module)
        {
            // Group modules only hold other modules, so their parameters are never registered;
            // each submodule raises its own event.
            if (!(module is GroupModule))
            {
                for (int i = 0; i < module.Parameters.Count; ++i)
                {
                    ParameterProperties param = module.Parameters[i];
                    // Only unassigned parameters (ID -1) take a new ID; parameters that already
                    // carry an ID, such as ones read from a saved graph, keep it.
                    if (param.ID == -1)
                    {
                        param.SetId(sParameterIDNext++);
                    }
                    param.Reused();
                    AddParameter(param);
                    // The parameter is added to the plugin before this type check, so a parameter
                    // that is not a ModuleParameter stays in the plugin's list even though the
                    // exception is thrown.
                    if (!(param is ModuleParameter))
                    {
                        throw new Exception("Parameter must be a class of ModuleParameter");
                    }
                    mAllParameters.Add(param as ModuleParameter);
                }
            }
            if (mUI != null)
                mUI.OnAddedModule(module);
        }

        /// <summary>
        /// Mirror of OnAddedModule: each parameter's ID goes back to -1 so the module gets fresh
        /// IDs if it is added again, and the parameter leaves both the plugin list and
        /// mAllParameters.
        /// </summary>
        void OnRemovedModule(BaseModule module)
        {
            if (!(module is GroupModule))
            {
                for (int i = 0; i < module.Parameters.Count; ++i)
                {
                    ParameterProperties param = module.Parameters[i];
                    if (param.ID != -1)
                    {
                        param.SetId(-1);
                    }
                    if (ContainsParameter(param))
                    {
                        RemoveParameter(param);
                    }
                    mAllParameters.Remove(param as ModuleParameter);
                }
            }
            if (mUI != null)
                mUI.OnRemovedModule(module);
        }

        public override Version Version
        {
            get { return new Version(1, 0); }
        }

        /// <summary>
        /// Forwards stop to every module in the manager's list, in list order.
        /// </summary>
        protected override void OnStoped()
        {
            for (int i = 0; i < mModuleManager.Modules.Count; i++)
            {
                mModuleManager.Modules[i].OnStoped();
            }
        }

        /// <summary>
        /// Remembered so UnpackDataToAdd can size newly loaded modules; it stays 0 until the engine
        /// first calls ChangeBufferSize.
        /// </summary>
        int mLastBufferSize;
        public override void ChangeBufferSize(int bufferSize)
        {
            mLastBufferSize = bufferSize;
            for (int i = 0; i < m_internal_output.Channels.Length; i++)
            {
                m_internal_output.Channels[i].SetBufferSize(bufferSize);
            }
            // Two passes: every module gets its new size first, and only then is any module
            // notified, so a module reacting to the change can rely on all other modules already
            // being resized.
            for (int i = 0; i < mModuleManager.Modules.Count; i++)
            {
                mModuleManager.Modules[i].SetBufferSize(bufferSize);
            }
            for (int i = 0; i < mModuleManager.Modules.Count; i++)
            {
                mModuleManager.Modules[i].SetBufferSizeChanged(bufferSize);
            }
        }

        public override void ChangeInputChannels(int channels)
        {
            for (int i = 0; i < mModuleManager.Modules.Count; i++)
            {
                mModuleManager.Modules[i].ChangeInputChannels(channels);
            }
        }

        public override void ChangeOutputChannels(int channels)
        {
            // The buffer is rebuilt from SoundEngineContext.OutputChannels, not from the channels
            // argument, so the engine context must already hold the new count.
            ReCreateBuffer();
            for (int i = 0; i < mModuleManager.Modules.Count; i++)
            {
                mModuleManager.Modules[i].ChangeOutputChannels(channels);
            }
        }

        /// <summary>
        /// Resizes m_internal_output to the engine's current output channel count and buffer size.
        /// </summary>
        void ReCreateBuffer()
        {
            int bufferSize = SoundEngineContext.BufferSize;
            int numChannels = SoundEngineContext.OutputChannels;
            m_internal_output.SetChannels(numChannels,
                bufferSize);
        }

        public override void ChangeSampleRate(double sampleRate)
        {
            m_internal_output.SampleRate = sampleRate;
            for (int i = 0; i < mModuleManager.Modules.Count; i++)
            {
                mModuleManager.Modules[i].ChangeSampleRate(sampleRate);
            }
        }

        /// <summary>
        /// Audio goes through OnProcessEvents and OnProcessOutput instead; calling this always
        /// throws.
        /// </summary>
        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            throw new NotSupportedException("Process metod can not be used for Nodesizer.");
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
            // MIDI for the current block is handed to the module manager before OnProcessOutput
            // runs the graph.
            mModuleManager.ProcessEvents(midiMessages);
        }

        /// <summary>
        /// Runs one pass of the graph, then copies the Out module's left and right sample arrays
        /// into channels 0 and 1, so the output buffer must have at least two channels.
        /// </summary>
        public override BaseAudioBuffer OnProcessOutput()
        {
            mModuleManager.InterateProcess();
            double[] samplesLeft = m_internal_output.Channels[0].Samples;
            double[] samplesRight = m_internal_output.Channels[1].Samples;
            // Copies the shorter of the two lengths: with 512 processed samples and a 256-sample
            // buffer, 256 are copied; with 256 processed and a 512-sample buffer, 256 are copied
            // and the rest of the buffer keeps its earlier contents.
            if (mModuleManager.Out.ProcessedLeft.Length > samplesLeft.Length)
            {
                Array.Copy(mModuleManager.Out.ProcessedLeft, samplesLeft,
                    samplesLeft.Length);
                Array.Copy(mModuleManager.Out.ProcessedRight, samplesRight,
                    samplesRight.Length);
            }
            else
            {
                Array.Copy(mModuleManager.Out.ProcessedLeft, samplesLeft,
                    mModuleManager.Out.ProcessedLeft.Length);
                Array.Copy(mModuleManager.Out.ProcessedRight, samplesRight,
                    mModuleManager.Out.ProcessedRight.Length);
            }
            return m_internal_output;
        }

        /// <summary>
        /// Set when LoadData receives the older "EData" wrapped layout; nothing else in this class
        /// reads it.
        /// </summary>
        bool _using_edata;
        [Obsolete("This will be removed in the stable release")]
        public override int DataCount
        {
            // One data slot, matching SetData, which accepts only index 0.
            get { return 1; }
        }

        /// <summary>
        /// Writes a child node holding the whole graph, packed from the module manager down,
        /// followed by a "_Custom" child that the UI fills with its own data.
        /// </summary>
        public override void SaveData(CustomNode node)
        {
            CustomNode edataNode = new CustomNode(node);

            // The lock keeps the graph from changing while it is being walked and written.
            lock (SoundEngine3.SoundEngine.SoundLocker)
            {
                SubPackData(edataNode, mModuleManager);
            }
            CustomNode customNode = new CustomNode(edataNode);
            customNode.Name = "_Custom";
            if (mUI != null) mUI.GetCustomData(customNode);
        }
        /// <summary>
        /// Replaces the current graph with the saved one: all modules are cleared, the data is
        /// unpacked into the module manager, then the UI gets its custom data back and rebuilds its
        /// view.
        /// </summary>
        public override void LoadData(CustomNode fromNode)
        {
            CustomNode fromEData = fromNode;
            // Older data wraps the graph in an "EData" node; the graph itself is its
            // "ModuleManager" child.
            if (fromEData.Name == "EData")
            {
                fromEData = fromEData.Get("ModuleManager");
                _using_edata = true;
            }

            lock (SoundEngine3.SoundEngine.SoundLocker)
            {
                ClearManager();
                UnpackDataToAdd(fromEData, mModuleManager);

                // Read from the graph node, which is where SaveData places "_Custom".
                CustomNode customNode = fromEData.Get("_Custom");
                if (customNode != null && mUI != null) mUI.SetCustomData(customNode);
                if (mUI != null) mUI.RebuildSynthGraph(mModuleManager);
            }
        }

        [Obsolete("This will be removed in the stable release")]
        public override void SetData(int index, string data)
        {
            // Only slot 0 exists, matching DataCount.
            if (index != 0)
                throw new IndexOutOfRangeException(GetType().Name + " only support data index at 0.");

            // The string is hex text; its bytes are written to a stream, read into a CustomNode
            // with the SimpleC2 format, and then loaded like any other saved graph.
            byte[] contents = HexConverter.FromHex(data);

            CustomNode node = new CustomNode();
            using (Stream stream = new MemoryStream())
            {
                stream.Write(contents, 0, contents.Length);
                node.SetData(new SimpleC2(), stream);
            }
            LoadData(node);
        }

        /// <summary>
        /// Used by modules only
        /// </summary>
        internal void RemoveParameter(ParameterProperties param)
        {
            // Gives modules access to the base class's protected RemoveParameter.
            base.RemoveParameter(param);
        }

        /// <summary>
        /// Used by modules only
        /// </summary>
        internal bool ContainsParameter(ParameterProperties param)
        {
            // True when the parameter is currently in the plugin's exposed parameter list, not
            // merely known to a module.
            return Parameters.Contains(param);
        }

        /// <summary>
        /// Packs a container: every submodule goes into its own child of a "Sub" node, nested
        /// containers recurse, and the container itself is then packed into node, so the node is
        /// named after the container's type and holds both its own data and its "Sub" child.
        /// </summary>
        static void SubPackData(CustomNode node, IModuleContainer fromModule)
        {
            CustomNode subNode = new CustomNode(node);
            subNode.Name = "Sub";
            for (int i = 0; i < fromModule.SubModules.Count; i++)
            {
                var mod = fromModule.SubModules[i];

                CustomNode newNode = new CustomNode(subNode);
                if (mod is IModuleContainer)
                {
                    SubPackData(newNode, mod as IModuleContainer);
                    continue;
                }
                PackModule(newNode, mod);
            }
            PackModule(node, (BaseModule)fromModule);
        }

        /// <summary>
        /// Protected modules are left in place; any other module is removed from its parent, which
        /// is expected to be a GroupModule, and the UI redraws that parent.
        /// </summary>
        public void RemoveModule(BaseModule baseModule)
        {
            if (mModuleManager.IsProtectedModule(baseModule))
                return;

            lock (SoundEngine3.SoundEngine.SoundLocker)
            {
                GroupModule rootModule = baseModule.ParentModule as GroupModule;
                rootModule.RemoveSubModule(baseModule);
                if (mUI != null) mUI.RebuildSynthGraph(rootModule);
            }
        }
        /// <summary>
        /// Writes one module: its type name as the node name, ID, display name, GUI rectangle,
        /// module-specific data, and, in declaration order, the IDs, names and internal flags of
        /// outputs and inputs, plus connected routes and parameter values; loading matches outputs,
        /// inputs and parameters back by position, so this order must be kept.
        /// </summary>
        static void PackModule(CustomNode nodeModule, BaseModule module)
        {
            nodeModule.Name = module.GetType().Name;
            nodeModule.AddProperty("ModuleID", module.ID);
            nodeModule.AddProperty("ModuleName", module.Name);
            nodeModule.AddProperty("X", module.GuiPosition.X);
            nodeModule.AddProperty("Y", module.GuiPosition.Y);
            nodeModule.AddProperty("width", module.GuiPosition.Width);
            nodeModule.AddProperty("height", module.GuiPosition.Height);

            CustomNode moduleData = new CustomNode(nodeModule);
            moduleData.Name = "ModuleData";
            module.SetData(moduleData);

            CustomNode outs = new CustomNode(nodeModule);
            outs.Name = "Outputs";
            // Output IDs are written as properties in order for the ID restore, and each connected
            // output also gets a child node listing every target module ID and input ID for the
            // connection pass.
            foreach (ModuleOutput output in module.Outputs)
            {
                outs.AddProperty("Output", output.ID);
                if (output.IsConnected)
                {
                    CustomNode @out = new CustomNode(outs);
                    @out.Name = output.Name;
                    @out.AddProperty("Output", output.ID.ToString());

                    foreach (ModuleInput input in output.ConnectedInputs)
                    {
                        CustomNode routes = new CustomNode(@out);
                        routes.Name = "Input";
                        routes.AddProperty("ToModule", input.Module.ID.ToString());
                        routes.AddProperty("ToInput", input.ID.ToString());
                    }
                }
            }

            CustomNode outNames = new CustomNode(nodeModule);
            outNames.Name = "OutputNames";
            foreach (ModuleOutput output in module.Outputs)
            {
                outNames.AddProperty("OutputName", output.Name);
            }

            CustomNode outIntens = new CustomNode(nodeModule);
            outIntens.Name = "OutputInternallys";
            foreach (ModuleOutput output in module.Outputs)
            {
                outIntens.AddProperty("OutputInternally", output.InternallyVisible);
            }

            CustomNode ins = new CustomNode(nodeModule);
            ins.Name = "Inputs";
            foreach (ModuleInput input in module.Inputs)
            {
                ins.AddProperty("Input", input.ID);
            }
            CustomNode inNames = new CustomNode(nodeModule);
            inNames.Name = "InputNames";
            foreach (ModuleInput input in module.Inputs)
            {
                inNames.AddProperty("InputName", input.Name);
            }

            CustomNode inIntens = new CustomNode(nodeModule);
            inIntens.Name = "InputInternallys";
            foreach (ModuleInput input in module.Inputs)
            {
                inIntens.AddProperty("InputInternally", input.InternallyVisible);
            }

            CustomNode pars = new CustomNode(nodeModule);
            pars.Name = "Parameters";
            // Each parameter becomes a child node named by its label; all values are written as
            // strings and read back through GetPropertyValue with their types.
            foreach (ModuleParameter param in module.Parameters)
            {
                CustomNode par = new CustomNode(pars);
                par.Name = param.Label;
                par.AddProperty("Index", param.ID.ToString());
                par.AddProperty("Value", param.RawValue.ToString());
                par.AddProperty("Min", param.MinValue.ToString());
                par.AddProperty("Max", param.MaxValue.ToString());
                par.AddProperty("Internally", param.InternallyVisible.ToString());
            }
        }
        /// <summary>
        /// Saves a single module, or a container with everything inside it, into fileNode in the
        /// same layout used by SaveData.
        /// </summary>
        public void SaveTemplate(CustomNode fileNode, BaseModule module)
        {
            lock (SoundEngine3.SoundEngine.SoundLocker)
            {
                if (module is IModuleContainer)
                {
                    SubPackData(fileNode, module as IModuleContainer);
                    return;
                }
                PackModule(fileNode, module);
            }
        }

        /// <summary>
        /// Unlike LoadData, this does not clear the graph; the saved modules are added into the
        /// given container.
        /// </summary>
        public void AddTemplate(CustomNode fileNode, IModuleContainer inModuleContainer)
        {
            UnpackDataToAdd(fileNode, inModuleContainer);
        }
        /// <summary>
        /// Loads a packed tree into a container. Phase one creates every module and records saved
        /// IDs; phase two, over loadOutputLast, connects routes, so a route can target a module
        /// that appears later in the file, then applies names, internal flags, parameters and
        /// module data.
        /// </summary>
        public void UnpackDataToAdd(CustomNode file, IModuleContainer inModuleContainer)
        {
            // Maps saved module IDs to the modules created for them; a saved ID seen twice makes
            // Dictionary.Add throw.
            Dictionary<int, BaseModule> moduleIdMapping = new Dictionary<int, BaseModule>();
            lock (SoundEngine3.SoundEngine.SoundLocker)
            {
                Dictionary<BaseModule, CustomNode> loadOutputLast = new Dictionary<BaseModule, CustomNode>();
                // Keyed by (saved module ID, saved input or output ID); these entries take
                // priority over GetInput and GetOutput when routes are resolved.
                Dictionary<KeyValuePair<int, int>, ModuleInput> routeInputId = new Dictionary<KeyValuePair<int, int>, ModuleInput>();
                Dictionary<KeyValuePair<int, int>, ModuleOutput> routeOutputId = new Dictionary<KeyValuePair<int, int>, ModuleOutput>();
                _UnpackDataToAdd(file, inModuleContainer, moduleIdMapping, routeInputId, routeOutputId, loadOutputLast);
                foreach (var item in loadOutputLast)
                {
                    BaseModule module = item.Key;
                    CustomNode node = item.Value;
                    // Written by _UnpackDataToAdd in phase one.
                    int moduleId = node.GetPropertyValue<int>("__ModuleID");

                    CustomNode outputs = node.Get("Outputs");
                    // Only child nodes are walked here; the plain "Output" properties of this node
                    // were used in phase one to restore IDs.
                    foreach (CustomNode output in outputs.Nodes)
                    {
                        if (output.GetPropertyValue("Output") != null)
                        {
                            int outputId = output.GetPropertyValue<int>("Output");
                            foreach (CustomNode route in output.Nodes)
                            {
                                int toModuleId = route.GetPropertyValue<int>("ToModule");
                                int toInputId = route.GetPropertyValue<int>("ToInput");
                                // Routes whose target module was not in the loaded data are
                                // skipped.
                                if (moduleIdMapping.ContainsKey(toModuleId))
                                {
                                    ModuleInput toInput = moduleIdMapping[toModuleId].GetInput(toInputId);
                                    var key = new KeyValuePair<int, int>(toModuleId, toInputId);
                                    if (routeInputId.ContainsKey(key))
                                    {
                                        toInput = routeInputId[key];
                                    }

                                    ModuleOutput fromOutput = module.GetOutput(outputId);
                                    key = new KeyValuePair<int, int>(moduleId, outputId);
                                    if (routeOutputId.ContainsKey(key))
                                    {
                                        fromOutput = routeOutputId[key];
                                    }

                                    // A connection already present is not added twice; a
                                    // connection the module rejects is reported through AddError
                                    // instead of stopping the load.
                                    if (fromOutput != null && !fromOutput.ConnectedInputs.Contains(toInput))
                                    {
                                        try
                                        {
                                            fromOutput.AddInput(toInput);
                                        }
                                        catch (Exception ex)
                                        {
                                            AddError(ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    CustomNode outNames = node.Get("OutputNames");
                    // Names are applied by position; saved names beyond the module's output count
                    // are reported and skipped.
                    for (int i = 0; i < outNames.Properties.Count; i++)
                    {
                        string name = outNames.Properties[i].Value;
                        if (i >= module.Outputs.Count)
                        {
                            AddError("Module output '" + name + "' to index " + i + " do not exist.");
                            continue;
                        }
                        module.Outputs[i].Name = name;
                    }
                    CustomNode outIntens = node.Get("OutputInternallys");
                    // Older data may lack this node, in which case the flags are left as they are;
                    // when it exists, outputs beyond the saved list are marked internally visible.
                    if (outIntens != null)
                    {
                        for (int i = 0; i < module.Outputs.Count; i++)
                        {
                            if (i < outIntens.Properties.Count)
                            {
                                bool internally = outIntens.Properties[i].GetValue<bool>();
                                module.Outputs[i].InternallyVisible = internally;
                            }
                            else
                            {
                                module.Outputs[i].InternallyVisible = true;
                            }
                        }
                    }


                    CustomNode inNames = node.Get("InputNames");
                    for (int i = 0; i < inNames.Properties.Count; i++)
                    {
                        string name = inNames.Properties[i].Value;
                        if (i >= module.Inputs.Count)
                        {
                            AddError("Module input '" + name + "' to index " + i + " do not exist.");
                            continue;
                        }
                        module.Inputs[i].Name = name;
                    }
                    CustomNode inIntens = node.Get("InputInternallys");
                    if (inIntens != null)
                    {
                        for (int i = 0; i < module.Inputs.Count; i++)
                        {
                            if (i < inIntens.Properties.Count)
                            {
                                bool internally = inIntens.Properties[i].GetValue<bool>();
                                module.Inputs[i].InternallyVisible = internally;
                            }
                            else
                            {
                                module.Inputs[i].InternallyVisible = true;
                            }
                        }
                    }

                    CustomNode pars = node.Get("Parameters");
                    // Parameters are matched by position; a parameter with no saved entry is
                    // marked internally visible, which hides it in UpdateParameterStates.
                    for (int i = 0; i < module.Parameters.Count; i++)
                    {
                        if (i >= pars.Nodes.Count)
                        {
                            ((ModuleParameter)module.Parameters[i]).InternallyVisible = true;
                            continue;
                        }
                        CustomNode par = pars.Nodes[i];
                        ModuleParameter paraModule = (ModuleParameter)module.Parameters[i];
                        // A missing index keeps the current ID, and a saved -1 is also treated as
                        // unassigned.
                        int id = par.GetPropertyValue<int>("Index", paraModule.ID);
                        if (id == -1)
                        {
                            id = paraModule.ID;
                        }
                        double value = par.GetPropertyValue<double>("Value");
                        double min = par.GetPropertyValue<double>("Min", paraModule.MinValue);
                        double max = par.GetPropertyValue<double>("Max", paraModule.MaxValue);
                        bool internally = par.GetPropertyValue<bool>("Internally", paraModule.InternallyVisible);

                        // The value is clamped to the saved range: with min 0, max 1 and a saved
                        // value of 1.5, the parameter is set to 1.
                        if (value < min)
                            value = min;
                        else if (value > max)
                            value = max;
                        paraModule.SetId(id);
                        paraModule.RawValue = value;
                        paraModule.MinValue = min;
                        paraModule.MaxValue = max;
                        paraModule.Label = par.Name;
                        paraModule.InternallyVisible = internally;
                    }

                    CustomNode moduleData = node.Get("ModuleData");
                    if (moduleData != null)
                        module.GetData(moduleData);
                }
                // Runs once every flag and connection is restored, because both decide which
                // parameters are exposed.
                UpdateParameterStates();
                if (mUI != null) mUI.RebuildSynthGraph(inModuleContainer);
                OnUnpacked();
            }
            // Sizes the newly created modules with the last known buffer size; this runs after the
            // sound lock is released.
            ChangeBufferSize(mLastBufferSize);
        }
        /// <summary>
        /// Phase one of loading, called recursively for each module node: it finds or creates the
        /// module, descends into its "Sub" children, restores its GUI rectangle and its input and
        /// output IDs, and queues the node in loadOutputLast for phase two.
        /// </summary>
        void _UnpackDataToAdd(CustomNode file,
            IModuleContainer toContainerModule,
            Dictionary<int, BaseModule> moduleIdMapping,
            Dictionary<KeyValuePair<int, int>, ModuleInput> routeInputId,
            Dictionary<KeyValuePair<int, int>, ModuleOutput> routeOutputId,
            Dictionary<BaseModule, CustomNode> loadOutputLast)
        {
            CustomNode nodeSub = file.Get("Sub");
            IModuleContainer nextContainerModule = null;
            // A node named "Sub" is not a module and is skipped.
            if (!file.Name.Equals("Sub"))
            {
                int moduleId = file.GetPropertyValue<int>("ModuleID");
                string name = file.GetPropertyValue<string>("ModuleName", null);
                BaseModule module = null;
                // These type names refer to modules the manager already owns, so they are reused
                // and not created again; any other name is created through the registry and added
                // to the current container.
                if (file.Name.Equals("MidiInModule"))
                    module = mModuleManager.MidiInput;
                else if (file.Name.Equals("InModule"))
                    module = mModuleManager.AudioInput;
                else if (file.Name.Equals("ModuleManager"))
                    module = mModuleManager;
                else if (file.Name.Equals("OutModule"))
                    module = mModuleManager.Out;
                else
                {
                    module = ModulesRegistration.CreateInstance(file.Name, mModuleManager);
                    toContainerModule.AddSubModule(module);
                }
                if (name != null)
                    module.Name = name;


                // A node with a "Sub" child must belong to a container module; the cast throws if
                // it does not.
                if (nodeSub != null)
                {
                    if (nextContainerModule != null)
                        throw new Exception("Varför finns det två moduler som kontainermodul?");
                    nextContainerModule = (IModuleContainer)module;
                }
                // Registered before the children are unpacked, so nested modules are mapped after
                // their parent.
                moduleIdMapping.Add(moduleId, module);

                if (nodeSub != null)
                {
                    if (nextContainerModule == null)
                        throw new Exception("Varför är nextContainerModule null när nodeSub inte är det?");
                    foreach (CustomNode subNode in nodeSub.Nodes)
                    {
                        _UnpackDataToAdd(subNode,
                            nextContainerModule,
                            moduleIdMapping,
                            routeInputId,
                            routeOutputId, loadOutputLast);
                    }
                }




                int strModuleId = file.GetPropertyValue<int>("ModuleID");
                BaseModule strModule = moduleIdMapping[strModuleId];


                // The stored width and height become the far corner: X 10, Y 20, width 100, height
                // 50 give (10, 20, 110, 70); a missing width or height counts as 1.
                double X = file.GetPropertyValue<double>("X");
                double Y = file.GetPropertyValue<double>("Y");
                double width = file.GetPropertyValue<double>("width", 1);
                double height = file.GetPropertyValue<double>("height", 1);
                strModule.GuiPosition = new Vector4(
                    X,
                    Y,
                    X + width,
                    Y + height);

                CustomNode ins = file.Get("Inputs");
                // Saved IDs are assigned to inputs by position; IDs beyond the module's input
                // count are reported and skipped.
                for (int i = 0; i < ins.Properties.Count; i++)
                {
                    int strInputId = ins.Properties[i].GetValue<int>();
                    if (i >= strModule.Inputs.Count)
                    {
                        AddError("Module input " + strInputId + " do not exist and can not be used.");
                        continue;
                    }
                    strModule.Inputs[i].ID = strInputId;
                    routeInputId.Add(new KeyValuePair<int, int>(strModuleId, strInputId), strModule.Inputs[i]);
                }
                CustomNode outs = file.Get("Outputs");
                for (int i = 0; i < outs.Properties.Count; i++)
                {
                    int strOutputId = outs.Properties[i].GetValue<int>();
                    if (i >= strModule.Outputs.Count)
                    {
                        AddError("Module output " + strOutputId + " do not exist and can not be used.");
                        continue;
                    }
                    strModule.Outputs[i].ID = strOutputId;
                    routeOutputId.Add(new KeyValuePair<int, int>(strModuleId, strOutputId), strModule.Outputs[i]);
                }
                // Stored on the file node itself so phase two can find this module's saved ID; the
                // caller's node is changed by this.
                file.AddProperty("__ModuleID", strModuleId);

                loadOutputLast.Add(strModule, file);
            }
        }

        public void ClearManager()
        {
            mModuleManager.ClearAllModules();
        }
    }
}
