/*
 * Row list of a Grid that asks its owner to redo layout after each Add, Clear and Remove, while
 * reading, searching and copying leave the layout alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValraVo.Graphics.V2
{
    /// <summary>
    /// Rows are structs, so a row read out of the collection is a copy, and changing it leaves the
    /// stored row and the layout unchanged.
    /// </summary>
    public class RowDefenitions : ICollection<RowDefenition>
    {
        List<RowDefenition> mRows = new List<RowDefenition>();
        /// <summary>
        /// Set once by the internal constructor, so only code in this assembly can create the
        /// collection for a Grid.
        /// </summary>
        Grid mOwner;


        internal RowDefenitions(Grid owner)
        {
            mOwner = owner;
        }

        #region ICollection
        public int Count
        {
            get { return mRows.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(RowDefenition item)
        {
            mRows.Add(item);
            mOwner.UpdateLeyout();
        }

        public void Clear()
        {
            mRows.Clear();
            mOwner.UpdateLeyout();
        }

        public bool Contains(RowDefenition item)
        {
            return mRows.Contains(item);
        }

        public void CopyTo(RowDefenition[] array, int arrayIndex)
        {
            mRows.CopyTo(array, arrayIndex);
        }

        public IEnumerator<RowDefenition> GetEnumerator()
        {
            return ((IEnumerable<RowDefenition>)mRows).GetEnumerator();
        }

        /// <summary>
        /// Layout is redone even when no equal row was found; only the first equal row is removed.
        /// </summary>
        public bool Remove(RowDefenition item)
        {
            bool res = mRows.Remove(item);

            mOwner.UpdateLeyout();

            return res;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mRows.GetEnumerator();
        }
        #endregion
    }
}
