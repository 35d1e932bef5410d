/*
 * Takes the shared Global.Locker around Add, Remove and Clear; these hide the List<T> methods
 * rather than override them, so calls made through a List<T> reference do not take the lock.
 */
using System.Collections.Generic;

namespace ValraVo.Graphics.Components
{
    public class GlobalLockedList<T> : List<T>
    {
        public new void Add(T item)
        {
            lock (Global.Locker)
            {
                base.Add(item);
            }
        }

        public new bool Remove(T item)
        {
            lock (Global.Locker)
            {
                return base.Remove(item);
            }
        }
        public new void Clear()
        {
            lock (Global.Locker)
            {
                base.Clear();
            }
        }
    }
}
