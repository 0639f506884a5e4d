using System;
using System.Windows;
using System.Windows.Threading;

namespace Nexo_Import_Towarow_XLS
{
    public static class UIElementExtensions
    {
        /// <summary>
        /// Lets pending layout and rendering run now: an empty call is queued at Render priority and
        /// waited for, so the work queued before it is done first.
        /// </summary>
        public static void Refresh(this UIElement e)
        {
            e.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }
    }
}
