/*
 * Wraps a script that serves as an album import and export format. The constructor registers the
 * album and format types, stores a template whose AlbumImportExport class has static stub methods,
 * and calls ApplyCode. Each public member below reaches one of those methods by name through
 * Invoke, passes its arguments on and casts the returned object. Renaming a template method or
 * changing its parameters means changing the matching string and argument list here.
 */
using RaltaTo.Core.Album;
using RaltaTo.Core.Formats;
namespace ValraVo.Scripts.BaseScript
{
    public class SolutionExportImportScript : Script
    {
        private IValraVoApplication mApplication;

        public SolutionExportImportScript(IValraVoApplication application, string filePath)
            : base(application, filePath)
        {
            mApplication = application;

            RegisterType(typeof(RaltaTo.Core.Formats.BaseImportFormat));
            RegisterType(typeof(RaltaTo.Core.Album.Song));
            RegisterType(typeof(IValraVoApplication));
            RegisterType(typeof(RaltaTo.Core.Album.AlbumSolutionFile));

            StartupScriptDocument = @"
using System;
using ValraVo;

public class Script
{
    public void Main(ScriptContext context)
    {
        ZDebug.WriteLine(""Format script called."");
    }
}

public class AlbumImportExport
{
    public static string GetFormatName()
    {
        return ""My import export class"";
    }

    public static Version GetFormatVersion()
    {
        return null;
    }

    public static void Initialize(IValraVoApplication application)
    {
        
    }

    public static AlbumSolutionFile OpenSolution(string filePath)
    {
        return new AlbumSolutionFile(filePath, ZDebug.Application.Core);
    }

    public static void SaveSolution(AlbumSolutionFile album, string filePath)
    {
        
    }

    public static Song OpenSong(AlbumSolutionFile inSolution, string filePath)
    {
        return null;
    }

    public static void SaveSong(Song song, string filePath)
    {
        
    }
}
";

            ApplyCode();
        }

        //#############################################
        // All functions that can be used.
        public string FormatName
        {
            get
            {
                // The template returns a fixed name, and the cast expects a string.
                return (string)Invoke("AlbumImportExport.GetFormatName");
            }
        }

        public System.Version FormatVersion
        {
            get
            {
                // With the template text unchanged, the script method returns null, so this
                // property is null.
                return (System.Version)Invoke("AlbumImportExport.GetFormatVersion");
            }
        }

        public void Initialize(IValraVoApplication application)
        {
            Invoke("AlbumImportExport.Initialize", application);
        }

        public AlbumSolutionFile OpenAlbum(string filePath)
        {
            // The template's OpenSolution builds a new AlbumSolutionFile from the path, using
            // ZDebug.Application.Core.
            return (AlbumSolutionFile)Invoke("AlbumImportExport.OpenSolution", filePath);
        }

        public void SaveAlbum(AlbumSolutionFile album, string filePath)
        {
            Invoke("AlbumImportExport.SaveSolution", album, filePath);
        }

        public Song OpenSong(AlbumSolutionFile inSolution, string filePath)
        {
            // With the template text unchanged, the script's OpenSong returns null, so this does
            // too.
            return (Song)Invoke("AlbumImportExport.OpenSong", inSolution, filePath);
        }

        public void SaveSong(Song song, string filePath, bool empty)
        {
            Invoke("AlbumImportExport.SaveSong", song, filePath);
        }
    }
}
