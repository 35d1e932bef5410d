using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharpDepend.Storage;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using RaltaTo.Core.Album;

namespace RaltaTo.Core.DspPlugins
{
    /// <summary>
    /// A synthesizer of the program's own: it renders into its output buffer in OnProcess, which
    /// follows the engine's channels, buffer size and sample rate. It keeps the content files it
    /// plays, and saves and loads its data through PackData and UnpackData.
    /// </summary>
    public abstract class CoreDspSynthesizerPlugin : CoreDspPlugin
    {
        BaseAudioBuffer mOutput;
        List<ContentFile> mContentFiles = new List<ContentFile>();

        protected CoreDspSynthesizerPlugin(RaltaToContext coreContext, DspPluginInfo dspPlugin)
            : base(coreContext, dspPlugin)
        {
            ContentFiles = new ReadOnlyCollection<ContentFile>(mContentFiles);
            mOutput = new BaseAudioBuffer(this);
            mOutput.SetChannels(SoundEngineContext.OutputChannels, SoundEngineContext.BufferSize);
            mOutput.SampleRate = SoundEngineContext.SampleRate;
        }

        /// <summary>
        /// The content files the synthesizer uses.
        /// </summary>
        public ReadOnlyCollection<ContentFile> ContentFiles { get; private set; }

        public void AddContentFile(ContentFile contentFile)
        {
            if (!mContentFiles.Contains(contentFile))
            {
                mContentFiles.Add(contentFile);
            }
        }

        protected void RemoveContentFile(ContentFile contentFile)
        {
            mContentFiles.Remove(contentFile);
        }

        /// <summary>
        /// Called when the content of one of its files changed.
        /// </summary>
        protected virtual void OnContentFileHasUpdated(ContentFile contentFile)
        {
        }

        internal void ContentFileHasUpdated(ContentFile contentFile)
        {
            OnContentFileHasUpdated(contentFile);
        }

        /// <summary>
        /// Renders the next buffer of sound into the output.
        /// </summary>
        public abstract void OnProcess(BaseAudioBuffer output);

        public override BaseAudioBuffer OnProcessOutput()
        {
            OnProcess(mOutput);
            return mOutput;
        }

        /// <summary>
        /// A synthesizer makes its sound in OnProcess; it takes no input to change.
        /// </summary>
        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            throw new NotSupportedException("A synthesizer renders through OnProcess(output).");
        }

        public override void ChangeBufferSize(int bufferSize)
        {
            mOutput.SetBufferSize(bufferSize);
        }

        public override void ChangeSampleRate(double sampleRate)
        {
            mOutput.SampleRate = sampleRate;
        }

        public override void ChangeInputChannels(int channels)
        {
        }

        public override void ChangeOutputChannels(int channels)
        {
            mOutput.SetChannels(channels, SoundEngineContext.BufferSize);
        }

        public override void SaveData(CustomNode toNode)
        {
            PackData(toNode);
        }

        public override void LoadData(CustomNode fromNode)
        {
            UnpackData(fromNode);
        }

        protected virtual void PackData(CustomNode node)
        {
        }

        protected virtual void UnpackData(CustomNode node)
        {
        }
    }
}
