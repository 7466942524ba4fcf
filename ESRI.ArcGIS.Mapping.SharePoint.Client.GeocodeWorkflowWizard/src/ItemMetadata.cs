/*
 * Holds an item's descriptive fields, dates included, as plain strings and converts them to and
 * from JSON text with a JsonSerializer, so FromDescription and ToJson form a round trip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.GeocodeWorkflowWizard
{
    public class ItemMetadata
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string OnlineDescription { get; set; }
        public string Tags { get; set; }
        public string Thumbnail { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }        

        /// <summary>
        /// Treats the whole description string as the JSON form of this class.
        /// </summary>
        public static ItemMetadata FromDescription(string itemDescription)
        {
            JsonSerializer serializer = new JsonSerializer();
            return serializer.LoadObject<ItemMetadata>(itemDescription);           
        }

        public string GetOnlineDescription()
        {
            // Only a null OnlineDescription falls back to Description; an empty one is returned as
            // is.
            return OnlineDescription == null ? Description : OnlineDescription;
        }

        public string ToJson()
        {
            JsonSerializer serializer = new JsonSerializer();            
            return serializer.SaveObject<ItemMetadata>(this);
        }
    }
}
