namespace DefaultDspPluginsLib
{
    public static class NativeSoundEngineDllImport
    {
        public const string Dll = "PrireNexSoundEngineNativeLib.dll";
        /// <summary>
        /// When this is true, Sidechaining runs both engines regardless of UseNativeProcessing.
        /// </summary>
        public static bool UseBenchmarking { get; set; } = false;
        public static bool UseNativeProcessing { get; set; } = true;
    }
}
