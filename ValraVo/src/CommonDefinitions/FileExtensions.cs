/*
 * File name extensions for the application's document types. Each type is given bare, again with a
 * leading dot, and some also as a file dialog filter.
 */
using System;

namespace ValraVo.CommonDefinitions
{
    public static class FileExtensions
    {
        public const String AlbumFile = "zssln";
        public const String SongFile = "zssong";
        public const string ProgramFile = "zsprogram";
        public const string PatternPreset = "zspattern";
        public const string Template = "zstemplate";
        
        public const String DotAlbumFile = ".zssln";
        public const String DotSongFile = ".zssong";
        public const String DotProgramFile = ".zsprogram";
        public const string DotPatternPreset = ".zspattern";
        public const string DotTemplate = ".zstemplate";

        /// <summary>
        /// Filters use the Description|*.ext form. AlbumAndSongExtension joins two such pairs with
        /// a bar, giving Album solution|*.zssln|Song file|*.zssong, so a dialog offers the two
        /// types as separate choices.
        /// </summary>
        public const String AlbumExtension = "Album solution|*.zssln";
        public const String SongExtension = "Song file|*.zssong";
        public const String AlbumAndSongExtension = AlbumExtension + "|" + SongExtension;
        public const string ProgramExtension = "Dsp program|*.zsprogram";
    }
}
