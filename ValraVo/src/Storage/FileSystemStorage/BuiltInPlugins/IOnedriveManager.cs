/*
 * Factory that creates a OneDrive control from a client id and a client secret.
 */
using System;

namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
    public interface IOnedriveManager
    {
        IOnedriveControl CreateControl(
            String clientId,
            String clientSecret);
    }
}
