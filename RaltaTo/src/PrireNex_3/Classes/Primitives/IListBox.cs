/*
 * Describes a selectable list whose rows are added or inserted either as a ready-made view or as a
 * string, each paired with a data object and a callback taking an object; the list can also be
 * enumerated.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    public interface IListBox : IEnumerable
    {
        object SelectedItem { set; get; }
        void Clear();
        void Add(View rowItem, object obj, Action<object> dspEffectsList_SelectionChanged);
        void Remove(object obj);
        void Insert(int index, View view, object item, Action<object> tapped);
        void Add(string v, object item, Action<object> tapped);
        void Insert(int index, string v, object item, Action<object> tapped);
    }
}
