namespace ValraVo.Commands.BuiltInCommands
{
    /// <summary>
    /// An empty UnDo/ReDo command.
    /// </summary>
	public class EmptyCommand : BaseCommand
	{
        /// <summary>
        /// The description of this empty command.
        /// </summary>
		string mDescription;

        /// <inheritdoc/>
        public override object[] ReferenceObjects { get { return new object[0]; } }

        /// <inheritdoc/>
        public EmptyCommand(string description)
        {
            // It has no reference objects, so RemoveCommandsReferencedToObject discards it
            // whenever it has no merged commands left. Execute and UnExecute do nothing.
            mDescription = description;
        }

        /// <inheritdoc/>
        protected override void Execute()
        {
        }

        /// <inheritdoc/>
        protected override void UnExecute()
        {
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return mDescription;
        }
    }
}
