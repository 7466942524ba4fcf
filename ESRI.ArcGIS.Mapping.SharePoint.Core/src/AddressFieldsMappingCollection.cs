/*
 * A serializable string dictionary that holds a field mapping and reports whether any real mapping
 * has been chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.SharePoint;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// A class hold mapping between SharePoint list/library fields and address fields defined by the SharePoint hosted app WebPart, address fields appears on Address locator
    /// </summary>
    [CollectionDataContract]
    public class AddressFieldsMappingCollection: Dictionary<string, string>
    {
        /// <summary>
        /// Only the first value that is not the "-None-" placeholder is checked, and it must be
        /// non-empty. For example, values {"-None-", "City"} count as configured, but {"", "City"}
        /// do not, and an empty dictionary never does.
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                if (this.Count > 0)
                {
                    try
                    {
                        var value = this.Values.FirstOrDefault(p => string.Compare(p, "-None-") != 0);
                        if (!string.IsNullOrEmpty(value))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        //do nothing
                    }
                }
                return false;
            }
        }
    }
}
