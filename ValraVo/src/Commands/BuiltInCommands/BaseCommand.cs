using System;
using System.Collections.Generic;

namespace ValraVo.Commands.BuiltInCommands
{
    /// <summary>
    /// Represets a base command of sorts.
    /// </summary>
    public abstract class BaseCommand : ICommand, IDisposable
    {
        /// <summary>
        /// All the merged Redo/undo commands that are merged with this one.
        /// </summary>
        List<ICommand> mMergedCommands;

        /// <summary>
        /// Which objects this command refers to.
        /// </summary>
        object[] mReferenceObjects;

        /// <summary>
        /// True if disposed has been called.
        /// </summary>
        bool mHasBeenDisposed;


        /// <inheritdoc/>
        public abstract object[] ReferenceObjects { get; }

        /// <summary>
        /// Executes the given command.
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// Performs the undo action.
        /// </summary>
        protected abstract void UnExecute();

        /// <summary>
        /// Sets the reference objects.
        /// </summary>
        /// <param name="obj">The objects.</param>
        protected object[] RefereceObject(params object[] obj)
        {
            // The first array passed is cached and returned from then on, so a command's reference
            // objects are fixed at the first query.
            if(mReferenceObjects == null && mReferenceObjects != obj)
            {
                mReferenceObjects = obj;
            }
            return mReferenceObjects;
        }

        /// <inheritdoc/>
        public IList<ICommand> SubCommands { get { return mMergedCommands; } }

        /// <inheritdoc/>
        public ICommand ParentCommand { get; private set; }
        
        /// <inheritdoc/>
        public void Merge(BaseCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // A command can sit under only one parent. RemoveItemFrom relies on ParentCommand to
            // find it.
            if (command.ParentCommand != null)
                throw new Exception("Command '" + command.GetType().Name + "already has a parent.");

            // Created lazily: SubCommands stays null until the first merge, so callers must test
            // for null.
            if (mMergedCommands == null)
                mMergedCommands = new List<ICommand>();

            mMergedCommands.Add(command);
            command.ParentCommand = this;
        }

        /// <summary>
        /// Executes the given command.
        /// </summary>
        public void DoExecute()
        {
            // The command itself runs before its merged commands, which then run in merge order.
            Execute();
            if (mMergedCommands != null)
                foreach (var command in mMergedCommands)
                {
                    command.DoExecute();
                }

            OnExecuted();
        }

        /// <summary>
        /// Performs the unexecute action.
        /// </summary>
        public void DoUnExecute()
        {
            // Undo uses the same order as execute, this command first and then merged commands in
            // merge order, not reversed.
            UnExecute();
            if (mMergedCommands != null)
                foreach (var command in mMergedCommands)
                {
                    command.DoUnExecute();
                }

            OnUnExecuted();
        }

        /// <summary>
        /// Invoked when any execution has taken place.
        /// </summary>
        protected virtual void OnExecuted() { }

        /// <summary>
        /// Invoked when an unexecution has taken place.
        /// </summary>
        protected virtual void OnUnExecuted() { }

        /// <inheritdoc/>
        public virtual void Dispose()
        {
            // A second Dispose does nothing, so merged commands are disposed only once through
            // this parent.
            if (!mHasBeenDisposed)
            {
                mHasBeenDisposed = true;

                if (mMergedCommands != null)
                    foreach (var command in mMergedCommands)
                    {
                        command.Dispose();
                    }
            }
        }
    }
}
