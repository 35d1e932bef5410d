/*
 * A read-only view of a RenderedSyncedList that also exposes the list's render-side copy through
 * RendererList.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SoundEngine3.DataTypes {
    public class ReadOnlyCollectionDouble<T> : ReadOnlyCollection<T> {

        RenderedSyncedList<T> m_list;

        public ReadOnlyCollectionDouble(RenderedSyncedList<T> list)
            : base(list) {
            m_list = list;
        }

        public IList<T> RendererList {
            get { return m_list.RenderedReadableList; }
        }
    }
}
