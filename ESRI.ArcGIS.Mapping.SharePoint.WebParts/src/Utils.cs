/*
 * Builds SharePoint ribbon XML for a basemap gallery. The given controls node is emptied and then
 * filled from the basemap list of the current SharePoint web. The node gets gallery attributes and
 * one GalleryButton per non-null basemap. All buttons point to one shared command, and each
 * carries its own CommandValueId. Calls need a live SPContext, and the node must belong to the
 * supplied document.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Web;
    using System.Xml;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;

    internal class Utils
    {

        #region Ribbon Xml Creation
        /// <summary>
        /// ribbonExtensions must be the document that owns controlsNode, because the attributes and
        /// elements made from it are appended to that node. A null controlsNode makes the call do
        /// nothing.
        /// </summary>
        public static void BuildBaseMapsGalleryDropDown(XmlDocument ribbonExtensions, XmlNode controlsNode, string controlPrefix)
        {
            if (controlsNode != null)
            {
                // RemoveAll drops both child nodes and attributes, so calling this again rebuilds
                // the gallery instead of adding duplicate buttons or attributes.
                controlsNode.RemoveAll();

                // If this returns null, the node stays empty with no attributes at all.
                ObservableCollection<BaseMapInfo> baseMaps = BaseMapsConfigListHelper.GetBaseMaps(Microsoft.SharePoint.SPContext.Current.Web);

                if (baseMaps != null)
                {
                    XmlAttribute attribute = null;

                    attribute = ribbonExtensions.CreateAttribute("Id");
                    // With the prefix "MapRibbon", the Id becomes
                    // "MapRibbon.MapGroup.Controls.BaseMapGallery".
                    attribute.Value = String.Format("{0}.MapGroup.Controls.BaseMapGallery", controlPrefix);
                    controlsNode.Attributes.Append(attribute);

                    attribute = ribbonExtensions.CreateAttribute("ElementDimensions");
                    attribute.Value = "Size96by72";
                    controlsNode.Attributes.Append(attribute);

                    attribute = ribbonExtensions.CreateAttribute("Width");
                    attribute.Value = "3";
                    controlsNode.Attributes.Append(attribute);

                    // The counter rises only for appended buttons, so null items leave no gaps.
                    // For items [A, null, B], the buttons get 0 and 1.
                    int cmdValueIndex = 0;
                    XmlElement element;
                    foreach (BaseMapInfo item in baseMaps)
                    {
                        if (item != null)
                        {
                            element = ribbonExtensions.CreateElement("GalleryButton");

                            attribute = ribbonExtensions.CreateAttribute("Id");
                            // The Id embeds item.Name, so two basemaps with the same Name get the
                            // same button Id.
                            attribute.Value = String.Format("{0}.Commands.ChangeBaseMap.{1}", controlPrefix, item.Name);
                            element.Attributes.Append(attribute);

                            attribute = ribbonExtensions.CreateAttribute("ElementDimensions");
                            attribute.Value = "Size96by72";
                            element.Attributes.Append(attribute);

                            attribute = ribbonExtensions.CreateAttribute("Image");
                            attribute.Value = item.ThumbnailImage;
                            element.Attributes.Append(attribute);

                            attribute = ribbonExtensions.CreateAttribute("Command");
                            // Every button names the same command string, so CommandValueId is the
                            // only command setting that tells them apart.
                            attribute.Value = String.Format("{0}.Commands.ChangeBaseMap", controlPrefix);
                            element.Attributes.Append(attribute);

                            attribute = ribbonExtensions.CreateAttribute("CommandValueId");
                            attribute.Value = cmdValueIndex.ToString();
                            element.Attributes.Append(attribute);

                            attribute = ribbonExtensions.CreateAttribute("ToolTipTitle");
                            attribute.Value = item.DisplayName;
                            element.Attributes.Append(attribute);

                            attribute = ribbonExtensions.CreateAttribute("ToolTipDescription");
                            attribute.Value = String.Format("Use the {0} service as a basemap", item.DisplayName);
                            element.Attributes.Append(attribute);

                            controlsNode.AppendChild(element);

                            cmdValueIndex++;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
