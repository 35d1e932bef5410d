using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ValraVo.Commands
{
    /// <summary>
    /// A generic acccess stack.
    /// </summary>
    /// <typeparam name="T">The type of elements in the list.</typeparam>
    internal class ItsAlmostAStack<T> : IEnumerable<T> 
    {
        /// <summary>
        /// The top of the stack is the last list element. Enumeration runs from the oldest item to
        /// the newest.
        /// </summary>
        private List<T> items;

        /// <summary>
        /// Initializes a new instance of the Stack class that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity">The number of elements that the new list can initially store.</param>
        public ItsAlmostAStack(int capacity)
        {
            // This is only the initial capacity; the list still grows past it.
            items = new List<T>(capacity);
        }

        /// <inheritdoc/>
        public int Count
        {
            get { return items.Count; }
        }

        /// <inheritdoc/>
        public bool Contains(T command)
        {
            return items.Contains(command);
        }

        /// <inheritdoc/>
        public void Clear()
        {
            items.Clear();
        }

        /// <inheritdoc/>
        public void Push(T item)
        {
            items.Add(item);
        }

        /// <inheritdoc/>
        public T Pop()
        {
            // Popping an empty stack returns default(T), which is null for commands, instead of
            // throwing.
            if (items.Count > 0)
            {
                var lastItem = items[items.Count - 1];
                items.RemoveAt(items.Count - 1);
                return lastItem;
            }
            else
                return default(T);
        }

        /// <inheritdoc/>
        public void RemoveAt(int itemAtPosition)
        {
            items.RemoveAt(itemAtPosition);
        }

        /// <inheritdoc/>
        public bool Remove(T item)
        {
            // Removes the first equal item counting from the bottom, and returns false when the
            // item is absent.
            return items.Remove(item);
        }

        /// <inheritdoc/>
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return items.ToString();
        }
    }
}
