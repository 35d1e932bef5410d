/*
 * Delegate reporting an available version for a platform, along with its download URL.
 */
using System;
using SharpDepend;
using ValraVo.Misc;

namespace ValraVo.Network
{
    public delegate void AvailableDesktopVersionInfo(
        Platform platform,
        Version version,
        String downloadUrl);
}
