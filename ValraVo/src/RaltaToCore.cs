/*
 * Acts as the application's central context: it builds and wires the sound engine, file system,
 * settings store, GUI managers and controller, and routes engine, log, undo and keyboard events to
 * the interface. Setup runs in three steps, and they must run in order. The constructor creates
 * the objects, loads AppData.dat into a node tree and prepares folders. Initialize registers
 * formats and creates the preview player and settings manager. Startup loads the stored settings,
 * picks an audio device, opens the startup album and starts the 20 ms GUI timer. Dispose stops the
 * timer, saves the node tree and nulls SoundEngine, which is what Disposed and the timer tick
 * check.
 */
using System;
using System.Threading;
using SharpDepend;
using RaltaTo.Core;
using RaltaTo.Core.Album;
using RaltaTo.Core.Album.ProjectFormats;
using RaltaTo.Core.DspPlugins;
using SoundEngine3;
using SoundEngine3.AudioFile;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using System.IO;
using ValraVo.Languages;
using ValraVo.Graphics;
using RaltaTo.Core.Formats;
using ValraVo.Misc;
using ValraVo.Resources;
using ValraVo.VisualComponents;
using ValraVo.DspPlugins;
using ValraVo.Scripts;
using ValraVo.Preference;
using ValraVo.TrackArea;
using ValraVo.WindowsManager;
using ValraVo.PageControls;
using RaltaTo.Core.BuiltInSoundDevices;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using RaltaTo.Core.Storage.FileSystemStorage;
using RaltaTo.Core.Utils;
using ValraVo.Storage.FileSystemStorage;
using ValraVo.Utils;
using ValraVo.Network;
using ValraVo.Commands;

namespace ValraVo
{
	public class RaltaToCore : RaltaTo.Core.RaltaToContext, IDisposable, IInternalEngineClass
	{
		/// <summary>
		/// The constructor throws if a loaded AppData.dat has a root with any other name.
		/// </summary>
		const string STORAGE_NODE = "StorageRoot";
		const string STORAGE_FILENAME = "AppData.dat";
		/// <summary>
		/// Settings node tree that is also handed to LibraryManager and SettingsManager;
		/// SaveSettings writes it back to mStorageRootPath.
		/// </summary>
		CustomNodeFile mStorageRoot;
		string mStorageRootPath;
		IGuiTimer mGuiTimer;
		/// <summary>
		/// Changed only through SetLoadingState, which enforces the allowed transitions.
		/// </summary>
		LoadingState mLoadingState;
		/// <summary>
		/// Created in Initialize, so the preview methods can only work after that call.
		/// </summary>
		RaltaTo.Core.DspPlugins.IAudioSample mPreviewAudioPlayer;
		/// <summary>
		/// Lets OnLoaded fire once, on the first GUI timer tick after Startup starts the timer.
		/// </summary>
		bool mNotLoaded = true;

		/// <summary>
		/// Created in Initialize and used by Startup and SaveSettings, so both need Initialize to
		/// have run first.
		/// </summary>
		internal SettingsManager mStorageManager;

		public HostContext HostContext { get; private set; }

		public IValraVoApplication Application { get; private set; }

		public RaltaTo.Core.Storage.FileSystemStorage.FileSystemManager FileSystem { get; private set; }

		public UndoRedoManager UndoRedo { get; private set;}

		public ValraVo.Scripts.ScriptManager ScriptEngine { get; private set;}

		public LibraryManager Library { get; private set; }

		/// <summary>
		/// Content files are previewed as they are; any other solution item is wrapped in a new
		/// ContentFile with no album, built from its FromAlbumFilePath.
		/// </summary>
		internal void PreviewFileItem(SolutionFile fileItem)
		{
			var asContent = fileItem as ContentFile;
			if (asContent != null)
			{
				_PreviewContentFile(asContent);
				return;
			}

			var cf = new ContentFile(this, null, fileItem.FromAlbumFilePath);
			_PreviewContentFile(cf);
		}

		/// <summary>
		/// Unlike the overload above, the wrapper is tied to CurrentAlbum.
		/// </summary>
		internal void PreviewFileItem(string filePath)
		{
			var cf = new ContentFile(this, CurrentAlbum, filePath);
			_PreviewContentFile(cf);
		}

		/// <summary>
		/// The work is posted to Pool, so loading and playing happen off the caller's thread. The
		/// previous sample is unloaded before the new one is loaded and triggered. An unsupported
		/// format is ignored silently; any other failure shows an error dialog through
		/// ZSController.InvokeLater.
		/// </summary>
		void _PreviewContentFile(ContentFile fileItem)
		{
			Pool.AddPost(() =>
			{
				try
				{
					mPreviewAudioPlayer.UnloadSample();
					mPreviewAudioPlayer.LoadSample(fileItem);
					mPreviewAudioPlayer.PressNote(48, 127, 0);
				}
				catch (NotSupportedException)
				{

				}
				catch (Exception)
				{
					ZSController.InvokeLater(() =>
					{
						SharpDepend.Manager.DialogManager.Show("Could not play audio file '" + fileItem.FilenameWithExtension + "'", "Error", DialogIcon.Error);
					});
				}
			});
		}

		public ValraVo.Network.NetworkManager Network { get; private set;}

		public InterfaceController ZSController { get; private set; }

		public WindowsManager.WindowManager Windows { get; private set; }

		public Graphics.Manager.GraphicsManager GraphicsManager { get; private set; }

		public SoundEngine3.SoundEngine SoundEngine { get; private set; }

		public SoundEngine3.SequenceContent.ITimeInfo Time { get; private set; }

		public DspThumbnails DspThumbnails { get; private set; }

		public PreferenceManager PreferenceManager { get; private set; }

		public TrackArea.TrackAreaHandler TrackAreaManager { get; private set; }

		public ValraVo.TrackArea.InstrumentAndEventAreaManagerWrapper InstrumentAndEventAreaManagerWrapper { get; private set; }

		public PattarnOverview PattarnOverviewManager { get; private set; }

		public ValraVo.PageControls.DrumPatternRoll DrumPatternRoll { get; private set; }

		public MixerboardRoom MixerboardRoom { get; private set; }

		public LoggerManager Logger { get; private set; }

		public VideoPreviewerManager VideoPreviewerManager { get; private set; }

		public PrireNexAccountManager PrireNexAccount { get; private set; }

		public PatternGroupManager PatternGroups { get; private set; }

		/// <summary>
		/// Reads and writes the GUI timer directly; the timer exists from the end of the
		/// constructor onward.
		/// </summary>
		public TimeSpan GUIUpdateInterval { get { return mGuiTimer.Interval; } set { mGuiTimer.Interval = value; } }

		/// <summary>
		/// Defaults to false, so the space-bar shortcut in KeyboardManager_OnKeyPressed stays off
		/// until a caller enables it.
		/// </summary>
		public bool KeyboardEnable { get; set; }

		public event Action OnGUIUpdate;
		public event Action OnLoaded;

		public ValraVo.VisualComponents.VisualComponentsManager VisualComponents { get; } =
			new VisualComponents.VisualComponentsManager();

		/// <summary>
		/// Both arguments are required. The order matters: Application is assigned before
		/// CreateApplicationFolders, which reads it. The folders are created before the language
		/// file is loaded from them. InstrumentAndEventAreaManagerWrapper is created before
		/// EditEventParameterEdit forwards to it.
		/// </summary>
		public RaltaToCore(IValraVoApplication application, SoundEngine3.SequenceContent.ITimeInfo timeInfo)
		{
			if (application == null)
			{
				throw new ArgumentNullException("application");
			}

			if (timeInfo == null)
			{
				throw new ArgumentNullException("timeInfo");
			}

			// Sets the static web-client and OneDrive factories before the file system plugins
			// below are created.
			InitializeNessesaryComponents(application);
			FileSystem = new RaltaTo.Core.Storage.FileSystemStorage.FileSystemManager();
			{
				FileSystem.AddDefaultPlugin(new RaltaTo.Core.Storage.FileSystemStorage.BuiltInPlugins.SharpDependFileManagerPlugin(FileSystem));
				FileSystem.AddPlugin(new ValraVo.Storage.FileSystemStorage.BuiltInPlugins.
				                     OnedriveFileManagerPlugin(application, FileSystem));
				FileSystem.SetFirstPluginDevice();
			}

			// The sequencer counts 960 ticks a beat in both programs; albums are saved in these ticks.
			timeInfo.PpqResolution = 960;
			// Created only after the resolution is set on timeInfo.
			SoundEngine = new SoundEngine3.SoundEngine(timeInfo);
			SoundEngine.OnCrash += SoundEngine_OnCrash;
			SoundEngine.UserInfo += SoundEngine_UserInfo;
			SoundEngine.UserInfoEnabled = true;

			HostContext = new HostContext(application);
			ValraVo.Utils.LicenseManager.Initialize(application);
			// Records the constructing thread; IsContextThreadNow compares the calling thread
			// against it.
			ContextThreadId = Thread.CurrentThread.ManagedThreadId;

			mStorageRootPath = application.GetNativePath(STORAGE_FILENAME);
			// If AppData.dat does not exist, this empty root named StorageRoot is used as is.
			mStorageRoot = new CustomNodeFile(new SimpleC2());
			mStorageRoot.Name = STORAGE_NODE;
			
			if (SharpDepend.Manager.FileManager.PathExist(mStorageRootPath, false))
			{
				try
				{
					using (Stream fs = SharpDepend.Manager.FileManager.OpenFile(mStorageRootPath))
					{
						mStorageRoot.Load(fs);
					}
				}
				catch (Exception)
				{
					// A failed load only warns and goes on with whatever the node holds; the
					// root-name check below still runs and can throw.
					SharpDepend.Manager.DialogManager.Show(string.Format("Error while loading '{0}'. Default settings will be loaded.", STORAGE_FILENAME), "Error", DialogIcon.Warning);
				}

				if (!mStorageRoot.Name.Equals(STORAGE_NODE))
				{
					throw new PrireNexHostException(string.Format("{0} has no root node of {1}. Got {2} instead.", mStorageRootPath, STORAGE_NODE, mStorageRoot.Name));
				}
			}

			Application = application;

			CreateApplicationFolders();

			PreferenceManager = new PreferenceManager(application);

			ScriptEngine = new ValraVo.Scripts.ScriptManager();

			Library = new LibraryManager(application, mStorageRoot);

			Network = new ValraVo.Network.NetworkManager();

			PatternGroups = new PatternGroupManager(application);

			// Each command run, undo or redo becomes a text notification through ZSController.
			UndoRedo = new UndoRedoManager ();
			UndoRedo.OnCommandRun += UndoRedo_OnCommandRun;
			UndoRedo.OnUndo += UndoRedo_OnUndo;
			UndoRedo.OnRedo += UndoRedo_OnRedo;
			DspThumbnails = new DspThumbnails (application);

			Time = timeInfo;

			// Warnings go to the same handler as debug messages, so they are only logged; errors
			// also show a dialog.
			Log.OnDebug += Log_OnDebug;
			Log.OnWarning += Log_OnDebug;
			Log.OnError += Log_OnError;

			// GetFileIcon also reads these registered descriptions to recognise audio files.
			SoundEngine.AudioSampleManager.RegisterAudioSample(new WaveFileDescription());
			SoundEngine.AudioSampleManager.RegisterAudioSample(new AiffFileDescription());

			VideoPreviewerManager = new VideoPreviewerManager(this);

			PrireNexAccount = new PrireNexAccountManager();

			{
				// Installs a software video device as both the only added plugin and the active
				// video device.
				var mock = new SoundEngine3.VideoDevice(SoundEngine.VideoManager, new SoftwareVideoDevice());
				SoundEngine.VideoManager.AddPlugin(mock);
				SoundEngine.VideoManager.SetPluginDevice(mock);
			}

			ZSController = new InterfaceController(application, this);
			
			GraphicsManager = new Graphics.Manager.GraphicsManager (Application);
			TrackAreaManager = new TrackArea.TrackAreaHandler ();
			InstrumentAndEventAreaManagerWrapper = new ValraVo.TrackArea.InstrumentAndEventAreaManagerWrapper (this);
			PattarnOverviewManager = new PattarnOverview ();
			DrumPatternRoll = new DrumPatternRoll ();
			MixerboardRoom = new MixerboardRoom ();
			EditEventParameterEdit(false);
			Windows = new WindowsManager.WindowManager(application);
			Logger = new LoggerManager (this);

			// Reads the eng.txt copy that CreateApplicationFolders placed in the native Languages
			// folder.
			CustomNodeFile languageFile = new CustomNodeFile(new SimpleC2());
			languageFile.Load(SharpDepend.Manager.FileManager.OpenFile(application.GetNativePath("Languages/eng.txt")));

			Language.LoadLanguages(languageFile);

			mGuiTimer = SharpDepend.Manager.GUITimerManager.CreateTimer();
			// A 20 ms interval is about 50 ticks a second.
			mGuiTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
			mGuiTimer.Tick += delegate()
			{
				// SoundEngine is null after Dispose, so a late tick does nothing.
				if (SoundEngine == null)
				{
					return;
				}

				OnGUIUpdate();

				SharpDepend.Classes.AnimationBase.Update();

				if (mNotLoaded)
				{
					if (OnLoaded != null)
					{
						OnLoaded();
					}
					mNotLoaded = false;
				}
			};

			SharpDepend.Manager.KeyboardManager.OnKeyPressed += KeyboardManager_OnKeyPressed;
		}

		public void EditEventParameterEdit(bool editEvent)
		{
			InstrumentAndEventAreaManagerWrapper.EditEventParameterEdit(editEvent);
		}

		/// <summary>
		/// The host application supplies the web-client, OneDrive-control and UI-control factories
		/// through out parameters; they are kept in static registrations and in ControlFactory.
		/// </summary>
		void InitializeNessesaryComponents(IValraVoApplication application)
		{
			Func<IWebClient> createWebClient;
			Func<string, string , IOnedriveControl> createOnedriveControl;
			IControlFactory controlFactory;

			application.LoadNessesaryComponents(out createWebClient, out createOnedriveControl, out controlFactory);

			WebClientRegistration.CreateWebClient = createWebClient;
			OnedriveFileManagerPlugin.CreateControlFunction = createOnedriveControl;
			ControlFactory = controlFactory;
		}

		void Log_OnDebug(string message)
		{
			Logger.CommonLog(this, message);
		}

		/// <summary>
		/// The error is logged first, then shown in a dialog on the interface thread.
		/// </summary>
		void Log_OnError(string message)
		{
			Logger.CommonLog(this, message);

			ZSController.InvokeNowOrLater(() =>
			{
				SharpDepend.Manager.DialogManager.Show(message, "Error", DialogIcon.Error);
			});
		}

		/// <summary>
		/// Only an unmodified space bar is handled, and it toggles between play and pause.
		/// </summary>
		void KeyboardManager_OnKeyPressed(Key pressedKey, char pressedKeyChar, Key modifier)
		{
			if (KeyboardEnable == false)
			{
				return;
			}

			if (modifier == Key.None)
			{
				if (pressedKeyChar == ' ')
				{
					if (ZSController.IsPlaying)
					{
						ZSController.Pause();
					}
					else
					{
						ZSController.Play();
					}
				}
			}
		}

		void UndoRedo_OnCommandRun(Commands.ICommand command)
		{
			ZSController.Notify(command.ToString());
		}

		void UndoRedo_OnUndo(Commands.ICommand command)
		{
			ZSController.Notify("Undo: " + command.ToString()); 
		}

		void UndoRedo_OnRedo(Commands.ICommand command)
		{
			ZSController.Notify("Redo: " + command.ToString());
		}

		/// <summary>
		/// On the interface thread, this tries to send an error report and ignores any failure. It
		/// then asks in a Yes/No dialog whether to save. The exception is passed as the dialog
		/// parameter, so QuitAfterCrash gets it back.
		/// </summary>
		void SoundEngine_OnCrash(Exception error)
		{

			ZSController.InvokeNowOrLater(() =>
			{
				try
				{
					PrireNexAccount.SendErrorReport(error);
				}
				catch (Exception )
				{
				}

				string errorMessage = error.Message;
				if(error.InnerException != null)
				{
					// Concatenation uses the inner exception's ToString, so its type and stack
					// trace are included too.
					errorMessage += ", " + error.InnerException;
				}

				SharpDepend.Manager.DialogManager.Show("Sorry, PrireNex has just got a critical error. Do you want to save your album before close?\nError"+errorMessage, "Critical error",
									DialogButtons.YesNo, DialogIcon.Error, QuitAfterCrash, error);
			});
		}

		Exception mCurrentCriticalCrashException;

		/// <summary>
		/// Whatever the user clicks, the controller is terminated and the crash exception is
		/// rethrown here. On Yes, a save is started first, and ZSController_OnSavedAlbum rethrows
		/// the same stored exception once the save finishes.
		/// </summary>
		void QuitAfterCrash(DialogButtonResult clickedButton , object parameter)
		{
			mCurrentCriticalCrashException = (Exception)parameter;
			if(clickedButton == DialogButtonResult.Yes)
			{
				ZSController.OnSavedAlbum += ZSController_OnSavedAlbum;
				ZSController.SaveAlbum();
			}

			ZSController.Terminate();
			GC.Collect();
			throw mCurrentCriticalCrashException;
		}

		void ZSController_OnSavedAlbum()
		{
			// Unsubscribes before rethrowing, so the handler runs for one save only.
			ZSController.OnSavedAlbum -= ZSController_OnSavedAlbum;

			ZSController.InvokeNowOrLater(() =>
			{
				throw mCurrentCriticalCrashException;
			});
		}

		/// <summary>
		/// Messages from the engine are shown as notifications on the interface thread.
		/// </summary>
		void SoundEngine_UserInfo(string obj)
		{
			ZSController.InvokeNowOrLater(() =>
			{
				ZSController.Notify(obj.ToString());
			});
		}

		/// <summary>
		/// Second setup step, after the constructor and before Startup. The preview player is
		/// created with application.Core as its context and no DSP info. It ignores content
		/// attachment and plays through the master mixer channel. The settings manager shares the
		/// node tree loaded in the constructor.
		/// </summary>
		public void Initialize(IValraVoApplication application)
		{
			base.Initialize(SoundEngine, FileSystem);

			PrireNexImportFormat ff = new PrireNexImportFormat();
			ZSController.AddNativeImportFormat(ff);

			PrireNexExportFormat fe = new PrireNexExportFormat();
			ZSController.AddNativeExportFormat(fe);
			TrackAreaManager.Initialize(HostContext, UndoRedo);
			InstrumentAndEventAreaManagerWrapper.Initialize(HostContext, UndoRedo);

			Network.Initialize(application);

			ScriptEngine.Initialize(application);

			mPreviewAudioPlayer = CreateAudioSample(application.Core, null);
			mPreviewAudioPlayer.IgnoreContentAttachement = true;
			mPreviewAudioPlayer.MixerChannel = SoundEngine.Mixerboard.MasterMixerChannel;
			mPreviewAudioPlayer.InitializeHostContext(HostContext);

			mStorageManager = new SettingsManager(application, mStorageRoot);
		}

		/// <summary>
		/// The Windows build of AudioSample is tried first, then the portable one, then the one
		/// built into this assembly; null when there is none. The type found must have a
		/// constructor taking (context, dspPlugin).
		/// </summary>
		public static RaltaTo.Core.DspPlugins.IAudioSample CreateAudioSample(RaltaTo.Core.RaltaToContext context, SoundEngine3.DspPlugins.DspPluginInfo dspPlugin)
		{
			Type audioSample = null;

			// Type.GetType with an assembly-qualified name returns null, rather than throwing,
			// when the assembly or type cannot be found, which is what lets the fallbacks below
			// run.
			audioSample = Type.GetType("ValraVo.DspPlugins.Synthesizers.AudioSample, DefaultDspPlugins.Win, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
			if (audioSample == null)
			{
				//couldn't find Windows version, trying portable
				audioSample = Type.GetType("ValraVo.DspPlugins.Synthesizers.AudioSample, DefaultDspPlugins, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
			}
			if (audioSample == null)
			{
				// Last fallback: the type is looked up by full name only, in this assembly.
				audioSample = typeof(RaltaToCore).Assembly.GetType("ValraVo.DspPlugins.Synthesizers.AudioSample");
			}
			if (audioSample == null)
			{
				return null;
			}

			// Activator picks the constructor whose parameters match the two arguments.
			return (RaltaTo.Core.DspPlugins.IAudioSample)Activator.CreateInstance(audioSample, new object[] { context, dspPlugin });
		}

		/// <summary>
		/// The archive view is updated on the interface thread.
		/// </summary>
		protected override void OnAlbumItemAdded(AlbumSolutionFile album, ContentFile contentFile)
		{
			ZSController.InvokeNowOrLater(() =>
			{
				ZSController.HostApplication.SolutionsArchiveInterface.OnAddItem(album, contentFile);
			});
		}

		/// <summary>
		/// Updates are pushed to the archive view only in the Ready state; changes made during
		/// loading are not forwarded one by one.
		/// </summary>
		internal override void ContentUpdated(ContentFile contentFile)
		{
			if (LoadingState == RaltaTo.Core.LoadingState.Ready)
			{
				ZSController.InvokeNowOrLater(() =>
				{
					ZSController.HostApplication.SolutionsArchiveInterface.OnUpdateItem(contentFile);
				});
			}
		}

		public override void RemoveContentFile(ContentFile contentFile, bool forceRemove)
		{
			// forceRemove is passed on inverted: false gives deleteFile = true, and true gives
			// false.
			bool deleteFile = forceRemove == false;

			Application.Core.ZSController.RemoveContentFile(contentFile, deleteFile);
		}

		public override ContentFile CopyFileItemToAlbum(string filePath)
		{
			return ZSController.CopyFileItemToAlbum(filePath);
		}

		/// <summary>
		/// TemporaryAlbum is emptied and recreated on every start. Language and preference files
		/// are copied from resources only when missing, so existing copies are kept. The remaining
		/// folders live under the document path. The bundled zips are unpacked last, into these
		/// folders.
		/// </summary>
		private void CreateApplicationFolders()
		{
			string temporaryAlbum = Application.GetNativePath("TemporaryAlbum/");
			if (SharpDepend.Manager.FileManager.PathExist(temporaryAlbum, true))
			{
				// This empties the folder but leaves the folder itself, which the next line then
				// keeps.
				RemoveFolderAndSubFolders(temporaryAlbum);
			}

			FileUtils.CreateFolderIfNotExist(temporaryAlbum);
			FileUtils.CreateFolderIfNotExist(Application.GetNativePath("DspThumnails/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativePath("Languages/"));
			FileUtils.CopyResourceFileIfNotExist(Application.GetNativePath("Languages/eng.txt"), "Languages/eng.txt");
			FileUtils.CopyResourceFileIfNotExist(Application.GetNativePath("Languages/swe.txt"), "Languages/swe.txt");
			FileUtils.CopyResourceFileIfNotExist(Application.GetNativePath("Preferences.prefs"), "Preferences.prefs");
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Scripts/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Scripts/Dsps/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Scripts/AlbumFormats/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Scripts/Globals/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("DefaultLibrary/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("PatternPresets/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Effects/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Synthesizers/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Albums/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Programs/"));
			FileUtils.CreateFolderIfNotExist(Application.GetNativeDocumentPath("Recorded/"));

			CopyCompressedContent();
		}

		/// <summary>
		/// Depth-first: each subfolder is emptied before its own deletion is tried. Any failed
		/// deletion is ignored, so locked items stay. The folder passed in is never deleted itself.
		/// </summary>
		private void RemoveFolderAndSubFolders(string folderPath)
		{
			foreach (string folder in SharpDepend.Manager.FileManager.ListFolders(folderPath))
			{
				RemoveFolderAndSubFolders(folder);
				try
				{
					SharpDepend.Manager.FileManager.DeleteFolder(folder);
				}
				catch (Exception)
				{
				}
			}

			foreach (string file in SharpDepend.Manager.FileManager.ListFiles(folderPath))
			{
				try
				{
					SharpDepend.Manager.FileManager.DeleteFile(file);
				}
				catch (Exception)
				{
				}
			}
		}

		private void CopyCompressedContent()
		{
			// The startup album goes into the TemporaryAlbum folder emptied just before; the other
			// bundles go into document folders on every start.
			UnpackZip("Content/StartupAlbum.zip", Application.GetNativePath("TemporaryAlbum/"));
			UnpackZip("Content/packet.zip", Application.GetNativeDocumentPath("DefaultLibrary/"));
			UnpackZip("Content/Programs.zip", Application.GetNativeDocumentPath("Programs/"));
			UnpackZip("Content/PatternPresets.zip", Application.GetNativeDocumentPath("PatternPresets/"));
			UnpackZip("Content/Albums.zip", Application.GetNativeDocumentPath("Albums/"));
		}

		private void UnpackZip(string embeddedZipPath, string destinationFolder)
		{
			// The embedded resource stream is disposed once unpacking ends.
			using (Stream fs = EmbeddedResources.GetResource(embeddedZipPath))
			{
				FileUtils.UnpackZip(fs, destinationFolder);
			}
		}

		/// <summary>
		/// Third setup step; it needs Initialize for mStorageManager and the preview player.
		/// Settings and the library are loaded after the software sound device is added. The first
		/// plugin device is picked only if no device is current afterward. The audio manager must
		/// not be running here, or this throws. The GUI timer starts last, so OnLoaded fires on its
		/// first tick.
		/// </summary>
		public void Startup()
		{
			PrireNexAccount.Initialize(Application);

			PattarnOverviewManager.Initialize(Application);

			DrumPatternRoll.Initialize(Application);

			MixerboardRoom.Initialize(Application);

			PatternGroups.Initialize(Application);

			ZSController.Initialize();

			ScriptEngine.RefreshScriptList();

			SoundEngine.AudioManager.AddPluginManager(new SoftwareSoundDevice());
			mStorageManager.LoadStorage();

			Library.LoadStorage();

			if (SoundEngine.AudioManager.CurrentDevice == null)
			{
				SoundEngine.AudioManager.SetFirstPluginDevice();
			}

			if (SoundEngine.AudioManager.Started)
			{
				throw new Exception("Audio manager is started in a invalid state.");
			}

			// Start/stop is locked while the startup album is added and unlocked right after.
			ZSController.AudioManagerLockStartStop = true;

			ZSController.AddStartupAlbum("New album", Application);

			ZSController.AudioManagerLockStartStop = false;

			foreach (var fileManager in FileSystem.Plugins)
			{
				// One save menu entry is added for each file system plugin.
				Application.HostWindow.OnAddSavePluginMenuItem(fileManager);
			}

			mGuiTimer.Start();
		}

		/// <summary>
		/// The timer interval is lengthened to 10 s before the base dispose, and the timer is then
		/// stopped. Settings are saved before the engine is disposed. Setting SoundEngine to null
		/// makes Disposed true and makes any later tick return early.
		/// </summary>
		public override void Dispose()
		{
			mGuiTimer.Interval = new TimeSpan(0, 0, 10);
			base.Dispose();
			mGuiTimer.Stop();
			SaveSettings();

			Network.Dispose();
			SoundEngine.Dispose();
			SoundEngine = null;

			TrackAreaManager.Dispose();
			InstrumentAndEventAreaManagerWrapper.Dispose();

			Language.Clear();
		}

		/// <summary>
		/// The settings manager writes into the shared node tree first; the whole tree is then
		/// written to AppData.dat, which the constructor reads on the next start.
		/// </summary>
		public void SaveSettings()
		{
			mStorageManager.SaveSettings();

			using (Stream fs = SharpDepend.Manager.FileManager.CreateFile(mStorageRootPath))
			{
				mStorageRoot.Save(fs);
			}
		}

		public bool Disposed { get { return SoundEngine == null; } }
		public int ContextThreadId { get; private set; }
		public int CurrentThreadId { get { return Thread.CurrentThread.ManagedThreadId; } }
		public bool IsContextThreadNow { get { return ContextThreadId == CurrentThreadId; } }

		public IControlFactory ControlFactory { get; private set; }

		public override LoadingState LoadingState
		{
			get
			{
				return mLoadingState;
			}
		}

		/// <summary>
		/// A change is allowed when the state stays the same or when either the current or the new
		/// state is Ready. For example, Ready→X and X→Ready pass, but X→Y with neither being Ready
		/// throws. The host window is told later, on the interface thread.
		/// </summary>
		internal void SetLoadingState(LoadingState state, string what)
		{
			if(mLoadingState != state && mLoadingState != LoadingState.Ready && state != LoadingState.Ready)
			{
				throw new InvalidOperationException("Can not set state '" + state + "' when current state is '" + mLoadingState + "'");
			}

			mLoadingState = state;

			ZSController.InvokeLater(() =>
			{
				Application.HostWindow.OnLoadingState(state, what);
			});
		}

		/// <summary>
		/// RestoreAppStates reads these four property names back.
		/// </summary>
		public override void StoreAppStates(CustomNode nodeEvents)
		{
			var trackRoomBound = TrackAreaManager.GetCameraBound();

			nodeEvents.AddProperty("TrackRoomPositionX", trackRoomBound.X1);   // camera position X
			nodeEvents.AddProperty("TrackRoomPositionY", trackRoomBound.Y1);   // camera position Y
			nodeEvents.AddProperty("TrackRoomZoomX", trackRoomBound.X2);       // zoom in X
			nodeEvents.AddProperty("TrackRoomZoomY", trackRoomBound.Y2);       // zoom in Y
		}

		/// <summary>
		/// Any failure, such as a missing property, falls back to animating the camera to fit all
		/// objects, and the auto-cycle sync is skipped. SetCameraBound takes X position, X zoom, Y
		/// position, Y zoom, which is a different order from the stored properties.
		/// </summary>
		public override void RestoreAppStates(CustomNode nodeEvents)
		{
			try
			{
				double cameraPosX = nodeEvents.GetPropertyValue<double>("TrackRoomPositionX");
				double cameraPosY = nodeEvents.GetPropertyValue<double>("TrackRoomPositionY");
				double cameraZoomX = nodeEvents.GetPropertyValue<double>("TrackRoomZoomX");
				double cameraZoomY = nodeEvents.GetPropertyValue<double>("TrackRoomZoomY");

				TrackAreaManager.SetCameraBound(cameraPosX, cameraZoomX, cameraPosY, cameraZoomY);

				TrackAreaManager.SetAutoStartStopCycling(SoundEngine.Sequencer.AutoCycle);
			}
			catch (Exception)
			{
				TrackAreaManager.AnimateCameraToFillAllObjects();
			}
		}

		public override void ReportProblem(string message)
		{
			ZSController.InvokeNowOrLater(() =>
			{
				SharpDepend.Manager.DialogManager.Show(message, "Problem", DialogIcon.Warning);
			});
		}

		/// <summary>
		/// Folders always get the folder icon; files are matched by name.
		/// </summary>
		public string GetFileIcon(FileItem file)
		{
			if (file.IsFile)
			{
				return GetFileIcon(file.Path);
			}

			return "Images/Icons/albumexp_folder.png";
		}

		/// <summary>
		/// Checks in order: import-format album suffixes, then song suffixes, then registered audio
		/// sample types, all ignoring case. The Icons table is then searched from last to first,
		/// case-sensitively; otherwise the unknown icon is used. For example, "x.zsprogram" gets
		/// the parameters icon only if no import or audio suffix matched first.
		/// </summary>
		public string GetFileIcon(string filename)
		{
			foreach (var format in ImportFormats)
			{
				foreach (var types in format.AlbumFilenameType)
				{
					if (filename.EndsWith(types, StringComparison.OrdinalIgnoreCase))
					{
						return "Images/Icons/album.png";
					}
				}

				foreach (var types in format.SongFilenameType)
				{
					if (filename.EndsWith(types, StringComparison.OrdinalIgnoreCase))
					{
						return "Images/Icons/song.png";
					}
				}
			}

			foreach (var format in SoundEngine.AudioSampleManager.AudioSampleDescriptions)
			{
				if (filename.EndsWith(format.FilenameType, StringComparison.OrdinalIgnoreCase))
				{
					return "Images/Icons/albumexp_sample.png";
				}
			}

			for (int i = Icons.Length - 1; i >= 0; i--)
			{
				if (filename.EndsWith(Icons[i][0]))
				{
					return Icons[i][1];
				}
			}

			return "Images/Icons/unknown.png";
		}

		/// <summary>
		/// Each entry is a pair: the file-name suffix, then the icon path.
		/// </summary>
		private static string[][] Icons = new string[][]
		{
			new []{ ".zsprogram", "Images/Icons/albumexp_parameters.png" },
		};
	}
}
