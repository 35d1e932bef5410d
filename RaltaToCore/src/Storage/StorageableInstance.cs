using SharpDepend.Storage;

namespace RaltaTo.Core.Storage
{
    /// <summary>
    /// A part of the program that keeps its state in a node of the program's storage tree. Each
    /// part gets its own child node, named after its class, so parts sharing a parent do not read
    /// each other's properties.
    /// </summary>
    public abstract class StorageableInstance
    {
        protected CustomNode Storage { get; private set; }

        protected StorageableInstance(CustomNode parent)
        {
            string name = GetType().Name;
            CustomNode node = null;
            foreach (CustomNode child in parent.Nodes)
            {
                if (child.Name == name)
                {
                    node = child;
                    break;
                }
            }
            Storage = node ?? new CustomNode(parent) { Name = name };
        }

        /// <summary>
        /// Applies the stored state.
        /// </summary>
        public abstract void LoadStorage();
    }
}
