/*
 * Defines the abstract base for every node in a modular synthesizer graph: each module holds lists
 * of inputs and outputs, is linked to others by setting an input's FromOutput, and does its work
 * in the abstract parameterless Process. Per-cycle state sits in a Processed flag that
 * SetProcessed resets, while CompleteInputs and NotCompleteButHasSomeWaitingInputs test whether
 * upstream outputs have filled their buffers. Switchable Audio/Waveform IOs are checked and
 * retyped by walking connections with a shared visited set, so loops in the graph end. Cloning
 * builds a fresh instance through ModulesRegistration and copies parameters and IO settings by
 * index. It then gives the original and clone trees matching temporary IDs, so that links inside
 * the cloned tree are rebuilt onto the clones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using SharpDepend.Datatypes;
using SoundEngine3;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;
using SoundEngine3.MIDI.Meta;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    /// <summary>
    /// Lets a module class supply the name that ModulesRegistration.GetName returns instead of the
    /// type's own name. The attribute is looked up with inheritance, so a subclass without its own
    /// attribute takes its base class's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleDisplayAttribute : Attribute
    {
        public string Display { get; private set; }

        public ModuleDisplayAttribute(string display)
        {
            Display = display;
        }
    }

    public abstract class BaseModule : ParameterizedAudioInstance, IAudioProcessor
    {
        /// <summary>
        /// Sentinel returned by SwitchedType and compared against IO SwitchedType values to mean
        /// that no switched type is set.
        /// </summary>
        public const IOType NO_TYPE = (IOType)(-1);

        BaseModule mParentModule;
        List<ModuleInput> mInputs = new List<ModuleInput>();
        List<ModuleOutput> mOutputs = new List<ModuleOutput>();
        /// <summary>
        /// Packs two flags: bit 0 backs Processed and bit 1 backs _IsRenderInTrackArea.
        /// </summary>
        BitVector8 mBits;
        List<InputModuleParameter> mInputModuleParameters = new List<InputModuleParameter>();
        /// <summary>
        /// Shared by all modules, so every input and output added anywhere gets a distinct ID for
        /// GetInput and GetOutput to search by. The counter is never reset, and IDs are not reused
        /// after removal.
        /// </summary>
        static int mModuleIONextID = 0;

        public Vector4 GuiPosition;

        public string Name { get; set; }

        public int OrderIndex { get; set; }

        public int Checked { get; internal set; }

        public abstract void Process();

        /// <summary>
        /// Read-only views over mInputs and mOutputs, created once in the constructor, so they
        /// reflect later AddInput and RemoveInput calls without being rebuilt.
        /// </summary>
        public ReadOnlyCollection<ModuleInput> Inputs { get; private set; }
        public ReadOnlyCollection<ModuleOutput> Outputs { get; private set; }


        internal bool _IsRenderInTrackArea
        {
            get { return mBits.Value1; }
            set { mBits.Value1 = value; }
        }

        internal bool Processed
        {
            get { return mBits.Value0; }
            private set { mBits.Value0 = value; }
        }

        internal ModuleManager Manager { get; private set; }

        public double LastProcessedTime { get; internal set; }

        public BaseModule ParentModule
        {
            get { return mParentModule; }
            set { mParentModule = value; }
        }

        /// <summary>
        /// Walks up the parent chain and returns true if superGroupOf is an ancestor, setting
        /// lastSuper to the module on the path whose direct parent is superGroupOf. Example: X sits
        /// in group G, which sits in S. X's parent G is not S, so G is asked; G's parent is S, so
        /// lastSuper becomes G and true bubbles up. Passing null matches the first module without a
        /// parent, so lastSuper becomes the topmost ancestor.
        /// </summary>
        public bool IsSuperGroupOf(BaseModule superGroupOf, out BaseModule lastSuper)
        {
            lastSuper = null;
            if (ParentModule == superGroupOf)
            {
                lastSuper = this;
                return true;
            }
            if (ParentModule == null)
                return false;

            if (ParentModule.IsSuperGroupOf(superGroupOf, out lastSuper))
                return true;

            return false;
        }

        /// <summary>
        /// Marks the module as done or pending for the current cycle. Resetting to false also
        /// readies each output for the next pass and runs every input-module parameter.
        /// </summary>
        internal void SetProcessed(bool processed)
        {
            Processed = processed;

            if (!processed)
            {
                for (int i = Outputs.Count - 1; i >= 0; i--)
                {
                    ModuleOutput output = Outputs[i];

                    // Only MIDI outputs are emptied here, both their MIDI and audio buffers;
                    // outputs of other types keep their buffer contents and only get the
                    // Processed() call.
                    if (output.Type == IOType.Midi)
                    {
                        output.MidiBuffer.Clear();
                        output.AudioBuffer.Clear();
                    }

                    output.Processed();
                }

                var par = mInputModuleParameters;

                for (int i = 0; i < par.Count; i++)
                {
                    par[i].Process();
                }
            }
        }

        /// <summary>
        /// True as soon as any input reports a circular connection; a module with no inputs is
        /// never circular.
        /// </summary>
        public bool IsCircularConnected
        {
            get
            {
                foreach (ModuleInput input in Inputs)
                {
                    if (input.IsCircularConnected)
                        return true;
                }
                return false;
            }
        }

        protected BaseModule(SoundEngineContext soundEngine, UniqueIdentityManager<ParameterProperties> uniqueParameters = null)
            : base(soundEngine, uniqueParameters)
        {
            // Name defaults to the registered display name, taken from ModuleDisplayAttribute or
            // else the type name.
            Name = ModulesRegistration.GetName(GetType());

            Inputs = new ReadOnlyCollection<ModuleInput>(mInputs);
            Outputs = new ReadOnlyCollection<ModuleOutput>(mOutputs);
        }

        public BaseModule(ModuleManager manager)
            : this(manager.SoundEngineContext, manager.mUniqueParameters)
        {
            Manager = manager;
        }

        protected internal void SetManager(ModuleManager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Returns the first SwitchedType that is not the sentinel, checking inputs before outputs,
        /// or NO_TYPE if nothing has been switched.
        /// </summary>
        public IOType SwitchedType 
        {
            get
            {
                foreach (ModuleInput input in mInputs)
                {
                    if (input.SwitchedType != NO_TYPE)
                        return input.SwitchedType;
                }

                foreach (ModuleOutput output in mOutputs)
                {
                    if (output.SwitchedType != NO_TYPE)
                        return output.SwitchedType;
                }

                return NO_TYPE;
            }
        }         

        /// <summary>
        /// Retypes this module's IOs and those of every module reachable through AudioOrWaveform
        /// links. The shared set stops the walk from revisiting an IO when the connections form a
        /// loop.
        /// </summary>
        internal void ResetupSwitchableInputAndOutputs(IOType type)
        {
            HashSet<ModuleIO> processed = new HashSet<ModuleIO>();

            ResetupSwitchableInputAndOutputs(processed, type);
        }

        void ResetupSwitchableInputAndOutputs(HashSet<ModuleIO> processed, IOType type)
        {
            // Only Audio, Waveform and AudioOrWaveform are handled; any other type falls out of
            // the switch and changes nothing.
            switch (type)
            {
                case IOType.Audio:
                case IOType.Waveform:
                case IOType.AudioOrWaveform:
                    foreach (ModuleInput input in mInputs)
                    {
                        if (processed.Contains(input) == false)
                        {
                            processed.Add(input);
                            input.ResetupSwitchable(type);

                            // The walk crosses upstream only when the feeding output is itself
                            // switchable; the module behind a fixed-type source is not visited.
                            if (input.IsConnected && input.FromOutput.Type == IOType.AudioOrWaveform)
                            {
                                input.FromOutput.Module.ResetupSwitchableInputAndOutputs(processed, type);
                            }
                        }
                    }

                    foreach (ModuleOutput output in mOutputs)
                    {
                        if (processed.Contains(output) == false)
                        {
                            processed.Add(output);
                            output.ResetupSwitchable(type);

                            // Downstream, each connected input that is switchable leads the walk
                            // into its owning module.
                            foreach (ModuleInput outputInput in output.ConnectedInputs)
                            {
                                if (outputInput.Type == IOType.AudioOrWaveform)
                                {
                                    outputInput.Module.ResetupSwitchableInputAndOutputs(processed, type);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        internal bool IsConnectedToNonSwitchable
        {
            get { return _IsConnectedToNonSwitchable(new HashSet<ModuleIO>()); }
        }

        /// <summary>
        /// Shares one visited set across the whole walk, so each IO is tested at most once even in
        /// a looped graph.
        /// </summary>
        bool _IsConnectedToNonSwitchable(HashSet<ModuleIO> inputOutputs)
        {
            foreach (ModuleInput input in mInputs)
            {
                if (input.IsConnected && inputOutputs.Contains(input) == false)
                {
                    inputOutputs.Add(input);

                    // A fixed-type source ends the search at once with true; a switchable one
                    // continues into its module.
                    if (input.FromOutput.Type != IOType.AudioOrWaveform)
                        return true;

                    if (input.FromOutput.Module._IsConnectedToNonSwitchable(inputOutputs))
                        return true;
                }
            }

            foreach (ModuleOutput output in mOutputs)
            {
                if (output.IsConnected && inputOutputs.Contains(output) == false)
                {
                    inputOutputs.Add(output);

                    foreach (ModuleInput input in output.ConnectedInputs)
                    {
                        if (input.Type != IOType.AudioOrWaveform)
                            return true;

                        if (input.Module._IsConnectedToNonSwitchable(inputOutputs))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Registers an input-module parameter as both an input and a parameter, and keeps it in
        /// mInputModuleParameters so that SetProcessed runs it on each reset. Throws if the
        /// parameter or its internal input is null.
        /// </summary>
        protected void AddModuleParameter(InputModuleParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (parameter.InternalInputModule == null)
                throw new ArgumentNullException("InternalInputModule");

            AddInput(parameter.InternalInputModule);
            AddParameter(parameter);
            
            mInputModuleParameters.Add(parameter);
        }

        /// <summary>
        /// Undoes AddModuleParameter. RemoveInput disconnects the internal input and throws if it
        /// was never added.
        /// </summary>
        protected void RemoveModuleParameter(InputModuleParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (parameter.InternalInputModule == null)
                throw new ArgumentNullException("InternalInputModule");

            RemoveInput(parameter.InternalInputModule);
            RemoveParameter(parameter);

            mInputModuleParameters.Remove(parameter);
        }

        /// <summary>
        /// Throws on a repeat add; otherwise stamps the input with the next global ID before
        /// storing it.
        /// </summary>
        protected void AddInput(ModuleInput input)
        {
            if (mInputs.Contains(input))
                throw new Exception("Input already exist.");

            input.ID = mModuleIONextID++;
            mInputs.Add(input);
        }

        /// <summary>
        /// Removing an input also disconnects it from its source by clearing FromOutput.
        /// </summary>
        protected void RemoveInput(ModuleInput input)
        {
            if (!mInputs.Contains(input))
                throw new Exception("Input do not exist.");

            mInputs.Remove(input);

            input.FromOutput = null;
        }

        protected void AddOutput(ModuleOutput output)
        {
            if (mOutputs.Contains(output))
                throw new Exception("Output already exist.");

            output.ID = mModuleIONextID++;
            mOutputs.Add(output);
        }

        protected void RemoveOutput(ModuleOutput output)
        {
            if (!mOutputs.Contains(output))
                throw new Exception("Output do not exist.");

            mOutputs.Remove(output);

            // Walks from the end so the loop stays correct if clearing FromOutput removes that
            // input from ConnectedInputs.
            for (int i = output.ConnectedInputs.Count - 1; i >= 0; i--)
            {
                output.ConnectedInputs[i].FromOutput = null;
            }
        }

        public virtual void ChangeBufferSize(int bufferSize)
        {
        }

        public virtual void OnStoped()
        {

        }

        public virtual void BufferSizeChanged(int bufferSize)
        { }

        public virtual void ChangeSampleRate(double sampleRate)
        {
        }

        public virtual void ChangeInputChannels(int channels)
        {

        }

        public virtual void ChangeOutputChannels(int channels)
        {
        }

		/// <summary>
		/// Modules do not run through the buffer-based processor interface: both explicit members
		/// throw, and the abstract Process is the entry point.
		/// </summary>
		void IAudioProcessor.Process(BaseAudioBuffer input, BaseAudioBuffer output) {
			throw new NotSupportedException();
		}

		void IAudioProcessor.Process(BaseAudioBuffer buffer) {
			throw new NotSupportedException();
		}

        /// <summary>
        /// Linear search by the global IO ID; returns null when no input of this module has it.
        /// </summary>
        public ModuleInput GetInput(int byID)
        {
            foreach (ModuleInput input in mInputs)
            {
                if (input.ID == byID)
                {
                    return input;
                }
            }

            return null;
        }

        public ModuleOutput GetOutput(int byID)
        {
            foreach (ModuleOutput output in mOutputs)
            {
                if (output.ID == byID)
                {
                    return output;
                }
            }

            return null;
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
            throw new NotSupportedException("ProcessEvents(...) is not supported.");
        }

        /// <summary>
        /// -1 means the module is not part of a clone pairing. GenerateTemporaryIDs gives an
        /// original and its clone the same value from the shared counter, and ClearAllTemporaryIDs
        /// puts -1 back.
        /// </summary>
        long mTemporaryCloneId = -1;
        static long mTemporaryCloneIdNext = 0;

        internal long GetTemporaryCloneId()
        {
            return mTemporaryCloneId;
        }

        /// <summary>
        /// Clones this module, or a group's whole subtree, into manager, then rewires the copy's
        /// inputs to mirror the original's connections.
        /// </summary>
        public BaseModule Clone(ModuleManager manager)
        {
            BaseModule instance = Clone(manager, 0);
            instance.ImitateConnection(manager, this);
            return instance;
        }

        BaseModule Clone(ModuleManager manager, int deep)
        {
            // Needs a constructor taking ModuleManager. The new instance starts with default
            // parameters, inputs and outputs, which the index-matched copies below overwrite.
            BaseModule instance = ModulesRegistration.CreateInstance(GetType(), manager);
            instance.Name = Name;

            instance.GuiPosition = GuiPosition;
            // The copy refers to the original's parent object rather than to a clone of it.
            instance.ParentModule = ParentModule;

            if (this is GroupModule)
            {
                foreach (BaseModule subModule in (this as GroupModule).SubModules)
                {
                    BaseModule subClone = subModule.Clone(manager, deep);
                    (instance as GroupModule).AddSubModule(subClone);
                }
            }
            
            // Parameters, inputs and outputs are matched by position, which assumes the fresh
            // instance declares them in the same order as the original.
            for (int i = 0; i < Parameters.Count; i++)
            {
                ParameterProperties parameter1 = Parameters[i];
                ParameterProperties parameter2 = instance.Parameters[i];

                if (parameter2 is ModuleParameter)
                {
                    (parameter2 as ModuleParameter).InternallyVisible = (parameter1 as ModuleParameter).InternallyVisible;
                }
                if (parameter2 is InputModuleParameter)
                {
                    (parameter2 as InputModuleParameter).OnBufferSizeChanged(SoundEngineContext.BufferSize);
                }

                // Min and max are copied before RawValue, so the raw value is applied while the
                // original's range is already in place.
                parameter2.MinValue = parameter1.MinValue;
                parameter2.MaxValue = parameter1.MaxValue;
                parameter2.RawValue = parameter1.RawValue;
                parameter2.Label = parameter1.Label;
            }

            for (int i = 0; i < Inputs.Count; i++)
            {
                instance.Inputs[i].InternallyVisible = Inputs[i].InternallyVisible;
                instance.Inputs[i].SwitchedType = Inputs[i].SwitchedType;
            }

            for (int i = 0; i < Outputs.Count; i++)
            {
                instance.Outputs[i].InternallyVisible = Outputs[i].InternallyVisible;
                instance.Outputs[i].SwitchedType = Outputs[i].SwitchedType;
            }

            // Subclass-specific state travels through a temporary node that is passed first to the
            // original's SetData and then to the clone's GetData. The base implementations of both
            // do nothing.
            SharpDepend.Storage.CustomNode node = new SharpDepend.Storage.CustomNode();
            SetData(node);
            instance.GetData(node);

            deep++;

            return instance;
        }

        /// <summary>
        /// Expects this module to be a fresh clone of module. Gives both trees matching temporary
        /// IDs and copies module's connections onto this one. It then clears the IDs on both, so
        /// later clones start again from -1.
        /// </summary>
        public void ImitateConnection(ModuleManager manager, BaseModule module)
        {
            GenerateTemporaryIDs(module, this);
            _ImitateConnection(manager, module);

            ClearAllTemporaryIDs();
            module.ClearAllTemporaryIDs();
        }

        public virtual void SetData(SharpDepend.Storage.CustomNode data)
        { }

        public virtual void GetData(SharpDepend.Storage.CustomNode data)
        { }

        /// <summary>
        /// Requires the same type and, for groups, submodules in the same order, because originals
        /// and clones are paired by index.
        /// </summary>
        void _ImitateConnection(ModuleManager manager, BaseModule module)
        {
            if (module == null)
                throw new ArgumentNullException("module");
            if (this == module)
                throw new Exception("Can not imitate connection with the same module.");
            if (GetType() != module.GetType())
                throw new Exception("Can not imitate connection with a module that is another type.");

            if (this is ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule)
            {
                ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule groupClone = this as ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule;

                for (int i = 0; i < groupClone.SubModules.Count; i++)
                {
                    BaseModule clone = groupClone.SubModules[i];
                    BaseModule reference = (module as GroupModule).SubModules[i];

                    clone._ImitateConnection(manager, reference);
                }
            }

            // For each connected input of the reference, the source output's index in its module
            // is found, so the same slot can be picked on a clone.
            for (int i = 0; i < module.Inputs.Count; i++)
            {
                ModuleInput moduleInput = module.Inputs[i];
                ModuleInput clonesInput = Inputs[i];

                if (moduleInput.IsConnected)
                {
                    ModuleOutput moduleOutput = moduleInput.FromOutput;
                    BaseModule moduleToFind = moduleOutput.Module;

                    int index = moduleToFind.Outputs.IndexOf(moduleOutput);

                    // A source without a temporary ID lies outside the cloned tree, so the clone
                    // keeps reading that same external output. Example: cloning a group that holds
                    // A→B, with an outside C feeding A, connects A' to C's output directly and
                    // connects B' to the matching output of A'.
                    if (moduleToFind.mTemporaryCloneId == -1)
                    {
                        clonesInput.FromOutput = moduleInput.FromOutput;
                    }
                    else
                    {
                        // Looks up the module that shares moduleToFind's temporary ID. The result
                        // must be its clone; getting moduleToFind itself back throws.
                        BaseModule clone = manager._GetModuleByTemporaryId(moduleToFind.mTemporaryCloneId, moduleToFind);

                        if (clone == moduleToFind)
                            throw new Exception();

                        clonesInput.FromOutput = clone.Outputs[index];
                    }
                }
            }
        }

        /// <summary>
        /// Stamps module1 and module2 with one new shared ID, then recurses through group
        /// submodules pairwise by index. As a result, every module in the original tree carries the
        /// same ID as its counterpart in the clone.
        /// </summary>
        static void GenerateTemporaryIDs(BaseModule module1, BaseModule module2)
        {
            if (module1 == null)
                throw new ArgumentNullException("module1");
            if (module2 == null)
                throw new ArgumentNullException("module2");
            if (module1 == module2)
                throw new Exception("Can not generate temporary id with the same module.");
            if (module1.GetType() != module2.GetType())
                throw new Exception("Can not generate temporary id with a module that is another type.");

            module2.mTemporaryCloneId = module1.mTemporaryCloneId = mTemporaryCloneIdNext++;

            if (module1 is ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule)
            {
                ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule reference = module1 as ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule;
                ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule clone = module2 as ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule;

                for (int i = 0; i < reference.SubModules.Count; i++)
                {
                    BaseModule reference2 = reference.SubModules[i];
                    BaseModule clone2 = clone.SubModules[i];

                    GenerateTemporaryIDs(reference2, clone2);
                }
            }

        }

        /// <summary>
        /// Checks whether this module's switchable connections can take type without a clash;
        /// throws for any type other than Audio, Waveform or AudioOrWaveform.
        /// </summary>
        public bool CanSwitchType(IOType type)
        {
            return CanSwitchType(new HashSet<ModuleIO>(), type);
        }

        bool CanSwitchType(HashSet<ModuleIO> fromIOs, IOType type)
        {
            switch (type)
            {
                case IOType.Audio:
                case IOType.Waveform:
                case IOType.AudioOrWaveform:
                    break;
                default:
                    throw new Exception("Only type of Audio and Waveform can be switched");
            }

            foreach (ModuleInput input in mInputs)
            {
                if (fromIOs.Contains(input) == false)
                {
                    fromIOs.Add(input);

                    if (!ModuleInputOutputCanBeSwitched(fromIOs, input, type))
                    {
                        return false;
                    }
                }
            }

            foreach (ModuleOutput output in mOutputs)
            {
                if (fromIOs.Contains(output) == false)
                {
                    fromIOs.Add(output);

                    if (!ModuleInputOutputCanBeSwitched(fromIOs, output, type))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A fixed-type IO passes only if its ActualType already equals type. An unconnected
        /// switchable IO always passes. A connected one passes only if its SwitchedType is type or
        /// still AudioOrWaveform, and its owning module is then checked with the shared visited
        /// set.
        /// </summary>
        bool ModuleInputOutputCanBeSwitched(HashSet<ModuleIO> fromIOs, ModuleIO inputOutput, IOType type)
        {
            if (type == IOType.Midi)
                throw new Exception("Type of Midi is not supported.");

            if (inputOutput.Type == IOType.AudioOrWaveform)
            {
                if (inputOutput.IsConnected)
                {
                    if (type == inputOutput.SwitchedType || inputOutput.SwitchedType == IOType.AudioOrWaveform)
                    {
                        if (!inputOutput.Module.CanSwitchType(fromIOs, type))
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (inputOutput.ActualType != type)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the temporary ID on this module and, for a group, on every submodule beneath it.
        /// </summary>
        void ClearAllTemporaryIDs()
        {
            if (this is ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule)
            {
                ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule group = this as ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule;

                foreach (BaseModule module in group.SubModules)
                {
                    module.ClearAllTemporaryIDs();
                }
            }

            mTemporaryCloneId = -1;
        }

        /// <summary>
        /// Disconnects every input and output, recursing first into a group's submodules so that
        /// internal links are cleared too.
        /// </summary>
        public void ClearAllConnections()
        {
            if (this is ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule)
            {
                ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule group = this as ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container.GroupModule;

                foreach (BaseModule module in group.SubModules)
                {
                    module.ClearAllConnections();
                }
            }

            foreach (ModuleInput input in Inputs)
            {
                input.FromOutput = null;
            }

            foreach (ModuleOutput output in Outputs)
            {
                output.DisconnectAllInputs();
            }
        }

        /// <summary>
        /// Leaves this module's own inputs alone and only detaches each downstream input. Iterates
        /// backwards because RemoveInput may shrink ConnectedInputs during the loop.
        /// </summary>
        public void ClearConnectedOutputs()
        {
            for (int i = Outputs.Count - 1; i >= 0; i--)
            {
                for (int j = Outputs[i].ConnectedInputs.Count - 1; j >= 0; j--)
                {
                    Outputs[i].RemoveInput(Outputs[i].ConnectedInputs[j]);
                }
            }
        }

        public void ClearConnectedInputs()
        {
            for (int i = Inputs.Count - 1; i >= 0; i--)
            {
                Inputs[i].FromOutput = null;
            }
        }

        /// <summary>
        /// Determines the state of connected inputs are ready to read for processing. Returns false if more inputs
        /// are connected but not completed. Return true if module has no inputs connected or all connected inputs,
        /// are ready to read. Running this method every time in process loop decrease performance sligthly in most
        /// cases.
        /// </summary>
        public bool CompleteInputs()
        {
            // Early exits cover a module with no inputs or with none connected; otherwise the
            // first connected input whose source buffer is not ready makes the result false.
            if (Inputs.Count == 0)
                return true;

            if (ConnectedInputCount() == 0)
                return true;

            bool ready = true;

            for (int k = 0; k < mInputs.Count; k++)
            {
                ModuleInput input = mInputs[k];

                if (input.IsConnected)
                {
                    if (!input.FromOutput.ReadyBuffer)
                    {
                        ready = false;
                        break;
                    }
                }
            }

            if (ready)
                return true;

            return false;
        }

        /// <summary>
        /// Resizes every output buffer, lets the subclass react through ChangeBufferSize, then
        /// tells input-module parameters the new size.
        /// </summary>
        internal void SetBufferSize(int bufferSize)
        {
            foreach (ModuleOutput output in mOutputs)
            {
                output.SetBufferSize(bufferSize);
            }

            ChangeBufferSize(bufferSize);

            foreach (var p in base.Parameters)
            {
                if (p is InputModuleParameter)
                    (p as InputModuleParameter).OnBufferSizeChanged(bufferSize);
                // Assigning RawValue to itself makes its setter run again for every parameter
                // after the resize.
                p.RawValue = p.RawValue;
            }
        }

        /// <summary>
        /// Unlike SetBufferSize, this runs only the BufferSizeChanged hook and touches no buffers.
        /// </summary>
        internal void SetBufferSizeChanged(int bufferSize)
        {
            BufferSizeChanged(bufferSize);
        }

        /// <summary>
        /// True only when some, but not all, connected inputs are ready. Example: with 3 connected
        /// inputs and 1 ready, it returns true. With 0 ready, it returns false. With all 3 ready,
        /// CompleteInputs is true, so the result is false.
        /// </summary>
        public bool NotCompleteButHasSomeWaitingInputs()
        {
            {
                if (!CompleteInputs())
                {
                    int totalInputs = ConnectedInputCount();
                    int readyInputs = 0;

                    for (int k = 0; k < mInputs.Count; k++)
                    {
                        ModuleInput input = mInputs[k];

                        if (input.IsConnected)
                        {
                            if (input.FromOutput.ReadyBuffer)
                                readyInputs++;
                        }
                    }

                    if (readyInputs == 0)
                        return false;

                    if (readyInputs != totalInputs)
                        return true;
                }
            }

            return false;
        }

        public int ConnectedInputCount()
        {
            int result = 0;
            for (int i = Inputs.Count - 1; i >= 0; i--)
            {
                if (Inputs[i].IsConnected)
                    result++;
            }

            return result;
        }

        public int ConnectedOutputCount()
        {
            int result = 0;

            for (int i = Outputs.Count - 1; i >= 0; i--)
            {
                if (Outputs[i].IsConnected)
                    result++;
            }

            return result;
        }

        public override string ToString()
        {
            return "ID: " + ID + " Module: " + Name;
        }

        /// <summary>
        /// Clamps value into [min, max]. Max is tested first, so if min exceeds max the call can
        /// return max: Limit(5, 10, 3) gives 3 because 5 &gt; 3.
        /// </summary>
        protected static void Limit(ref double value, double min, double max)
        {
            value = value > max ? max : (value < min ? min : value);
        }

        /// <summary>
        /// Values strictly between -100000 and 100000 are left unchanged, and larger magnitudes,
        /// infinities included, are clamped to ±100000. NaN fails both comparisons of the first
        /// test and becomes 0. Exactly ±100000 passes through unchanged.
        /// </summary>
        public static void SafeValue(ref double value)
        {
            if (value < 100000 && value > -100000)
            return;

            if (double.IsNaN(value))
            {
                value = 0.0;
                return;
            }

            if (value > 100000)
            {
                value = 100000;
                return;
            }

            if (value < -100000)
            {
                value = -100000;
                return;
            }
        }

        /// <summary>
        /// True for a module that is not protected and whose parent has no parent of its own, that
        /// is, a direct child of the top of the tree.
        /// </summary>
        internal bool IsTopModule()
        {
            if (Manager.IsProtectedModule(this))
                return false;

            if (ParentModule != null && ParentModule.ParentModule == null)
                return true;

            return false;
        }

        /// <summary>
        /// Compares against the manager, so this holds only for the ModuleManager instance itself
        /// at the top of the tree.
        /// </summary>
        internal bool IsRootModule()
        {
            return this == Manager;
        }
    }
}
