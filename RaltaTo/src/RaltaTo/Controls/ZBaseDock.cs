/*
 * Wraps a page of type T in a dock. The constructor creates the page, assigns it once and copies
 * its name to the dock. Afterwards the dock's image, Initialize, OnFocus and OnUnfocus all forward
 * to that page.
 */
using System;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.DockablePanels;

namespace RaltaTo.Controls
{
    /// <summary>
    /// Dock that hosts a page of type <typeparamref name="T"/>.
    /// </summary>
    public sealed class ZBaseDock<T> : BaseDock where T : class, IPage, new()
    {
        T mZContent;
        bool mContentSet;
        bool mShown;

        public override string Image
        {
            get { return ZContent.Image; }
        }

        public T ZContent
        {
            get { return mZContent; }
            set
            {
                // The constructor has already assigned ZContent, so any later assignment throws.
                // This keeps mZContent and base.Content pointing at the same page.
                if (mContentSet) throw new NotSupportedException("Right now you can only set ZContent only once.");
                mZContent = value;
                base.Content = value;
                mContentSet = true;
            }
        }

        public ZBaseDock(IValraVoApplication application, object group) : base(application, group)
        {
            ZContent = new T();
            Name = ZContent.Name;
        }

        public override void Initialize()
        {
            ZContent.Initialize(RaltaToApplication);
        }


        public override void OnFocus()
        {
            ZContent.OnFocus();
        }

        public override void OnUnfocus()
        {
            ZContent.OnUnfocus();
        }

        public override void ShowDock(bool popup)
        {
            mShown = true;
        }
    }
}
