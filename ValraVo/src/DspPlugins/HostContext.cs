/*
 * Gives plugins a narrow view of the running application. It exposes the open album's files, name
 * and folder, the sound engine context, the library, timing, display scale and product details. It
 * also offers content lookup and preview for file items. Every property reads through the
 * application on each access, so values follow whichever song is current at that moment rather
 * than the one open when the context was created.
 */
using System;
using System.Collections.Generic;
using RaltaTo.Core.DspHost;
using SoundEngine3;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;
using ValraVo.TrackArea;
using RaltaTo.Core;


namespace ValraVo.DspPlugins
{
    public class HostContext
    {
        IValraVoApplication mApplication;

        internal IValraVoApplication Application
        {
            get { return mApplication; }
        }

        public HostContext(IValraVoApplication application)
        {
            mApplication = application;
        }


        public IEnumerable<SolutionFile> AlbumFiles
        {
            // Reads CurrentSong.RootAlbum on every call, as do the filename and folder properties,
            // so each of them depends on a song being loaded.
            get { return this.mApplication.Core.CurrentSong.RootAlbum.Paths; }
        }

        public SoundEngineContext SoundEngineContext
        {
            get { return this.mApplication.Core.SoundEngine.SoundEngineContext; }
        }

        public double DPIScaleFactor
        {
            get { return mApplication.GetDPIScale(); }
        }
        public string AlbumFilename
        {
            get { return mApplication.Core.CurrentSong.RootAlbum.Filename; }
        }

        public string AlbumFolder
        {
            get { return mApplication.Core.CurrentSong.RootAlbum.SolutionFolder; }
        }

        public LibraryManager Library
        {
            get { return this.mApplication.Core.Library; }
        }

        public ITimeInfo Time
        {
            get { return this.mApplication.Core.Time; }
        }

        public string ProductName
        {
            get { return mApplication.GetProductName(); }
        }

        public Version ProductVersion
        {
            get { return mApplication.GetVersion(); }
        }


        public ContentFile GetContentFileByFileItem(FileItem file)
        {
            // Both file-item methods forward to the application's controller without extra checks.
            return mApplication.Core.ZSController.GetContentFileByFileItem(file);
        }
        public void PreviewFileItem(FileItem file)
        {
            mApplication.Core.ZSController.PreviewFileItem(file);
        }

    }
}
