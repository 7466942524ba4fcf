/*
 * Builds a symbol resource dictionary entry from a SharePoint list item's field values, leaving a
 * property unset when its field is absent or not of the expected type. The ID falls back from
 * Title or Name to the numeric item Id, and the path falls back from the URL field to FileRef.
 */
using Microsoft.SharePoint.Client;

using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    public static class SymbolResourceDictionaryFactory
    {
        public static SymbolResourceDictionaryEntry GetSymbolResourceDictionaryEntry(ListItem listItem, string webUrl)
        {
            // A null item gives a null entry rather than an empty one.
            if (listItem == null)
            {
                return null;
            }

            object value;
            var symbolResourceDictionaryEntry = new SymbolResourceDictionaryEntry();
            // Name is read only when no Title field exists, so a present but empty Title skips
            // Name and goes straight to the Id.
            if (listItem.FieldValues.TryGetValue(ListConstants.Title, out value))
            {
                symbolResourceDictionaryEntry.ID = value as string;
            }
            else if (listItem.FieldValues.TryGetValue(ListConstants.Name, out value))
            {
                symbolResourceDictionaryEntry.ID = value as string;
            }
            if (string.IsNullOrEmpty(symbolResourceDictionaryEntry.ID))
            {
                symbolResourceDictionaryEntry.ID = listItem.Id.ToString();
            }
            if (listItem.FieldValues.TryGetValue("ArcGISSymbolsDisplayName", out value))
            {
                symbolResourceDictionaryEntry.DisplayName = value as string;
            }
            if (listItem.FieldValues.TryGetValue("ArcGISGeometryType", out value))
            {
                string geometryTypeString = value as string;
                if (geometryTypeString != null)
                {
                    // Spaces are stripped before matching, so "A B" is tested as "AB".
                    geometryTypeString = geometryTypeString.Replace(" ", "");
                }
                // IsDefined is case-sensitive, so an unmatched string leaves GeometryType at its
                // default instead of throwing.
                if (geometryTypeString != null && System.Enum.IsDefined(typeof(GeometryType), geometryTypeString))
                {
                    symbolResourceDictionaryEntry.GeometryType = (GeometryType)System.Enum.Parse(typeof(GeometryType), geometryTypeString, false);
                }
            }
            if (listItem.FieldValues.TryGetValue("URL", out value))
            {
                FieldUrlValue urlPath = value as FieldUrlValue;
                if (urlPath != null)
                {
                    symbolResourceDictionaryEntry.Path = urlPath.Url;
                }
            }
            // A URL field whose Url is empty also falls through to FileRef.
            if (string.IsNullOrEmpty(symbolResourceDictionaryEntry.Path) && listItem.FieldValues.TryGetValue("FileRef", out value))
            {
                string path = value as string;
                if (path != null)
                {
                    path = path.Replace(" ", "%20");
                    symbolResourceDictionaryEntry.Path = string.Format("{0}/{1}", webUrl.TrimEnd('/'), path.TrimStart('/'));
                }
            }
            return symbolResourceDictionaryEntry;
        }
    }
}
