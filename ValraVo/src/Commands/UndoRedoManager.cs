using System;
using System.Collections.Generic;
using System.Linq;
using SharpDepend.Storage;
using ValraVo.Commands.BuiltInCommands;

namespace ValraVo.Commands
{
    /// <summary>
    /// Managers UNDO and REDO commands within caltenex3host.
    /// </summary>
    public class UndoRedoManager
    {
        /// <summary>
        /// List of commands to remove.
        /// </summary>
        List<ICommand> mRemoveHelperList;

        /// <summary>
        /// A list of redo commands.
        /// </summary>
        ItsAlmostAStack<ICommand> mRedoCommands;

        /// <summary>
        /// A list of undo commands.
        /// </summary>
        ItsAlmostAStack<ICommand> mUndoCommands;

        /// <summary>
        /// Enables or disables commands to be saved.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// Invoked whenever an undo action has been sucessfully finished.
        /// </summary>
        /// <remarks> Invokes a CommandAction(ICommand command) </remarks>
        public event CommandAction OnUndo;

        /// <summary>
        /// Invoked whenever a redo action has been sucessfully finished.
        /// </summary>
        /// <remarks> Invokes a CommandAction(ICommand command) </remarks>
        public event CommandAction OnRedo;

        /// <summary>
        /// Invoked whenever a command has been run.
        /// </summary>
        /// <remarks> Invokes a CommandAction(ICommand command) </remarks>
        public event CommandAction OnCommandRun;
		
        /// <summary>
        /// Returns a new instance of UndoRedoManager
        /// </summary>
        public UndoRedoManager()
        {
            // Scratch list reused by RemoveCommandsReferencedToObject and emptied after each pass.
            mRemoveHelperList = new List<ICommand>(32);
            // Capacities are starting sizes, not limits, so the history depth is unbounded.
            mRedoCommands = new ItsAlmostAStack<ICommand>(1024);
            mUndoCommands = new ItsAlmostAStack<ICommand>(1024);
            Enable = true;
        }

        /// <summary>
        /// Resets the undoredo commands.
        /// </summary>
        public void Reset()
        {
            // Disposes every command on both stacks, unlike ResetWithoutDisposing.
            Clear(mUndoCommands);
            Clear(mRedoCommands);
        }

        /// <summary>
        /// Resets the undoredo commands.
        /// </summary>
        public void ResetWithoutDisposing()
        {
            // Commands are dropped without Dispose, so anything they own stays alive.
            mUndoCommands.Clear();
            mRedoCommands.Clear();
        }

        /// <summary>
        /// Adds a command and runs its Execute method.
        /// </summary>
        /// <param name="command">The command to run.</param>
        /// <exception cref="ArgumentNullException"><paramref name="command"/> is null.</exception>
        /// <exception cref="PrireNexHostException">The command was already added.</exception>
        public void AddAndRunCommand(ICommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // Only top-level entries of the undo stack are checked, using Equals. The redo stack
            // and merged commands are not searched.
            if (mUndoCommands.Contains(command))
                throw new PrireNexHostException("Command already added.");

            // With Enable false the command still runs, but it is not recorded and the redo
            // history is kept.
            if (Enable)
            {
                // Pushed before running, so a command that throws in DoExecute is already on the
                // undo stack.
                mUndoCommands.Push(command);
                // A new edit ends the redo branch. These commands are cleared here without being
                // disposed.
                mRedoCommands.Clear();
            }

            command.DoExecute();

            if (OnCommandRun != null)
                OnCommandRun(command);
        }

        /// <summary>
        /// Adds a command without runnning the execute method.
        /// </summary>
        /// <param name="command">The command to add.</param>
        /// <exception cref="ArgumentNullException"><paramref name="command"/> is null.</exception>
        /// <exception cref="PrireNexHostException">The command was already added.</exception>
        public void AddWithoutRunCommand(ICommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            if (mUndoCommands.Contains(command))
                throw new PrireNexHostException("Command already added.");

            if (Enable)
            {
                mUndoCommands.Push(command);
                // Here the dropped redo commands are disposed.
                Clear(mRedoCommands);
            }
        }

        /// <summary>
        /// Performs a Redo action.
        /// </summary>
        public void Redo()
        {
            Redo(1);
        }

        /// <summary>
        /// Performs multiple Redo actions.
        /// </summary>
        /// <param name="levels">The number of parent levels to redo.</param>
        public void Redo(int levels)
        {
            // Levels of zero or less do nothing. The loop stops early once the redo stack is
            // empty.
            for (int i = 1; i <= levels; i++)
            {
                if (mRedoCommands.Count == 0)
                    return;

                var command = mRedoCommands.Pop();
                // Runs before being pushed to the undo stack, so the command is on neither stack
                // while it executes.
                command.DoExecute();

                mUndoCommands.Push(command);
                if (OnRedo != null)
                    OnRedo(command);
            }
        }

        /// <summary>
        /// Performs an Undo action.
        /// </summary>
        public void Undo()
        {
            Undo(1);
        }

        /// <summary>
        /// Performs multiple Undo actions.
        /// </summary>
        /// <param name="levels">The number of parent levels to Undo.</param>
        public void Undo(int levels)
        {
            // Same rules as Redo: non-positive levels do nothing, and the loop stops when the undo
            // stack runs out.
            for (int i = 1; i <= levels; i++)
            {
                if (mUndoCommands.Count == 0)
                    return;

                var command = mUndoCommands.Pop();
                command.DoUnExecute();

                mRedoCommands.Push(command);

                if (OnUndo != null)
                    OnUndo(command);
            }
        }

        /// <summary>
        /// Drops every command, top-level or merged, whose reference objects include the given
        /// object, from both stacks. It then drops top-level commands left with no references and
        /// no sub-commands. Matches are collected first because removing from a list while
        /// enumerating it throws.
        /// </summary>
        internal void RemoveCommandsReferencedToObject(object referenceObject)
        {
            foreach (var command in mUndoCommands)
            {
                GetCommandsReferencedToObject(mRemoveHelperList, command, referenceObject);
            }

            foreach (var command in mRemoveHelperList)
            {
                RemoveItemFrom(command, mUndoCommands);
            }

            mRemoveHelperList.Clear();

            foreach (var command in mRedoCommands)
            {
                GetCommandsReferencedToObject(mRemoveHelperList, command, referenceObject);
            }

            foreach (var command in mRemoveHelperList)
            {
                RemoveItemFrom(command, mRedoCommands);
            }

            mRemoveHelperList.Clear();

            // Second pass: a group such as an EmptyCommand whose children were all removed above
            // now carries nothing, so it is discarded too.
            foreach (var command in mUndoCommands)
            {
                if (command.ReferenceObjects.Length == 0)
                {
                    if (command.SubCommands == null || command.SubCommands.Count == 0)
                    {
                        mRemoveHelperList.Add(command);
                    }
                }
            }

            foreach (var removeItem in mRemoveHelperList)
            {
                RemoveItemFrom(removeItem, mUndoCommands);
            }

            mRemoveHelperList.Clear();
            
            foreach (var command in mRedoCommands)
            {
                if (command.ReferenceObjects.Length == 0)
                {
                    if (command.SubCommands == null || command.SubCommands.Count == 0)
                    {
                        mRemoveHelperList.Add(command);
                    }
                }
            }

            foreach (var removeItem in mRemoveHelperList)
            {
                RemoveItemFrom(removeItem, mRedoCommands);
            }

            mRemoveHelperList.Clear();
        }

        /// <summary>
        /// Disposes first, then removes the item from the stack. An item not found there is taken
        /// to be a merged command and is removed from its parent's sub-command list.
        /// </summary>
        private void RemoveItemFrom(ICommand item, ItsAlmostAStack<ICommand> from)
        {
            item.Dispose();
            if(!from.Remove(item))
            {
                if (item.ParentCommand.SubCommands == null)
                    return;

                if (!item.ParentCommand.SubCommands.Remove(item))
                    throw new Exception("Unable to remove unod/redo object.");
            }
        }

        /// <summary>
        /// Walks the merged tree depth first, so a nested command that matches is collected even
        /// when its parent does not.
        /// </summary>
        private void GetCommandsReferencedToObject(List<ICommand> output, ICommand command, object referenceObject)
        {
            if (command.ReferenceObjects.Contains(referenceObject))
                output.Add(command);

            if (command.SubCommands != null)
            {
                foreach (var sub in command.SubCommands)
                {
                    GetCommandsReferencedToObject(output, sub, referenceObject);
                }
            }
        }

        /// <summary>
        /// Disposes each command before emptying the stack. Merged commands are disposed through
        /// BaseCommand.Dispose.
        /// </summary>
        private static void Clear(ItsAlmostAStack<ICommand> commands)
        {
            foreach (var command in commands)
            {
                command.Dispose();
            }

            commands.Clear();
        }
    }
}
