/*
 * Holds the switches that choose between native and managed effect processing. At type
 * initialization it checks whether the native library can be used by creating and deleting one
 * native reverb instance.
 */
using System;
using PrireNex.DefaultDspPlugins.Effects;

namespace DefaultDspPluginsLib
{
    public static class NativeSoundEngineDllImport
    {
        public const string Dll = "PrireNexSoundEngineNativeLib.dll";
        public static bool UseBenchmarking { get; set; } = false;
        /// <summary>
        /// On where the native library loads; off, the effects run on their managed kernels.
        /// </summary>
        public static bool UseNativeProcessing { get; set; } = NativeLibraryLoads();

        static bool NativeLibraryLoads()
        {
            // Only a missing library, a missing entry point or a wrong binary format counts as
            // unavailable; any other exception escapes the static initializer.
            try
            {
                Reverb.Effect_Reverb_Delete(Reverb.Effect_Reverb_Create());
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
        }
    }
}
