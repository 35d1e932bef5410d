/*
 * Event data carrying a URI string for web URI changes.
 */
namespace ValraVo.ApplicationInterface
{
    using System;

    public class WebUriChanged : EventArgs
    {
        public WebUriChanged()
        {
        }

        public string Uri { get; set; }
    }
}
