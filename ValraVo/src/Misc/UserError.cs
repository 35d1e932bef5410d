using System;
using SharpDepend;

namespace ValraVo.Misc
{
	/// <summary>
	/// Handles the error can tells the user.
	/// </summary>
	public static class UserError
	{
		/// <summary>
		/// Shows the user's message followed by the exception message in a warning dialog.
		/// </summary>
		public static void Error(Exception error, string userMessage)
		{
			string fullError = userMessage + "\nError:" + error.Message;
			Manager.DialogManager.Show(fullError, "Error", DialogIcon.Warning);
		}
	}
}
