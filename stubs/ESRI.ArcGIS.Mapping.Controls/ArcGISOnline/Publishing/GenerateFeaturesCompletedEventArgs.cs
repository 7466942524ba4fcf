// Stand-in for the mapping framework's publishing: the outcome of a generate-features request.
namespace ESRI.ArcGIS.Mapping.ArcGISOnline.Publishing
{
    using System;

    public class GenerateFeaturesCompletedEventArgs : EventArgs
    {
        /// <summary>True when the request failed or the portal answered with an error.</summary>
        public bool ErrorOccured { get; set; }

        /// <summary>The "featureCollection" object of the answer, as read by JavaScriptSerializer (dictionaries and object arrays).</summary>
        public object FeatureCollection { get; set; }

        /// <summary>The error of a failed request, if any.</summary>
        public Exception Error { get; set; }

        public object UserState { get; set; }
    }
}
