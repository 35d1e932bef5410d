/*
 * Preview that hands out its element as a requested reference type.
 */
namespace ValraVo.Preference
{
    public interface IPreferencePreview
    {
        TElement GetElement<TElement>()
            where TElement : class;
    }
}
