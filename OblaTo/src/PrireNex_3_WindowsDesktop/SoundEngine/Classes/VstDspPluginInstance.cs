/*
 * Wraps a native VST plugin, loaded through the VST.NET host interop, as a BaseDspPluginInstance
 * of the sound engine. The constructor sets up pools and calls Initialize, which opens the plugin,
 * mirrors its programs and parameters into base-class objects, creates an internal output buffer
 * for synthesizers and switches the plugin on. ChangeBufferSize builds two-channel VST buffers, in
 * 32- or 64-bit form as chosen by the plugin's double-replacing flag, and sends block size, sample
 * rate and precision to the plugin. Process and OnProcessOutput move samples between engine
 * buffers and these VST buffers around ProcessReplacing, and OnProcessEvents turns MIDI messages
 * into VST events.
 */
namespace PrireNex_3_WindowsDesktop.SoundEngine.Classes
{
    using Jacobi.Vst.Core;
    using Jacobi.Vst.Interop.Host;
    using SoundEngine3.AudioProcessing;
    using SoundEngine3.Debug;
    using SoundEngine3.DspPlugins;
    using SoundEngine3.DspPlugins.Meta;
    using SoundEngine3.MIDI.Meta;
    using System;
    using System.Collections.Generic;
    using ValraVo;

    internal sealed class VstDspPluginInstance : BaseDspPluginInstance
    {
        /// <summary>
        /// Null until CreateNativeDspPluginContext opens the plugin and null again after Dispose,
        /// while many members dereference it without a check.
        /// </summary>
        private VstPluginContext mVstPlugin = null;
        /// <summary>
        /// Host-side callback object handed to the plugin, and a non-null value also marks that the
        /// native context was already created.
        /// </summary>
        private HostCommandStub mHostCmdStub = null;

        /// <summary>
        /// Used only by StartProcessOnce, while Process and StopProcess call the plugin's
        /// StartProcess and StopProcess without reading or changing it.
        /// </summary>
        private bool                    mProcessStarted = false;
        /// <summary>
        /// Stays false while programs and parameters are being built, so parameter-change callbacks
        /// from the plugin during that time are ignored.
        /// </summary>
        private bool                    mProgramsAndParametersIsInitialized = false;

        private IValraVoApplication mApplication = null;

        /// <summary>
        /// Set when the plugin reports CanDoubleReplacing, and it picks which set of managers and
        /// arrays the processing paths use.
        /// </summary>
        private bool mDoublePrecision = false;

        /// <summary>
        /// The managers own the audio memory, and the arrays below hold their per-channel buffers
        /// in enumeration order so ProcessReplacing can take them directly.
        /// </summary>
        private VstAudioBufferManager           mInput_manager = null;
        private VstAudioBufferManager           mOutput_manager = null;
        private VstAudioBuffer[]                mInput_buffers = null;
        private VstAudioBuffer[]                mOutput_buffers = null;
        private VstAudioPrecisionBufferManager  mInput_manager64 = null;
        private VstAudioPrecisionBufferManager  mOutput_manager64 = null;
        private VstAudioPrecisionBuffer[]       mInput_buffers64 = null;
        private VstAudioPrecisionBuffer[]       mOutput_buffers64 = null;

        /// <summary>
        /// Created only for synthesizers, and OnProcessOutput fills and returns this same instance
        /// on every call.
        /// </summary>
        private BaseAudioBuffer                 m_internal_output = null;
        private bool                            m_internal_output_enabled = false;

        /// <summary>
        /// Reset at the start of each OnProcessEvents call and used to hand out the byte arrays of
        /// the MIDI events.
        /// </summary>
        private SoundEngine3.DataTypes.ArrayPool<byte>          mBytesPool = null;
        private SoundEngine3.DataTypes.ArrayPool<VstEvent>      mVstEventsPool = null;

        private int                             mBufferSize;
        private int                             mOutputChannels;
        /// <summary>
        /// Used until ChangeSampleRate runs, and ChangeBufferSize also sends the current value to
        /// the plugin.
        /// </summary>
        private float                           mSampleRate = 44100.0f;

        public VstPluginContext VstPlugin
        {
            get
            {
                return mVstPlugin;
            }
        }

        public override Version Version
        {
            get
            {
                // The vendor version becomes the major part with a minor part of 0, so a vendor
                // version of 1200 gives Version 1200.0.
                return new Version(mVstPlugin.PluginCommandStub.GetVendorVersion(), 0);
            }
        }

        public override string PluginInfo
        {
            get
            {
                return mVstPlugin.PluginCommandStub.GetVendorString();
            }
        }

        public VstDspPluginInstance( IValraVoApplication application,
                                     DspPluginInfo vstPlugin )
            : base( application.Core.SoundEngine.SoundEngineContext,
                    vstPlugin )
        {
            if ( vstPlugin == null ) { throw new ArgumentNullException( "vstPlugin" ); }

            mApplication = application;

            // When the pool needs a new array, the created handler allocates one of the requested
            // size, while both cleanup handlers do nothing.
            mBytesPool = new SoundEngine3.DataTypes.ArrayPool<byte>();
            mBytesPool.OnObjectCleanUp += new SoundEngine3.DataTypes.EventOnObjectCleanUp<byte[]>( mBytesPool_OnObjectCleanUp );
            mBytesPool.OnObjectCreated += new SoundEngine3.DataTypes.EventOnObjectsCreated<byte[]>( mBytesPool_OnObjectCreated );

            mVstEventsPool = new SoundEngine3.DataTypes.ArrayPool<VstEvent>();
            mVstEventsPool.OnObjectCleanUp += new SoundEngine3.DataTypes.EventOnObjectCleanUp<VstEvent[]>( mVstEventsPool_OnObjectCleanUp );

            base.SupportAudioProcessing = true;

            // The whole native setup runs during construction, so a failure to load or open the
            // plugin surfaces as an exception from the constructor.
            this.Initialize();
        }

        public void Initialize()
        {
            // Must come first, because program and parameter setup read mVstPlugin, which this
            // call assigns.
            this.CreateNativeDspPluginContext();
            this.InitializePrograms();
            this.InitializeParameters();

            // Set only after both lists are complete, which lets mHostCmdStub_OnParameterChanged
            // index into Parameters safely.
            mProgramsAndParametersIsInitialized = true;

            if ( base.DspPlugin.DspType == SoundEngine3.DspPlugins.DspType.Synthesizer )
            {
                // Synthesizers get an internal output buffer so OnProcessOutput can produce a
                // block without an engine-supplied output.
                this.CreateProcessOutputAvailable();
            }

            // Sizes the internal output from whatever mBufferSize and mOutputChannels hold at this
            // point, and does nothing for non-synthesizers.
            this.ReCreateBuffer();

            // Switches the plugin on once setup is done, and Dispose switches it off again.
            mVstPlugin.PluginCommandStub.MainsChanged( true );
        }

        void mBytesPool_OnObjectCreated( ref byte[] objectToCleanUp,
            int size )
        {
            objectToCleanUp = new byte[ size ];
        }

        void mVstEventsPool_OnObjectCleanUp( VstEvent[] objectToCleanUp )
        {
        }

        void mBytesPool_OnObjectCleanUp( byte[] objectToCleanUp )
        {
        }

        private void StartProcessOnce()
        {
            // Only the first call reaches the plugin, and since this class never clears the flag,
            // later calls do nothing.
            if ( !mProcessStarted )
            {
                mVstPlugin.PluginCommandStub.StartProcess();
                mProcessStarted = true;
            }
        }

        private void StopProcess()
        {
            mVstPlugin.PluginCommandStub.StopProcess();
        }

        private void InitializePrograms()
        {
            int count = mVstPlugin.PluginInfo.ProgramCount;
            for ( int i = 0; i < count; ++i )
            {
                string programName = mVstPlugin.PluginCommandStub.GetProgramNameIndexed( i );

                // Each program gets a mapper whose selection delegate calls SetProgram with the
                // captured index, so index i must match the plugin's own program numbering.
                Program program = new ProgramMapper<Jacobi.Vst.Core.Host.IVstPluginCommandStub>( mVstPlugin.PluginCommandStub,
                                                                                                 programName,
                                                                                                 i,
                                                                                                 delegate( Jacobi.Vst.Core.Host.IVstPluginCommandStub native,
                                                                                                    int index )
                                                                                                 {
                                                                                                     native.SetProgram( index );
                                                                                                 } ) as Program;
                base.AddProgram( program );
            }
        }

        private void InitializeParameters()
        {
            int count = mVstPlugin.PluginInfo.ParameterCount;
            // For each plugin index the current display text, unit label and name are read before
            // the optional extended properties.
            for ( int i = 0; i < count; ++i )
            {
                string parameterDisplay = mVstPlugin.PluginCommandStub.GetParameterDisplay( i );
                string label = mVstPlugin.PluginCommandStub.GetParameterLabel( i );
                string name = mVstPlugin.PluginCommandStub.GetParameterName( i );
                VstParameterProperties properties = mVstPlugin.PluginCommandStub.GetParameterProperties( i );
                // Without extended properties only the name and display text are known, so the
                // name serves as both the long and the short label.
                if ( properties == null )
                {
                    SoundEngine3.DspPlugins.Meta.ParameterGetValue<Jacobi.Vst.Core.Host.IVstPluginCommandStub> parameterGetValue = ( native, index ) =>
                    {
                        double value = native.GetParameter( index );
                        return value;
                    };

                    SoundEngine3.DspPlugins.Meta.ParameterSetValue<Jacobi.Vst.Core.Host.IVstPluginCommandStub> parameterSetValue = ( native, sender, index, value ) =>
                    {
                        // Engine values are doubles but the plugin takes floats, so values are
                        // narrowed, and Display is then refreshed from the plugin's own text for
                        // the new value.
                        native.SetParameter( index, (float)value );
                        sender.Display = native.GetParameterDisplay( index );
                    };

                    SoundEngine3.DspPlugins.Meta.ParameterProperties parameter = new ParameterPropertiesMapper<Jacobi.Vst.Core.Host.IVstPluginCommandStub>( this,
                                                                                                                                                            mVstPlugin.PluginCommandStub,
                                                                                                                                                            parameterGetValue,
                                                                                                                                                            parameterSetValue );
                    ( (SoundEngine3.Internal.IUniqueIdentity)parameter ).SetId( i );
                    parameter.Label = name;
                    parameter.ShortLabel = name;
                    parameter.Display = parameterDisplay;
                    base.AddParameter( parameter );
                }
                else
                {
                    // The getter and setter match the other branch, and only the metadata copied
                    // below differs.
                    SoundEngine3.DspPlugins.Meta.ParameterGetValue<Jacobi.Vst.Core.Host.IVstPluginCommandStub> parameterGetValue = ( native, index ) =>
                    {
                        double value = native.GetParameter( index );
                        return value;
                    };

                    SoundEngine3.DspPlugins.Meta.ParameterSetValue<Jacobi.Vst.Core.Host.IVstPluginCommandStub> parameterSetValue = ( native, sender, index, value ) =>
                    {
                        native.SetParameter( index, (float)value );
                        sender.Display = native.GetParameterDisplay( index );
                    };

                    SoundEngine3.DspPlugins.Meta.ParameterProperties mapper = new ParameterPropertiesMapper<Jacobi.Vst.Core.Host.IVstPluginCommandStub>( this,
                                                                                                                                                         mVstPlugin.PluginCommandStub,
                                                                                                                                                         parameterGetValue,
                                                                                                                                                         parameterSetValue );

                    ( (SoundEngine3.Internal.IUniqueIdentity)mapper ).SetId( i );
                    mapper.Category = properties.Category;
                    mapper.CategoryLabel = properties.CategoryLabel;
                    mapper.DisplayIndex = properties.DisplayIndex;
                    mapper.Flags = (ParameterPropertiesFlags)properties.Flags;
                    mapper.Label = properties.Label;
                    mapper.LargeStepFloat = properties.LargeStepFloat;
                    mapper.LargeStepInteger = properties.LargeStepInteger;
                    // The range is taken from the plugin's integer minimum and maximum.
                    mapper.MaxValue = properties.MaxInteger;
                    mapper.MinValue = properties.MinInteger;
                    mapper.ParameterCountInCategory = properties.ParameterCountInCategory;
                    mapper.ShortLabel = properties.ShortLabel;
                    mapper.SmallStepFloat = properties.SmallStepFloat;
                    mapper.StepFloat = properties.StepFloat;
                    mapper.StepInteger = properties.StepInteger;
                    mapper.Display = parameterDisplay;

                    base.AddParameter( mapper );
                }
            }
        }

        public override void ChangeBufferSize( int bufferSize )
        {
            // Passing the same size again does nothing, so buffers and plugin settings are rebuilt
            // only when the size really changes.
            if ( mBufferSize != bufferSize )
            {
                mBufferSize = bufferSize;

                // The previous 32-bit managers are released before new ones take their place.
                if ( mInput_manager != null )
                {
                    mInput_manager.Dispose();
                }
                if ( mOutput_manager != null )
                {
                    mOutput_manager.Dispose();
                }

                if ( m_internal_output_enabled == true )
                {
                    // The synthesizer output buffer's channels are resized in place.
                    foreach ( Channel channel in m_internal_output.Channels )
                    {
                        channel.SetBufferSize( bufferSize );
                    }
                }

                // The VST buffers are built with two channels here, whatever mOutputChannels
                // holds.
                int channels = 2;

                if ( mDoublePrecision == true )
                {
                    mInput_manager64 = new VstAudioPrecisionBufferManager( channels, bufferSize );
                    mOutput_manager64 = new VstAudioPrecisionBufferManager( channels, bufferSize );
                    // j starts at -1 so the pre-increment stores the first buffer at index 0, and
                    // with two channels the buffers land at 0 and 1.
                    int j = -1;
                    mInput_buffers64 = new VstAudioPrecisionBuffer[ channels ];
                    IEnumerator<VstAudioPrecisionBuffer> enumerator = mInput_manager64.GetEnumerator();
                    while ( enumerator.MoveNext() )
                    {
                        mInput_buffers64[ ++j ] = enumerator.Current;
                    }
                    j = -1;
                    mOutput_buffers64 = new VstAudioPrecisionBuffer[ channels ];
                    enumerator = mOutput_manager64.GetEnumerator();
                    while ( enumerator.MoveNext() )
                    {
                        mOutput_buffers64[ ++j ] = enumerator.Current;
                    }
                }
                else
                {
                    mInput_manager = new VstAudioBufferManager( channels, bufferSize );
                    mOutput_manager = new VstAudioBufferManager( channels, bufferSize );
                    int j = -1;
                    mInput_buffers = new VstAudioBuffer[ channels ];
                    IEnumerator<VstAudioBuffer> enumerator = mInput_manager.GetEnumerator();
                    while ( enumerator.MoveNext() )
                    {
                        mInput_buffers[ ++j ] = enumerator.Current;
                    }
                    j = -1;
                    mOutput_buffers = new VstAudioBuffer[ channels ];
                    enumerator = mOutput_manager.GetEnumerator();
                    while ( enumerator.MoveNext() )
                    {
                        mOutput_buffers[ ++j ] = enumerator.Current;
                    }
                }

                // Block size, sample rate and precision are sent only after the new buffers exist,
                // and then processing is started once.
                mVstPlugin.PluginCommandStub.SetBlockSize( bufferSize );
                mVstPlugin.PluginCommandStub.SetSampleRate( mSampleRate );
                mVstPlugin.PluginCommandStub.SetProcessPrecision( mDoublePrecision ? VstProcessPrecision.Process64 : VstProcessPrecision.Process32 );

                this.StartProcessOnce();
            }
        }

        protected override void OnEnabledChanged( bool enable )
        {
            // Enabled maps to bypass off and disabled to bypass on.
            mVstPlugin.PluginCommandStub.SetBypass( !enable );
        }

        public override void ChangeSampleRate( double sampleRate )
        {
            if ( m_internal_output_enabled == true )
            {
                m_internal_output.SampleRate = sampleRate;
            }

            // The rate is truncated through int before becoming a float, so 44100.9 becomes
            // 44100.0f, while the internal output keeps the untruncated value.
            mSampleRate = (float)(int)sampleRate;
            mVstPlugin.PluginCommandStub.SetSampleRate( mSampleRate );

            this.StartProcessOnce();
        }

        public override void ChangeInputChannels( int channels )
        {
            // The input channel count is not stored, and this call only makes sure processing has
            // started.
            this.StartProcessOnce();
        }

        public override void ChangeOutputChannels( int channels )
        {
            // Stored for ReCreateBuffer, which resizes only the synthesizer's internal output.
            mOutputChannels = channels;
            this.ReCreateBuffer();
            this.StartProcessOnce();
        }

        private void ReCreateBuffer()
        {
            int bufferSize = mBufferSize;
            int channels = mOutputChannels;

            if ( m_internal_output_enabled == true )
            {
                m_internal_output.SetChannels( channels, bufferSize );
            }
        }

        /// <summary>
        /// Runs one block through the plugin: engine input and output samples are both copied into
        /// the VST buffers, the plugin processes them, and both VST buffers are copied back, so the
        /// engine input channels are also overwritten afterwards.
        /// </summary>
        public unsafe override void Process( BaseAudioBuffer input,
                                             BaseAudioBuffer output )
        {
            if ( mDoublePrecision == true )
            {
                // Input
                for ( int i = 0; i < mInput_buffers64.Length; ++i )
                {
                    IDirectBufferAccess64 vstChannel = mInput_buffers64[ i ];

                    // fixed pins the managed sample array so it can be read through a pointer, and
                    // samples are walked from the last index down to 0.
                    fixed ( double* sampleL = input.Channels[ i ].Samples )
                    {
                        for ( int n = input.Channels[ i ].Samples.Length - 1;
                              n >= 0; --n )
                        {
                            vstChannel.Buffer[ n ] = (float)sampleL[ n ];
                        }
                    }
                }

                // Output
                for ( int i = 0; i < mOutput_buffers64.Length; ++i )
                {
                    IDirectBufferAccess64 vstChannel = mOutput_buffers64[ i ];

                    // Existing output samples are copied in as well, so the plugin starts from the
                    // current output content.
                    fixed ( double* sampleL = output.Channels[ i ].Samples )
                    {
                        for ( int n = output.Channels[ i ].Samples.Length - 1;
                              n >= 0; --n )
                        {
                            vstChannel.Buffer[ n ] = (float)sampleL[ n ];
                        }
                    }
                }

                // Each block is bracketed by switching the plugin on and starting it, then
                // stopping it and switching it off after ProcessReplacing.
                mVstPlugin.PluginCommandStub.MainsChanged( true );
                mVstPlugin.PluginCommandStub.StartProcess();
                mVstPlugin.PluginCommandStub.ProcessReplacing( mInput_buffers64,
                                                               mOutput_buffers64 );
                mVstPlugin.PluginCommandStub.StopProcess();
                mVstPlugin.PluginCommandStub.MainsChanged( false );

                // Get input
                for ( int i = 0; i < input.Channels.Length; ++i )
                {
                    // The copy-back loops run over the engine's channel count, not over the length
                    // of the VST arrays.
                    IDirectBufferAccess64 vstChannel = mInput_buffers64[ i ];

                    double[] samples = input.Channels[ i ].Samples;
                    for ( int n = samples.Length - 1; n >= 0; --n )
                    {
                        samples[ n ] = vstChannel.Buffer[ n ];
                    }
                }
                // Get output
                for ( int i = 0; i < output.Channels.Length; ++i )
                {
                    IDirectBufferAccess64 vstChannel = mOutput_buffers64[ i ];

                    double[] samples = output.Channels[ i ].Samples;
                    for ( int n = samples.Length - 1; n >= 0; --n )
                    {
                        samples[ n ] = vstChannel.Buffer[ n ];
                    }
                }
            }
            else
            {
                // Input
                for ( int i = 0; i < mInput_buffers.Length; ++i )
                {
                    // The same steps as the 64-bit branch, using the 32-bit buffers.
                    IDirectBufferAccess32 vstChannel = mInput_buffers[ i ];

                    fixed ( double* sampleL = input.Channels[ i ].Samples )
                    {
                        for ( int n = input.Channels[ i ].Samples.Length - 1;
                              n >= 0; --n )
                        {
                            vstChannel.Buffer[ n ] = (float)sampleL[ n ];
                        }
                    }
                }

                // Output
                for ( int i = 0; i < mOutput_buffers.Length; ++i )
                {
                    IDirectBufferAccess32 vstChannel = mOutput_buffers[ i ];

                    fixed ( double* sampleL = output.Channels[ i ].Samples )
                    {
                        for ( int n = output.Channels[ i ].Samples.Length - 1;
                              n >= 0; --n )
                        {
                            vstChannel.Buffer[ n ] = (float)sampleL[ n ];
                        }
                    }
                }

                mVstPlugin.PluginCommandStub.MainsChanged( true );
                mVstPlugin.PluginCommandStub.StartProcess();
                mVstPlugin.PluginCommandStub.ProcessReplacing( mInput_buffers,
                                                               mOutput_buffers );
                mVstPlugin.PluginCommandStub.StopProcess();
                mVstPlugin.PluginCommandStub.MainsChanged( false );

                // Get input
                for ( int i = 0; i < input.Channels.Length; ++i )
                {
                    IDirectBufferAccess32 vstChannel = mInput_buffers[ i ];

                    double[] samples = input.Channels[ i ].Samples;
                    for ( int n = samples.Length - 1; n >= 0; --n )
                    {
                        samples[ n ] = vstChannel.Buffer[ n ];
                    }
                }
                // Get output
                for ( int i = 0; i < output.Channels.Length; ++i )
                {
                    IDirectBufferAccess32 vstChannel = mOutput_buffers[ i ];

                    double[] samples = output.Channels[ i ].Samples;
                    for ( int n = samples.Length - 1; n >= 0; --n )
                    {
                        samples[ n ] = vstChannel.Buffer[ n ];
                    }
                }
            }
        }

        private void CreateProcessOutputAvailable()
        {
            // A second call throws here, so the existing buffer is never replaced.
            if ( m_internal_output_enabled == true )
            {
                throw new InvalidOperationException( "CreateProcessOutputAvailable() can only be called once." );
            }

            m_internal_output_enabled = true;

            // Its Channels stay null until ReCreateBuffer calls SetChannels, which OnProcessOutput
            // checks for.
            m_internal_output = new BaseAudioBuffer( this );
        }

        /// <summary>
        /// Produces a synthesizer block: ProcessReplacing runs on the current VST buffers without
        /// copying engine input in, and the VST output is copied into the internal buffer, which is
        /// returned. This relies on m_internal_output, which only Synthesizer plugins create.
        /// </summary>
        public unsafe override BaseAudioBuffer OnProcessOutput()
        {
            // Throws when the channels were never sized through ReCreateBuffer.
            if ( m_internal_output.Channels == null )
            {
                throw new Exception( "m_internal_output är inte skapad. Fixa det!" );
            }

            var result = m_internal_output;

            if ( mDoublePrecision == true )
            {
                mVstPlugin.PluginCommandStub.ProcessReplacing( mInput_buffers64,
                                                               mOutput_buffers64 );

                // Get output
                for ( int i = 0; i < mOutput_buffers64.Length; ++i )
                {
                    // The loop count comes from the VST output arrays, so the internal buffer
                    // needs at least that many channels of matching length.
                    IDirectBufferAccess64 vstChannel = mOutput_buffers64[ i ];

                    fixed ( double* sampleL = result.Channels[ i ].Samples )
                    {
                        for ( int n = result.Channels[ i ].Samples.Length - 1;
                              n >= 0; --n )
                        {
                            sampleL[ n ] = vstChannel.Buffer[ n ];
                        }
                    }
                }
            }
            else
            {
                mVstPlugin.PluginCommandStub.ProcessReplacing( mInput_buffers,
                                                               mOutput_buffers );

                // Get output
                for ( int i = 0; i < mOutput_buffers.Length; ++i )
                {
                    IDirectBufferAccess32 vstChannel = mOutput_buffers[ i ];

                    fixed ( double* sampleL = result.Channels[ i ].Samples )
                    {
                        for ( int n = result.Channels[ i ].Samples.Length - 1;
                              n >= 0; --n )
                        {
                            sampleL[ n ] = vstChannel.Buffer[ n ];
                        }
                    }
                }
            }

            return result;
        }

        private bool CheckIfThereIsSound()
        {
            foreach ( VstAudioBuffer buffer in mOutput_buffers )
            {
                for ( int i = 0; i < buffer.SampleCount; ++i )
                {
                    if ( buffer[ i ] != 0.0 )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void CreateNativeDspPluginContext()
        {
            try
            {
                // mHostCmdStub is set only further down, so a second call throws before creating
                // another context.
                if ( mHostCmdStub != null )
                {
                    throw new Exception( "Tried to call CreateNativeDspPluginContext() more than one." );
                }

                // Assure that the application is set.
                if ( mApplication == null )
                {
                    throw new InvalidOperationException( "Application is NULL. Initialize() may not been called correctly." );
                }

                // Configure the Host command stub 
                mHostCmdStub = new HostCommandStub( mApplication.Core.HostContext );
                // Parameter changes reported by the plugin go to mHostCmdStub_OnParameterChanged,
                // and Dispose removes this handler.
                mHostCmdStub.OnParameterChanged += this.mHostCmdStub_OnParameterChanged;

                // Create the plugin context
                var plugin = VstPluginContext.Create( base.DspPlugin.PluginFilePath, mHostCmdStub );
                // Stores the file path and the host stub in the context's named properties.
                plugin.Set( "PluginPath", base.DspPlugin.PluginFilePath );
                plugin.Set( "HostCmdStub", mHostCmdStub );

                // Open the plugin
                plugin.PluginCommandStub.Open();

                // Assigned only after Open succeeds, so a failed open leaves mVstPlugin null.
                mVstPlugin = plugin;

                // Double precision depends only on this flag, and ChangeBufferSize then builds
                // 64-bit buffers and tells the plugin to use Process64.
                if ( ( mVstPlugin.PluginInfo.Flags & VstPluginFlags.CanDoubleReplacing ) == VstPluginFlags.CanDoubleReplacing )
                {
                    mDoublePrecision = true;
                }
            }
            catch ( Exception e )
            {
                throw e;
            }
        }

        void mHostCmdStub_OnParameterChanged( int index, float value )
        {
            // Callbacks that arrive before programs and parameters are built are dropped.
            if ( mProgramsAndParametersIsInitialized == true )
            {
                var parameter = this.Parameters[ index ];
                // IDs were set to the loop index in InitializeParameters, so a mismatch means the
                // list is out of step with the plugin and raises an exception.
                if ( parameter.ID != index )
                {
                    throw new ValraVo.PrireNexHostException( "Parameter indexes did not match with the lookup index." );
                }

                // ChangedByUser is true only while listeners handle this one raise, and it is
                // reset right after.
                base.ChangedByUser = true;
                parameter.RaiseOnParameterChanged( index,
                                                   value,
                                                   mVstPlugin.PluginCommandStub.GetParameterDisplay( index ) );
                base.ChangedByUser = false;
            }
        }

        public override void Dispose()
        {
            // mVstPlugin is nulled at the end, so a second Dispose throws ObjectDisposedException.
            if ( mVstPlugin == null )
            {
                throw new ObjectDisposedException( "VstDspPluginInstance",
                                                   "VstDspPluginInstance is already disposed." );
            }

            // Processing is stopped and the plugin switched off before its buffers and context are
            // released.
            this.StopProcess();
            mVstPlugin.PluginCommandStub.MainsChanged( false );

            if ( mInput_manager != null )
            {
                mInput_manager.Dispose();
            }
            if ( mOutput_manager != null )
            {
                mOutput_manager.Dispose();
            }

            // Unsubscribing before the plugin is disposed stops late callbacks from reaching this
            // instance.
            mHostCmdStub.OnParameterChanged -= this.mHostCmdStub_OnParameterChanged;

            mInput_buffers = null;
            mOutput_buffers = null;

            m_internal_output = null;

            mVstPlugin.Dispose();
            mVstPlugin = null;
            mInput_manager = null;
            mOutput_manager = null;
        }

        protected override void OnProcessEvents( List<MidiMessage> midiMessages )
        {
            // Both pools are reset on each call, so arrays handed out in the previous call may be
            // reused now.
            mBytesPool.Reset();
            mVstEventsPool.Reset();

            // Builds one VST event per MIDI message in the same order, and an empty list gives an
            // empty array.
            VstEvent[] ev_array = new VstEvent[ midiMessages.Count ];
            for ( int i = 0; i < ev_array.Length; ++i )
            {
                var midiMessage = midiMessages[ i ];

                // The first three bytes of each four-byte array take the status byte and the two
                // data bytes.
                var bytes = mBytesPool.GetObject( 4 );
                bytes[ 0 ] = midiMessage.MidiData.StatusByte;
                bytes[ 1 ] = midiMessage.MidiData.Parameter1;
                bytes[ 2 ] = midiMessage.MidiData.Parameter2;

                // The frame offset within the block and the note length are cast to int for
                // VstMidiEvent.
                int deltaFrame = (int)midiMessage.DeltaFrame;
                int lengthFrames = (int)midiMessage.LengthFrames;
                int noteOffVelocity = 0; // Could not see any dif in Zynewave.
                short detune = midiMessage.Detune;
                byte noteOffPitch = 0;
                bool reserved = false;

                ev_array[ i ] = new VstMidiEvent( deltaFrame,
                                                  lengthFrames,
                                                  noteOffVelocity,
                                                  bytes,
                                                  detune,
                                                  noteOffPitch,
                                                  reserved );
            }

            // The events are already built before this check, so when there is no plugin they are
            // discarded after a warning.
            if ( mVstPlugin == null )
            {
                Log.Warning( this, "VstPlugin was null when to process events." );
                return;
            }
            mVstPlugin.PluginCommandStub.ProcessEvents( ev_array );
        }
    }
}
