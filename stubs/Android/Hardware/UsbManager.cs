// Stand-in for Android.Hardware.Usb (Mono.Android): the USB host, with no devices attached.
using System.Collections.Generic;

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        public IDictionary<string, UsbDevice> DeviceList { get; } = new Dictionary<string, UsbDevice>();
    }

    public class UsbDevice : Java.Lang.Object
    {
        public string DeviceName { get; set; }
    }
}
