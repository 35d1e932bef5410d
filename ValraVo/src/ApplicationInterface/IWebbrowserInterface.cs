/*
 * Browser page that can post parameters to a URL or redirect, and that raises an event when its
 * address changes.
 */
using System;
using ValraVo.Network;

namespace ValraVo.ApplicationInterface
{
    public interface IWebbrowserInterface : IPage
    {
        void Post(String url, params PostParameter[] parameters);
        
        void Redirect(String url);

        event EventHandler<WebUriChanged> OnWebUriChanged;
    }
}
