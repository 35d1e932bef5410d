/*
 * Holds a chat peer's alias and the time it was last refreshed; ToString appends a
 * connection-problem marker once that time is more than 60 seconds old.
 */
using System;
using SharpDepend;
using ValraVo.Network.Messages;
namespace ValraVo.Network.Chat
{
    public class NetworkUser
    {
        public string Alias { get; set; }

        public DateTime TimeSinceUpdated { get; set; }

        public NetworkUser(UserMessage message)
        {
            Alias = message.Alias.Text;
            TimeSinceUpdated = DateTime.Now;
        }

        public override string ToString()
        {
            if ((DateTime.Now - TimeSinceUpdated).TotalSeconds > 60)
            {
                return Alias + "(Connection problem)";
            }
            return Alias;
        }
    }
}
