/*
 * Editable preference with a name, a value change event and a typed element getter.
 */
using System;

namespace ValraVo.Preference
{
    public interface IPreferenceValueEdit
    {
        String EditName { get; set; }
        event Action OnValueChanged;

        TElement GetElement<TElement>()
            where TElement : class;
    }
}
