// Stand-in for SharePoint's event receiver base class (in-memory farm): EventFiringEnabled switches item events
// off for the current thread, as in SharePoint.
using System;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverBase
    {
        [ThreadStatic] private static bool firingDisabled;

        internal static bool FiringDisabled { get { return firingDisabled; } }

        protected bool EventFiringEnabled
        {
            get { return !firingDisabled; }
            set { firingDisabled = !value; }
        }
    }
}
