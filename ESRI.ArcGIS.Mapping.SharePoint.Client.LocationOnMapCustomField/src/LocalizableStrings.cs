/*
 * Serves the location-on-map field's user-facing text as static read-only properties. Each getter
 * passes a fixed key to one shared StringResourcesManager and returns its result, with no caching
 * in this class, so every read repeats the lookup.
 */
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{
    public class LocalizableStrings
    {
        /// <summary>
        /// Created once, on first use of the class, and shared by every property below; nothing
        /// else assigns it.
        /// </summary>
        private static StringResourcesManager StringResources = new StringResourcesManager();

        /// <summary>
        /// Each key literal matches its property name but is written out separately. Renaming a
        /// property leaves its key unchanged, and a changed key must still match an entry in the
        /// string resources.
        /// </summary>
        internal static string ConfirmAddressReMatch
        {
            get { return StringResources.Get("ConfirmAddressReMatch"); }
        }
        internal static string ExternalTableUpdateSuccess
        {
            get { return StringResources.Get("ExternalTableUpdateSuccess"); }
        }
        internal static string ExternalTableUpdateSuccessCaption
        {
            get { return StringResources.Get("ExternalTableUpdateSuccessCaption"); }
        }        
        internal static string FindMatchingAddressCaption
        {
            get { return StringResources.Get("FindMatchingAddressCaption"); }
        }
        internal static string ConfirmUpdateShape
        {
            get { return StringResources.Get("ConfirmUpdateShape"); }
        }
        internal static string ConfirmUpdateShapeCaption
        {
            get { return StringResources.Get("ConfirmUpdateShapeCaption"); }
        }
        internal static string NoMatchFound
        {
            get { return StringResources.Get("NoMatchFound"); }
        }    
        /// <summary>
        /// Caption and message strings come in pairs, such as this one and
        /// UnableToReverseGeocodeCaption, so keep both keys in step when adding a language.
        /// </summary>
        internal static string UnableToReverseGeocodeError
        {
            get { return StringResources.Get("UnableToReverseGeocodeError"); }
        }
        internal static string UnableToReverseGeocodeCaption
        {
            get { return StringResources.Get("UnableToReverseGeocodeCaption"); }
        }
        internal static string ErrorFindingLocation
        {
            get { return StringResources.Get("ErrorFindingLocation"); }
        }
        internal static string ErrorCaption
        {
            get { return StringResources.Get("ErrorCaption"); }
        }       
        internal static string ConfirmSelectionCaption
        {
            get { return StringResources.Get("ConfirmSelectionCaption"); }
        }
        internal static string ConfirmSelection
        {
            get { return StringResources.Get("ConfirmSelection"); }
        }
        internal static string CloseAssociatedTaskCaption
        {
            get { return StringResources.Get("CloseAssociatedTaskCaption"); }
        }
        internal static string CloseAssociatedTask
        {
            get { return StringResources.Get("CloseAssociatedTask"); }
        }
        /// <summary>
        /// Label strings for map tip fields, unlike the message and caption texts above.
        /// </summary>
        internal static string AddressMapTipField
        {
            get { return StringResources.Get("AddressMapTipField"); }
        }
        internal static string ScoreMapTipField
        {
            get { return StringResources.Get("ScoreMapTipField"); }
        }
        internal static string UnableToFindLocation
        {
            get { return StringResources.Get("UnableToFindLocation"); }
        }
        internal static string UnableToFindLocationCaption
        {
            get { return StringResources.Get("UnableToFindLocationCaption"); }
        }
        /// <summary>
        /// Latitude and Longitude are plain labels read through the same manager as the messages.
        /// </summary>
        internal static string Latitude
        {
            get { return StringResources.Get("Latitude"); }
        }
        internal static string Longitude
        {
            get { return StringResources.Get("Longitude"); }
        }        
    }
}
