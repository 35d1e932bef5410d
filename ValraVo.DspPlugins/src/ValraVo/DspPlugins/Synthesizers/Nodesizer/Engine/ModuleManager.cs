using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoundEngine3;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;
using SoundEngine3.MIDI.Meta;
using DefaultDspPlugins.Common.Modulizer.Engine.Modules.LowLevel;
using DefaultDspPlugins.Common.Modulizer.Engine.Modules.Waveforms;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Converters;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Waveforms;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    /// <summary>
    /// The root group of a modulizer: it holds the protected modules (MIDI in, audio in for an
    /// effect, out), knows every module of the patch by its id, and processes them each buffer
    /// in the order their connections ask for.
    /// </summary>
    public class ModuleManager : GroupModule
    {
        public enum ModulizerType
        {
            Synthesizer,
            Effect,
            Poly_Midi,
        }

        /// <summary>
        /// Every module type a patch may hold, by its type name: saved patches name their modules
        /// so, and the editor's toolbox lists them.
        /// </summary>
        static ModuleManager()
        {
            ModulesRegistration.RegisterModule<GroupModule>();
            ModulesRegistration.RegisterModule<MidiConverterModule>();
            ModulesRegistration.RegisterModule<PitchSpreadModule>();
            ModulesRegistration.RegisterModule<Voice4Module>();
            ModulesRegistration.RegisterModule<Parameter1Module>();
            ModulesRegistration.RegisterModule<CustomAlgorithmModule>();
            ModulesRegistration.RegisterModule<FlangerModule>();
            ModulesRegistration.RegisterModule<GlideModule>();
            ModulesRegistration.RegisterModule<HighPassModule>();
            ModulesRegistration.RegisterModule<LFOModule>();
            ModulesRegistration.RegisterModule<LowPassModule>();
            ModulesRegistration.RegisterModule<MixModule>();
            ModulesRegistration.RegisterModule<MonoAmpModule>();
            ModulesRegistration.RegisterModule<OscilatorModule>();
            ModulesRegistration.RegisterModule<ResonantModule>();
            ModulesRegistration.RegisterModule<SidechaningModule>();
            ModulesRegistration.RegisterModule<Splitter2Module>();
            ModulesRegistration.RegisterModule<Add4Module>();
            ModulesRegistration.RegisterModule<AddModule>();
            ModulesRegistration.RegisterModule<DivideModule>();
            ModulesRegistration.RegisterModule<ExpModule>();
            ModulesRegistration.RegisterModule<InvertModule>();
            ModulesRegistration.RegisterModule<ModulusModule>();
            ModulesRegistration.RegisterModule<DelayModule>();
            ModulesRegistration.RegisterModule<BasicWaveformsModule>();
            ModulesRegistration.RegisterModule<CustomWaveFormModule>();
        }

        List<BaseModule> mModules = new List<BaseModule>();
        UniqueIdentityManager<BaseModule> mModuleIds = new UniqueIdentityManager<BaseModule>();
        internal readonly UniqueIdentityManager<ParameterProperties> mUniqueParameters;

        public event Action<BaseModule> OnAddedModule;
        public event Action<BaseModule> OnRemovedModule;

        public ModuleManager(SoundEngineContext soundEngine, BaseModulizer dspOwner, ModulizerType type, UniqueIdentityManager<ParameterProperties> uniqueParameters)
            : base(soundEngine)
        {
            DspOwner = dspOwner;
            Type = type;
            mUniqueParameters = uniqueParameters;
            Modules = new ReadOnlyCollection<BaseModule>(mModules);
            SetManager(this);
            // The manager is a module of the saved patch too, so it takes an id of its own.
            mModuleIds.GetNewIdentity(this);

            MidiInput = new MidiInModule(this);
            AddSubModule(MidiInput);
            if (type == ModulizerType.Effect)
            {
                AudioInput = new InModule(this);
                AddSubModule(AudioInput);
            }
            Out = new OutModule(this);
            AddSubModule(Out);
        }

        public BaseModulizer DspOwner { get; private set; }

        public ModulizerType Type { get; private set; }

        /// <summary>
        /// Every module of the patch, those inside groups too, but not the manager itself.
        /// </summary>
        public ReadOnlyCollection<BaseModule> Modules { get; private set; }

        public MidiInModule MidiInput { get; private set; }

        /// <summary>
        /// The audio the effect is given; null in a synthesizer.
        /// </summary>
        internal InModule AudioInput { get; private set; }

        internal OutModule Out { get; private set; }

        /// <summary>
        /// Registers the module (not the modules inside it) and gives it an id.
        /// </summary>
        internal void AddModule(BaseModule module)
        {
            if (mModules.Contains(module))
                throw new Exception("Module already added.");

            mModuleIds.GetNewIdentity(module);
            mModules.Add(module);
            if (OnAddedModule != null)
                OnAddedModule(module);
        }

        internal void RemoveModule(BaseModule module)
        {
            if (!mModules.Remove(module))
                throw new Exception("Module do not exist. Can not remove.");

            mModuleIds.ReleaseIdentity(module);
            if (OnRemovedModule != null)
                OnRemovedModule(module);
        }

        public bool IsProtectedModule(BaseModule module)
        {
            return module != null && (module == MidiInput || module == AudioInput || module == Out);
        }

        /// <summary>
        /// The module with the id; null when there is none.
        /// </summary>
        public BaseModule Find(int id)
        {
            return mModuleIds.Find(id);
        }

        /// <summary>
        /// MIDI for the patch goes in through its MIDI in module.
        /// </summary>
        public override void ProcessEvents(List<MidiMessage> midiMessages)
        {
            MidiInput.ProcessEvents(midiMessages);
        }

        /// <summary>
        /// Processes each module once it has all it reads: first every module is made
        /// unprocessed, then each whose connected inputs are ready runs, until none is left. The
        /// modules of a circular connection run last, in the order they were added.
        /// </summary>
        public void InterateProcess()
        {
            for (int i = 0; i < mModules.Count; i++)
            {
                mModules[i].SetProcessed(false);
            }

            bool progress = true;
            while (progress)
            {
                progress = false;
                for (int i = 0; i < mModules.Count; i++)
                {
                    BaseModule module = mModules[i];
                    if (!module.Processed && module.CompleteInputs())
                    {
                        module.Process();
                        module.SetProcessed(true);
                        progress = true;
                    }
                }
            }

            for (int i = 0; i < mModules.Count; i++)
            {
                BaseModule module = mModules[i];
                if (!module.Processed)
                {
                    module.Process();
                    module.SetProcessed(true);
                }
            }
        }

        /// <summary>
        /// Removes every module but the protected ones, and every connection.
        /// </summary>
        public void ClearAllModules()
        {
            for (int i = SubModules.Count - 1; i >= 0; i--)
            {
                BaseModule module = SubModules[i];
                module.ClearAllConnections();
                if (!IsProtectedModule(module))
                {
                    RemoveSubModule(module);
                    RemoveInnerModules(module);
                }
            }
        }

        void RemoveInnerModules(BaseModule module)
        {
            GroupModule group = module as GroupModule;
            if (group != null)
            {
                foreach (BaseModule inner in group.SubModules)
                {
                    RemoveModule(inner);
                    RemoveInnerModules(inner);
                }
            }
        }

        /// <summary>
        /// The module other than the given one that has the temporary clone id.
        /// </summary>
        internal BaseModule _GetModuleByTemporaryId(long id, BaseModule notModule)
        {
            for (int i = 0; i < mModules.Count; i++)
            {
                BaseModule module = mModules[i];
                if (module != notModule && module.GetTemporaryCloneId() == id)
                    return module;
            }
            return null;
        }
    }
}
