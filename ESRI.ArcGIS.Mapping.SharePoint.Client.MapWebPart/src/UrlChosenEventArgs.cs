/*
 * Carries the URL that the user chose in the image file browser.
 */
using System;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.MapWebPart
{
    public class UrlChosenEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
