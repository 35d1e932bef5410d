/*
 * Exposes an editor's document text and an event that carries changed text.
 */
using System;

namespace SharpDepend.XamarinForms.Controls
{
	public interface ICodeEditor
	{
		event EventHandler<string> TextChanged;

		string Document { set; get; }
	}
}
