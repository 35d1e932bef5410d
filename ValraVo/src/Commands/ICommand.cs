using System;
using System.Collections.Generic;

namespace ValraVo.Commands
{
	public delegate void CommandAction(ICommand command);

	/// <summary>
	/// Undoable unit; ParentCommand and SubCommands let commands nest as a tree.
	/// </summary>
	public interface ICommand
		: IDisposable
	{
		Object[] ReferenceObjects { get; }

		ICommand ParentCommand { get; }
		IList<ICommand> SubCommands { get; }

		/*
		 * Called when the DO change takes effect
		 */
		void DoExecute();

		/*
		 * Called when the UnDO change takes effect
		 */
		void DoUnExecute();
	}
}
