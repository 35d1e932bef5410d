/*
 * Keys for dialog texts, each equal to its own constant name. They come in title and body pairs
 * for deleting mixer channels or patterns and for saving before adding a song.
 */
using System;

namespace ValraVo.Languages
{
    public static class CommonLanguage
    {
        public const String DELETE_MIXER_CHANNEL_TITLE = "DELETE_MIXER_CHANNEL_TITLE";
        public const String DELETE_MIXER_CHANNEL = "DELETE_MIXER_CHANNEL";
        public const String DELETE_PATTERN_TITLE = "DELETE_PATTERN_TITLE";
        public const String DELETE_PATTERN = "DELETE_PATTERN";
        public const String SAVE_BEFORE_ADD_NEW_SONG_TITLE = "SAVE_BEFORE_ADD_NEW_SONG_TITLE";
        public const String SAVE_BEFORE_ADD_NEW_SONG = "SAVE_BEFORE_ADD_NEW_SONG";
    }
}
