/*
 * A map layer showing the items of a SharePoint list view. Initialize queries the view's items
 * (the layer's fields and its X/Y or Shape columns) through the client object model and turns
 * them into graphics; Serialize writes the layer into a map document.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using ESRI.ArcGIS.Mapping.Core;
    using Microsoft.SharePoint.Client;

    public class SharePointListGraphicsLayer : SharePointGraphicsLayer, ICustomLayer
    {
        private string siteUrl;

        public SharePointListGraphicsLayer()
        {
            IsItemOnClickBehaviorEnabled = true;
        }

        private string SiteUrl
        {
            get
            {
                if (string.IsNullOrEmpty(siteUrl))
                    siteUrl = SharepointUtils.GetUrlRelativeToWebApplication(SiteServerUrl);
                return siteUrl;
            }
        }

        /// <summary>
        /// The list's site: empty for the current site, server-relative within the current web
        /// application, absolute otherwise.
        /// </summary>
        public string SiteServerUrl { get; set; }

        [TypeConverter(typeof(GuidConverter))]
        public Guid ListId { get; set; }

        [TypeConverter(typeof(GuidConverter))]
        public Guid ViewId { get; set; }

        public string ListTitle { get; set; }

        public string ViewTitle { get; set; }

        /// <summary>
        /// The view's CAML query (the content of its Query element).
        /// </summary>
        public string ViewQuery { get; set; }

        public string LastUpdateCheckTokenValue { get; set; }

        public bool IsItemOnClickBehaviorEnabled { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            if (string.IsNullOrEmpty(SiteUrl) || Guid.Empty.Equals(ListId))
                return;
            if ((string.IsNullOrEmpty(XColumnName) || string.IsNullOrEmpty(YColumnName)) && string.IsNullOrEmpty(ShapeColumnName))
                return;

            var columns = new List<string>();
            if (Fields != null)
                columns.AddRange(Fields.Select(f => f.Name));
            if (!string.IsNullOrEmpty(XColumnName) && !string.IsNullOrEmpty(YColumnName))
            {
                columns.Add(XColumnName);
                columns.Add(YColumnName);
            }
            if (!string.IsNullOrEmpty(ShapeColumnName))
                columns.Add(ShapeColumnName);

            var clientContext = new ClientContext(SiteUrl);
            var list = clientContext.Web.Lists.GetById(ListId);
            ListItemCollection listItems = list.GetItems(SharepointUtils.BuildCamlQuery(columns.Distinct(), null, ViewQuery, null));
            clientContext.Load(listItems);
            clientContext.ExecuteQueryAsync(
                (o, e) => Dispatcher.BeginInvoke(() =>
                    CreateGraphicsFromItems(listItems.Select(item => item.FieldValues).ToList(), true, null)),
                (o, e) => Dispatcher.BeginInvoke(() => InitializationFailure = e.Exception));
        }

        #region ICustomLayer

        public void Serialize(XmlWriter writer, Dictionary<string, string> Namespaces)
        {
            var writerHelper = new SharePointListGraphicsLayerXamlWriter(writer, Namespaces);
            writerHelper.WriteLayer(this, typeof(SharePointListGraphicsLayer).Name, "clr-namespace:ESRI.ArcGIS.Mapping.SharePoint.Client.Core;assembly=ESRI.ArcGIS.Mapping.SharePoint.Client.Core");
        }

        #endregion ICustomLayer
    }
}
