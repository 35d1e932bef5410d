/*
 * Contract for a page that is told when network users connect, disconnect or go idle, and when one
 * of them sends a chat message.
 */
using ValraVo.Network.Chat;
using ValraVo.PageControls;
using ValraVo.Network;

namespace ValraVo.ApplicationInterface
{
	public interface INetworkingInterface : IPage
	{
		void OnConnectedUser(NetworkUser user);
		void OnDisconnectedUser(NetworkUser user);
		void OnIdleUser(NetworkUser user);
		void OnMessageReceived(NetworkUser user, string message);
	}
}
