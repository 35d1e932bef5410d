/*
 * Exports every song of an album to an encoded audio file, one song at a time. Each song is played
 * through the sound engine while Mixerboard.RecordedFinalAudio records the mix into the file.
 * Songs wait in a queue. The engine's OnLoopBack event marks the end of a song, releases its
 * recording and starts the next one, and after the last song it unsubscribes and reports Finished.
 * OnGUIUpdate drives the percentage shown in the viewer and the app's loading state, and
 * StartStopRender either starts the whole run or aborts it while rendering.
 */
using System;
using System.Collections.Generic;
using RaltaTo.Core.Album;
using RaltaTo.Core.DspHost;
using SoundEngine3.AudioFile;
using RaltaTo.Core.Utils;
using SoundEngine3.SequenceContent;
using static SharpDepend.Manager;

namespace ValraVo.WindowsManager.Windows.Album
{
    public class BaseExporterController : Controller<BaseExporterViewer>
    {
        /// <summary>
        /// StartStopRender checks this ProgressState to decide whether to start or abort.
        /// </summary>
        public class RendererProgress
        {
            public double Progress { get; set; }
            public ProgressState ProgressState { get; set; }
        }
        IValraVoApplication mApplication = null;
        AlbumSolutionFile mAlbum = null;
        RendererProgress mRendererProgress = null;
        Queue<Song> mQueuedSongToRender = null;
        AudioFileDescription mOutputFileDescription = null;

        /// <summary>
        /// When set, every exported file goes into this folder instead of beside its album file.
        /// </summary>
        public static string RedirectOutputPath { get; set; }

        public BaseExporterController(IValraVoApplication application, BaseExporterViewer viewer)
            :base(viewer)
        {
            mApplication = application;
            mRendererProgress = new RendererProgress();
            mQueuedSongToRender = new Queue<Song>();
            List<SoundEngine3.DspPlugins.Meta.ParameterProperties> properties = new List<SoundEngine3.DspPlugins.Meta.ParameterProperties>();
            List<IParameterControl> parameterControls = new List<IParameterControl>();
            // Only formats that can encode are offered, and the first one becomes the default
            // output. The same two lists are reused for every format and cleared after they are
            // handed to the viewer.
            foreach (AudioFileDescription description in application.Core.SoundEngine.AudioSampleManager.AudioSampleDescriptions)
            {
                if (description.SupportEncode)
                {
                    if (mOutputFileDescription == null)
                    {
                        SetAudioFileDesciption(description);
                    }
                    description.GetSettings(properties);
                    foreach (SoundEngine3.DspPlugins.Meta.ParameterProperties prop in properties)
                    {
                        parameterControls.Add(prop.CreateMatchedParameterControl(application, new SharpDepend.Datatypes.BitVector8()));
                    }
                    Viewer.OnAudioDescriptionAdded(description.Name, description, parameterControls);
                    properties.Clear();
                    parameterControls.Clear();
                }
            }
        }

        public void SetAlbum(AlbumSolutionFile album)
        {
            mAlbum = album;
            Viewer.OnSetAlbum(album);
        }

        public void StartStopRender()
        {
            // Only the Rendering state, which GUI updates set, leads to an abort. The GUI handler
            // is detached here because Abort does not detach it.
            if (mRendererProgress.ProgressState == ProgressState.Rendering)
            {
                mApplication.Core.OnGUIUpdate -= Core_OnGUIUpdate;
                Abort();
                return;
            }
            SetProcessState(null, ProgressState.Started, 0);
            Viewer.OnStartRender();
            mApplication.Core.SoundEngine.OnLoopBack += new Action(SoundEngine_OnLoopBack);
            // Every song is queued before the first one starts. For an album with no songs,
            // Dequeue throws InvalidOperationException.
            foreach (Song song in mAlbum.Songs)
            {
                mQueuedSongToRender.Enqueue(song);
            }
            Start(mQueuedSongToRender.Dequeue());
            mApplication.Core.OnGUIUpdate += new Action(Core_OnGUIUpdate);

        }

        void Core_OnGUIUpdate()
        {
            ITimeInfo info = mApplication.Core.Time;
            // Fraction of the song played so far. With CycleEndPosition 64 and PpqPosition 16 this
            // gives 0.25, which shows as "Exporting album 25%".
            double percent = 1.0 / info.CycleEndPosition * info.PpqPosition;
            SetProcessState(null, ProgressState.Rendering, percent);
        }

        void SoundEngine_OnLoopBack()
        {
            mApplication.Core.ZSController.Stop();
            mApplication.Core.ZSController.Stop();
            // The finished recording is disposed and cleared so that the next Start attaches a
            // fresh one.
            mApplication.Core.SoundEngine.Mixerboard.RecordedFinalAudio.Dispose();
            mApplication.Core.SoundEngine.Mixerboard.RecordedFinalAudio = null;
                
            if (mQueuedSongToRender.Count > 0)
            {
                Start(mQueuedSongToRender.Dequeue());
            }
            else
            {
                mApplication.Core.SoundEngine.OnLoopBack -= SoundEngine_OnLoopBack;
                mApplication.Core.OnGUIUpdate -= this.Core_OnGUIUpdate;
                mApplication.Core.ZSController.InvokeNowOrLater(
                    delegate()
                    {
                        SetProcessState(null, ProgressState.Finished, 1);
                    }
                );
            }
        }

        public void SetAudioFileDesciption(AudioFileDescription audioFileDescription)
        {
            mOutputFileDescription = audioFileDescription;
        }

        public void SetProcessState(Song song, ProgressState state, double percent)
        {
            mRendererProgress.ProgressState = state;
            Viewer.OnRenderProgress(song, state, percent);
            if (state == ProgressState.Rendering || state == ProgressState.Started)
            {
                // The percentage is truncated, so 0.437 shows as 43%.
                mApplication.Core.SetLoadingState(RaltaTo.Core.LoadingState.Loading, "Exporting album " + (int)(percent * 100) + "%");
            }
            else
            {
                mApplication.Core.SetLoadingState(RaltaTo.Core.LoadingState.Ready, string.Empty);
            }
        }

        void Start(Song song)
        {
            SetProcessState(song, ProgressState.Started, 0);
            mApplication.Core.ZSController.Stop();
            mApplication.Core.ZSController.Stop();
            if (mOutputFileDescription != null)
            {
                AudioBase audio = mOutputFileDescription.CreateInstance();
                SoundEngine3.AudioFile.IAudioDescription description = audio.Description.SetupAudioFile(audio);
                string outputPath = null;
                // The file name is "<album file name> - <song file name>.<format extension>".
                // Without RedirectOutputPath, it goes in the folder of the song's album file.
                string fileSuffix = "/" + song.RootAlbum.Filename + " - " + song.Filename + "." + audio.Description.FilenameType;
                if (RedirectOutputPath == null)
                {
                    outputPath = StringUtils.GetPathFromFullPath(song.FromAlbumFilePath)+ fileSuffix;
                }
                else
                {
                    outputPath = RedirectOutputPath + fileSuffix;
                }
                (audio as AudioFilePathBase).Create(FileManager.CreateFile(outputPath), description);
                mApplication.Core.SoundEngine.Mixerboard.RecordedFinalAudio = audio;
                mApplication.Core.ZSController.Play();
            }
            else
            {
                // The Aborted state is set before throwing, so the viewer and loading state are
                // updated even though the export fails.
                SetProcessState(null, ProgressState.Aborted, 1);
                throw new Exception("No audio file description is set");
            }
        }

        void Abort()
        {
            // Detaching the loop-back handler and emptying the queue stop any further song from
            // starting. After that, playback stops and the partial recording is released.
            mApplication.Core.SoundEngine.OnLoopBack -= SoundEngine_OnLoopBack;
            mQueuedSongToRender.Clear();
            mApplication.Core.ZSController.Stop();
            mApplication.Core.ZSController.Stop();
            mApplication.Core.SoundEngine.Mixerboard.RecordedFinalAudio.Dispose();
            mApplication.Core.SoundEngine.Mixerboard.RecordedFinalAudio = null;
            SetProcessState(null, ProgressState.Aborted, 0);
        }

        
    }
}
