/*
 * Switches item event firing off when constructed and puts back the earlier setting on Dispose, so
 * list updates inside a using block raise no item events.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    using System;
    using Microsoft.SharePoint;

    public class DisabledEventsScope : SPItemEventReceiver, IDisposable
    {
        bool _originalValue;
        public DisabledEventsScope()
        {
            _originalValue = this.EventFiringEnabled;
            this.EventFiringEnabled = false;
        }

        public void Dispose()
        {
            this.EventFiringEnabled = _originalValue;
        }
    }
}
