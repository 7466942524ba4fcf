/*
 * Turns on AllowUnsafeUpdates for the given SPWeb when constructed and restores its earlier value
 * on Dispose, so updates belong inside a using block.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    using System;
    using Microsoft.SharePoint;

    public class AllowUnsafeUpdateScope :IDisposable
    {
        bool _originalValue;
        SPWeb web;
        public AllowUnsafeUpdateScope(SPWeb web)
        {
            _originalValue = web.AllowUnsafeUpdates;
            web.AllowUnsafeUpdates = true;
            this.web = web;
        }

        public void Dispose()
        {
            web.AllowUnsafeUpdates = _originalValue;
        }
    }
}
