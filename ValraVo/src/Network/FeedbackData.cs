/*
 * Feedback message with a header and text, plus a flag and an email address for being contacted.
 */
using System;

namespace ValraVo.Network
{
	public struct FeedbackData
	{
		public String Header;
		public String Message;
		public bool Contact;
		public String ContactEmail;
	}
}
