/*
 * Toolbar page that is told of transport and recording actions, tempo and global pitch changes,
 * status text with an alpha, and the login name.
 */
using System;

namespace ValraVo.ApplicationInterface
{
	public interface IToolbarInterface : IPage
	{
		void OnPlay();
		void OnPause();
		void OnStop();
		void OnRecord();
		void OnStopRecord();
		void OnTempoChanged(double value);
		void OnGlobalPitchChanged(double value);

        void OnUserInfo(String info, double alpha);
        void OnLoggedAs(String loggedAs);
	}
}
