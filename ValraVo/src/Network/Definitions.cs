using System;

namespace ValraVo.Network
{
	/// <summary>
	/// Definitions used between the networking servers
	/// and clients.
	/// </summary>
    public static class Definitions
    {
        /// <summary>
        /// Group address in the IPv4 multicast range; servers and clients must use the same one.
        /// </summary>
        public const String MulticastIp = "239.0.0.222";
        public const ushort  MulticastPort = 2224;
        public const ushort DefaultServerPort = 2105;

        /// <summary>
        /// Setting: the group servers announce on and clients listen to (MulticastIp unless set;
        /// runs and tests on one machine set 127.0.0.1).
        /// </summary>
        public static String MulticastGroup = MulticastIp;

        /// <summary>
        /// Setting: the address a started server listens on (all interfaces unless set).
        /// </summary>
        public static String ServerListenIp = "0.0.0.0";
    }
}
