/*
 * Passes every multitouch request unchanged to the wrapped manager. Its constructor is internal,
 * so only Manager.Init creates it.
 */
namespace SharpDepend.XamarinForms
{
    public class MultiTouchManager : IMultiTouchManager
    {
        readonly IMultiTouchManager mOriginalMultiTouchManager;
        internal MultiTouchManager(IMultiTouchManager multiTouchManager)
        {
            mOriginalMultiTouchManager = multiTouchManager;
        }

        public IMultiTouch CreateMultiTouch<T>(T onUIElement)
        {
            return mOriginalMultiTouchManager.CreateMultiTouch(onUIElement);
        }
    }
}
