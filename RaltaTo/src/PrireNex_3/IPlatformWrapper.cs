/*
 * Gathers the platform-specific services the shared app needs: plugin loading, path resolution,
 * display scale, back-button handling and exit.
 */
using System;
using ValraVo;

namespace PrireNex_3
{
    public interface IPlatformWrapper
    {
        void LoadPlugins(IValraVoApplication application);
        string GetNativePath(string relativePath);
        string GetNativeDocumentPath(string relativePath);
        double GetDPIScale();
        event Func<bool> OnBackPressedInMainPage;
        void RequestExit();
    }
}
