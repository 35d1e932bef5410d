using MidiFormats;
using SoundEngine3.AudioFile;
using RaltaTo.Core;
using ValraVo;

namespace PrireNex_3
{
    public static class ManualPluginLoader
    {
        /// <summary>
        /// Registers MIDI export and import formats and the Ogg and MP3 sample decoders.
        /// application.Core must be a RaltaToContext, or the casts throw.
        /// </summary>
        public static void Load(IValraVoApplication application)
        {
            ((RaltaToContext)application.Core).AddExportFormat(new MidiExporterFormat());
            ((RaltaToContext)application.Core).AddImportFormat(new MidiExporterImporterFormat());
            application.Core.SoundEngine.AudioSampleManager.RegisterAudioSample(new NOggFileDescription());
            application.Core.SoundEngine.AudioSampleManager.RegisterAudioSample(new FlacBoxCodec.Mp3FileDescription());
        }
    }
}
