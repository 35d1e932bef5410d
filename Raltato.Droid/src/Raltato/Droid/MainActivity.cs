/*
 * Android launcher activity that builds the shared cross-platform application once per process,
 * hosts it through Xamarin Forms, and acts as its platform wrapper for paths, display scale, back
 * handling and exit. OnCreate installs the license wrapper and fullscreen flag every time. It then
 * either reattaches the cached application and restarts its audio, or initialises the dependency
 * managers, Forms, audio drivers and version before loading a new application. Touches are copied
 * to the multitouch manager before normal dispatch. The static application instance outlives
 * activity recreation until RequestExit clears it and kills the process.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using PrireNex_3;

namespace Raltato.Droid
{
	[Activity (Label = "Caltenex Studio 2016", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity, IPlatformWrapper
	{
		private double mScaleFactor;
		private Wrappers.License mLicense;

		/// <summary>
		/// Static, so it survives the activity being destroyed and recreated in the same process;
		/// OnCreate reloads it instead of building a second application.
		/// </summary>
		private static App InstanceAlreadyCreated;

		protected override void OnCreate (Bundle bundle)
		{
			// Runs before the reuse check, so every activity instance gets its own license
			// wrapper.
			ValraVo.Utils.LicenseManager.License = mLicense = new Wrappers.License (this);

			Window.AddFlags (Android.Views.WindowManagerFlags.Fullscreen);

			base.OnCreate (bundle);

			if (InstanceAlreadyCreated != null)
			{
				LoadApplication (InstanceAlreadyCreated);
				InstanceAlreadyCreated.Core.SoundEngine.AudioManager.Start ();
				return;
			}

			mScaleFactor = Resources.DisplayMetrics.ScaledDensity;

			var systemSpecifications = ValraVo.Debug.SystemSpecification.Specifications;

			OneDrive.CustomImplementation.OnCreateCustomHttpClientHandler += () => { return new ModernHttpClient.NativeMessageHandler (); };

			ValraVo.Debug.ZSDebug.OnLog += ZSDebug_OnLog;

			SharpDepend.Android.Manager.Init (this);

			// Placed after the scale factor is read, because the manager is built with it.
			SharpDepend.Manager.MultiTouch = new Wrappers.MultiTouchManager ((float)mScaleFactor);

			SharpDepend.XamarinForms.Manager.Init ();

			// Forms must be initialised before LoadApplication below.
			Xamarin.Forms.Forms.Init (this, bundle);

			var audioIOList = new System.Collections.Generic.List<SoundEngine3.AudioIO.BaseAudioDriver> ();

			audioIOList.Add (new Wrappers.SoundEngineAdapter (this));
			audioIOList.Add (new Wrappers.OpenSLESRenderer (this));

			var versionStringArray = PackageManager.GetPackageInfo (PackageName, 0).VersionName.Split ('.');

			var version = new Version (int.Parse (versionStringArray [0]), int.Parse (versionStringArray [1]),
				int.Parse (versionStringArray [2]), int.Parse (versionStringArray [3]));

			var application = AppStart.GetMainPage (this, audioIOList, version);

			// 40 ms, about 25 GUI updates per second.
			application.Core.GUIUpdateInterval = new TimeSpan (0 , 0, 0, 0, 40);

			LoadApplication (application);

			application.Core.SoundEngine.MidiHandler.AddPluginManager( new Wrappers.MidiDeviceAdapter31 (this) );

			// Cached only after loading succeeds, so an exception earlier leaves nothing to reuse.
			InstanceAlreadyCreated = application;
		}

		/// <summary>
		/// Last collection count seen per GC generation, compared on each render to find new
		/// collections.
		/// </summary>
		private int[] generations = new int[32];
		private int collected = 0;
		private  ValraVo.Graphics.Components.Label m_label;

		/// <summary>
		/// Adds each generation's new collections to a running total and draws it in red, then
		/// draws the stopwatch memory report as rows spaced 40 px apart from y = 50. Example:
		/// generation 0 going from 10 to 13 adds 3 to the total.
		/// </summary>
		private void TrackAreaManager_OnRenderEnd (SharpDepend.IGraphicsDevice obj, ValraVo.Graphics.Components.Label debugLabel)
		{
			for (int i = 0; i < System.GC.MaxGeneration; ++i) 
			{
				var count = System.GC.CollectionCount (i);
				if (generations [i] != count) 
				{
					collected += count - generations [i];
				}
				generations [i] = count;
			}

			var parent = new ValraVo.Graphics.Components.Parent ();
			parent.SetResolution (obj.RenderWidth, obj.RenderHeight);

			debugLabel.X = 0;
			debugLabel.Y = 0;
			debugLabel.Width = 512;
			debugLabel.Height = 512;
			debugLabel.TextColor = SharpDepend.Datatypes.Color.Red;
			debugLabel.Text = SharpDepend.Utils.Math.ToStringFast (collected);
			debugLabel.Render (obj, parent);

			var snapshot = SharpDepend.Manager.StopwatchManager.GetMemorySnapshotsReport();
			int i2 = 0;
			lock (SharpDepend.Manager.StopwatchManager) {
				foreach (var kvp in snapshot) 
				{
					debugLabel.X = 0;
					debugLabel.Y = 50 + i2 * 40;
					debugLabel.Text = kvp.Key;

					debugLabel.X = 150;
					debugLabel.Y = 50 + i2 * 40;
					debugLabel.Text = kvp.Value;
					debugLabel.Render (obj, parent);
					++i2;
				}
			}
		}

		protected override void OnActivityResult (int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
		{
			mLicense.OnActivityResult (requestCode, resultCode, data);
		}

		protected override void OnDestroy ()
		{
			if (mLicense != null)
			{
				mLicense.Disconnect ();
			}

			base.OnDestroy ();
		}

		void ZSDebug_OnLog (string message)
		{
			Android.Util.Log.Debug ("Caltenex Studio Log", message);
		}

		public override bool DispatchTouchEvent (MotionEvent e)
		{
			// Every pointer is recorded before normal dispatch continues. Only the pointer that
			// went up or down gets that action, and the others are recorded as moves.
			for (int i = 0; i < e.PointerCount; ++i)
			{
				var x = e.GetX (i);
				var y = e.GetY (i);
				var id = e.GetPointerId (i);
				var action = e.ActionMasked;
				var actionIndex = e.ActionIndex;
				if (i != actionIndex && (action == MotionEventActions.PointerUp || action == MotionEventActions.PointerDown))
					action = MotionEventActions.Move;
				Wrappers.MultiTouchManager.MultiTouch.AddTouchInfo (id, x, y, action);
			}
			return base.DispatchTouchEvent (e);
		}

		/// <summary>
		/// Sticky: once set after a storage failure, external storage is treated as unwritable for
		/// this activity's lifetime.
		/// </summary>
		bool mExternalWritaableError;
		bool IsExternalStorageWritable ()
		{
			if (mExternalWritaableError) {
				return false;
			}

			string state = Android.OS.Environment.ExternalStorageState;
			if (Android.OS.Environment.MediaMounted == state) {
				return true;
			}
			return false;
		}


		/// <summary>
		/// Resolves against the app's private personal folder.
		/// </summary>
		public string GetNativePath (string relativePath)
		{
			return System.IO.Path.Combine (System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal), relativePath);
		}

		public string GetNativeDocumentPath (string relativePath)
		{
			// At most two attempts: the first failure sets the flag and retries with the personal
			// folder; a second failure throws, wrapping the exception.
			while (true) {
				try {
					string path = null;
					if (IsExternalStorageWritable ()){
						path = ApplicationContext.GetExternalFilesDir (null).AbsolutePath;
					} else {
						path = System.IO.Path.Combine (System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal), string.Empty);
					}

					// For example relativePath "Songs" gives ".../Caltenex Studio/Songs", created
					// if missing.
					var folder = path + "/Caltenex Studio/" + relativePath;
					if (!SharpDepend.Manager.FileManager.PathExist (folder, true)) {
						SharpDepend.Manager.FileManager.CreateFolder (folder);
					}

					return folder;
				} catch (Exception ex) {
					if (mExternalWritaableError) {
						throw new Exception ("IO write error", ex);
					}
					mExternalWritaableError = true;
				}
			}
		}

		public double GetDPIScale ()
		{
			return mScaleFactor;
		}

		public event Func<bool> OnBackPressedInMainPage;

		/// <summary>
		/// While the application is on its main page, back goes only to subscribers and never to
		/// the base, so the activity is not closed; their returned bool is ignored.
		/// </summary>
		public override void OnBackPressed ()
		{
			if (InstanceAlreadyCreated != null && InstanceAlreadyCreated.IsInMainPage) {
				if (OnBackPressedInMainPage != null)
					OnBackPressedInMainPage.Invoke ();
			} else {
				base.OnBackPressed ();
			}
		}

		public void RequestExit ()
		{
			// Clears the cached application and handlers so no later OnCreate could reuse them,
			// then finishes and kills the process.
			mScaleFactor = 0;
			mLicense = null;

			InstanceAlreadyCreated = null;
			OnBackPressedInMainPage = null;

			this.Finish ();
			Android.OS.Process.KillProcess (Android.OS.Process.MyPid ());
		}

		public void LoadPlugins (ValraVo.IValraVoApplication application)
		{
			// Plugins are loaded by the manual loader directly into the given application.
			ManualPluginLoader.Load (application);
		}
	}
}
