/*
 * Loads point locations from a SharePoint list view and turns them into heat map points.
 * Initialize checks the configured site, list, view and location columns, then runs two chained
 * asynchronous client object model requests. The first loads list, field and view metadata and may
 * replace the column names with those from a location field's schema. The second runs on the
 * Dispatcher and fetches the items through a CAML query. Item field values become map points
 * grouped by WKID, and a shared countdown raises OnLayerChanged once every group is added or
 * projected. Any failure records InitializationFailure and calls base.Initialize again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Toolkit;
using ESRI.ArcGIS.Client.Toolkit.DataSources;
using ESRI.ArcGIS.Mapping.Controls.Design;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.DataSources;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint.Client;
using SP = Microsoft.SharePoint.Client;
using System.ComponentModel;
using PointCollection = ESRI.ArcGIS.Client.Geometry.PointCollection;
using ExceptionEventArgs = ESRI.ArcGIS.Mapping.Core.ExceptionEventArgs;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// Represents a SharePoint Layer used to create Heat Map Layers from point geometry
    /// </summary>
    public partial class HeatMapSharePointLayer : HeatMapLayerBase, ICustomLayer
    {
        #region Fields

        /// <summary>
        /// Cached server-relative form of SiteServerUrl, filled on first read of SiteUrl.
        /// </summary>
        private string siteUrl;

        #endregion

        #region Properties

        private string SiteUrl
        {
            get
            {
                // The value is computed lazily and then reused, so a non-empty value set through
                // the setter is never recalculated; an empty result is recomputed on each read.
                if (string.IsNullOrEmpty(siteUrl))
                    siteUrl = SharepointUtils.GetUrlRelativeToWebApplication(SiteServerUrl);
                return siteUrl;
            }
            set
            {
                siteUrl = value;
            }
        }

        public string SiteServerUrl { get; set; }

        /// <summary>
        /// The converter lets the GUID be given as a string, for example from XAML.
        /// </summary>
        [TypeConverter(typeof(GuidConverter))]
        public Guid ListId { get; set; }

        [TypeConverter(typeof(GuidConverter))]
        public Guid ViewId { get; set; }

        public string ListTitle { get; set; }

        public string ViewTitle { get; set; }

        public string XColumnName { get; set; }

        public string YColumnName { get; set; }

        public string ShapeColumnName { get; set; }

        /// <summary>
        /// Replaced by the view's own query once metadata loads, then used as the CAML filter for
        /// the item request.
        /// </summary>
        public string ViewQuery { get; set; }

        /// <summary>
        /// Spatial reference of the stored coordinates; when null, SPConstants.GCSSpatialReference
        /// is assumed.
        /// </summary>
        [TypeConverter(typeof(SpatialReferenceTypeConverter))]
        public SpatialReference LayerSpatialReference { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Override this to call with any properties declared
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Since && binds tighter than ||, the last test fails only when neither a full X/Y
            // pair nor a shape column exists. For example, X set, Y empty and shape set still
            // proceeds.
            if (string.IsNullOrEmpty(SiteUrl)
                || Guid.Empty.Equals(ListId)
                || Guid.Empty.Equals(ViewId)
                || (string.IsNullOrEmpty(YColumnName) || string.IsNullOrEmpty(XColumnName))
                    && string.IsNullOrEmpty(ShapeColumnName))
                return;

            // The first delegate performs the load and the second routes errors into onInitFailed.
            reconcileListAndViewMetaData(
                (o, e) =>
                {
                    Microsoft.SharePoint.Client.Web rootWeb;
                    var clientContext = new ClientContext(SiteUrl);
                    rootWeb = clientContext.Web;
                    var list = rootWeb.Lists.GetById(ListId);
                    // Only these list properties are requested; DefaultViewUrl is needed later to
                    // build the display URL.
                    clientContext.Load(list,
                  lst => lst.Title,
                  lst => lst.Id,
                  lst => lst.DefaultViewUrl,
                  lst => lst.DefaultDisplayFormUrl);
                    // SchemaXml is loaded so that the location field's mapping configuration can
                    // be parsed below.
                    var fieldInfo = clientContext.LoadQuery(list.Fields.Include(
                      field => field.Title,
                      field => field.SchemaXml,
                      field => field.InternalName,
                      field => field.TypeAsString));
                    var view = list.GetView(ViewId);
                    clientContext.Load(view,
                      v => v.ViewFields,
                      v => v.ViewQuery,
                      v => v.Title,
                      v => v.DefaultView);

                    // One round trip executes the list, field and view loads queued above.
                    clientContext.ExecuteQueryAsync((object args, ClientRequestSucceededEventArgs sender) =>
                    {
                        if (view != null)
                            ViewQuery = view.ViewQuery;
                        // A location field's configuration overrides the configured columns, with
                        // X/Y only when a coordinate mapping exists and shape only when a shape
                        // mapping exists.
                        Microsoft.SharePoint.Client.Field locationField = SharepointUtils.GetFirstFieldOfTypeName(fieldInfo, "ESRI.ArcGIS.Mapping.SharePoint.Location");
                        if (locationField != null)
                        {
                            var fieldConfiguration = new LocationFieldConfiguration(locationField.SchemaXml);
                            if (fieldConfiguration != null)
                            {
                                if (fieldConfiguration.CoordinateFieldsMapping != null)
                                {
                                    XColumnName = fieldConfiguration.CoordinateFieldsMapping.XCoordinateFieldName;
                                    YColumnName = fieldConfiguration.CoordinateFieldsMapping.YCoordinateFieldName;
                                }
                                if (fieldConfiguration.ShapeFieldMapping != null)
                                    ShapeColumnName = fieldConfiguration.ShapeFieldMapping.ShapeFieldName;
                            }
                        }

                        // Building and sending the item query is queued onto the layer's
                        // Dispatcher.
                        Dispatcher.BeginInvoke(() =>
                        {
                            // An X/Y pair takes precedence over the shape column, and only the
                            // chosen columns are requested.
                            List<string> relevantColumns = new List<string>();
                            if (!string.IsNullOrEmpty(XColumnName) && !string.IsNullOrEmpty(YColumnName))
                            {
                                relevantColumns.Add(XColumnName);
                                relevantColumns.Add(YColumnName);
                            }
                            else if (!string.IsNullOrEmpty(ShapeColumnName))
                                relevantColumns.Add(ShapeColumnName);
                            // Create URL to view
                            string url = null;
                            // A non-default view swaps "AllItems.aspx" for its title (passed
                            // through HandleQueryParam) plus ".aspx". For example,
                            // "/Lists/P/AllItems.aspx" with view "Map" becomes
                            // "/Lists/P/Map.aspx", prefixed by scheme, host and port.
                            if (view != null)
                                url = string.Format("{0}{1}", getSitePrefix(), view.DefaultView ?
                                  list.DefaultViewUrl :
                                  list.DefaultViewUrl.Replace("AllItems.aspx", string.Concat(SharepointUtils.HandleQueryParam(view.Title), ".aspx")));
                            SP.ListItemCollection listItems = list.GetItems(SharepointUtils.BuildCamlQuery(relevantColumns, null, ViewQuery, null));
                            clientContext.Load(listItems);
                            // The display URL is set and graphics are built only after the item
                            // request succeeds, both on the Dispatcher.
                            clientContext.ExecuteQueryAsync((sender2, args2) =>
                                Dispatcher.BeginInvoke(() =>
                                {
                                    if (!string.IsNullOrEmpty(url))
                                        this.SetDisplayUrl(url);
                                    createGraphicsFromListItems(listItems);
                                }), (sender2, args2) => onInitFailed(new ExceptionEventArgs(args2.Exception, null)));
                        });
                    }, (sender, args) =>
                    {
                        onInitFailed(new ExceptionEventArgs(args.Exception, null));
                    });
                }, (o, args) =>
                {
                    onInitFailed(new ExceptionEventArgs(args.Exception, null));
                });
        }

        /// <summary>
        /// Stores the exception and runs base initialization, so the layer finishes initializing
        /// carrying the failure.
        /// </summary>
        private void onInitFailed(ExceptionEventArgs args)
        {
            InitializationFailure = args.Exception;
            base.Initialize();
        }

        private string getSitePrefix()
        {
            if (string.IsNullOrEmpty(SiteUrl))
                return SiteUrl;
            UriBuilder siteUri = new UriBuilder(SiteUrl);
            string port = "";
            if (siteUri.Scheme == "http" && siteUri.Port != 80)
                port = string.Concat(":", siteUri.Port);
            else if (siteUri.Scheme == "https" && siteUri.Port != 443)
                port = string.Concat(":", siteUri.Port);
            return string.Format("{0}://{1}{2}", siteUri.Scheme, siteUri.Host, port);
        }

        /// <summary>
        /// Flattens each list item into its FieldValues dictionary for the generic point builder.
        /// </summary>
        private void createGraphicsFromListItems(Microsoft.SharePoint.Client.ListItemCollection listItems)
        {
            if (listItems == null)
                return;

            List<Dictionary<string, object>> itemProperties = new List<Dictionary<string, object>>();
            foreach (var item in listItems)
                itemProperties.Add(item.FieldValues);
            CreateGraphicsFromItems(itemProperties);
        }

        private void CreateGraphicsFromItems(IEnumerable<Dictionary<string, object>> items)
        {
            if (items == null)
                return;
            // Same requirement as Initialize: a full X/Y pair or a shape column, otherwise nothing
            // is built.
            if (string.IsNullOrEmpty(XColumnName) || string.IsNullOrEmpty(YColumnName))
            {
                if (string.IsNullOrEmpty(ShapeColumnName))
                    return;
            }
            try
            {
                PointCollection pointCollection = new PointCollection();
                foreach (var item in items)
                {
                    // Null rows are skipped, and so are rows whose geometry is missing or is not a
                    // MapPoint.
                    if (null != item)
                    {
                        // Data rows should contain either x & y column or shape column.
                        MapPoint geometry = SharePointGraphicsLayer.CreateGeometry(item,
                            this.XColumnName, this.YColumnName, this.ShapeColumnName,
                            LayerSpatialReference ?? SPConstants.GCSSpatialReference, GeometryType.Point) as MapPoint;
                        if (null != geometry)
                            pointCollection.Add(geometry);
                    }
                }
                // Points are grouped by WKID so that each foreign group is projected in a single
                // request.
                var groupedBySpatialReference = pointCollection.GroupBy(p => p.SpatialReference.WKID).ToList();
                // Previous heat map points are discarded before the new ones arrive.
                HeatMapPoints = new PointCollection();
                EventHandler<ProjectPointsCompletedEventArgs> handler = null;
                GeometryServiceOperationHelper helper = null;
                // Countdown shared by the direct path and the projection handler. For example,
                // three groups with one already in map space drop it to 2 at once, and the two
                // projections then take it to 1 and 0, which raises OnLayerChanged. With no groups
                // the loop never runs and no change event is raised.
                int processGroups = groupedBySpatialReference.Count;
                foreach (var group in groupedBySpatialReference)
                {
                    // Without a map spatial reference, every group is taken as-is.
                    if (MapSpatialReference == null || MapSpatialReference.WKID == group.Key)
                    {
                        foreach (var p in group)
                            HeatMapPoints.Add(p);
                        if (--processGroups == 0)
                            this.OnLayerChanged();
                    }
                    else
                    {
                        // One handler and helper are created lazily and shared by every group that
                        // needs projection.
                        if (helper == null)
                        {
                            if (handler == null)
                                handler = (s, e) =>
                                {
                                    foreach (var p in e.Points)
                                        HeatMapPoints.Add(p);
                                    if (--processGroups == 0)
                                        this.OnLayerChanged();
                                };
                            helper = CustomGraphicsLayer.GetProjectionHelper(null, handler);
                        }
                        // When no helper is available, the group is dropped but still counted, so
                        // the countdown can still reach zero.
                        if (null != helper)
                            helper.ProjectPoints(new PointCollection(group), MapSpatialReference, null);
                        else if (--processGroups == 0)
                            this.OnLayerChanged();
                    }
                }
                // Set immediately, before any asynchronous projection has completed.
                this.SpatialReference = MapSpatialReference;
            }
            catch (System.Exception ex)
            {
                // Any error while building points is reported as an initialization failure.
                onInitFailed(new ExceptionEventArgs(ex, null));
            }
        }

        #region ICustomLayer

        /// <summary>
        /// Delegates XAML output to the dedicated writer, passing the type name and its
        /// clr-namespace mapping.
        /// </summary>
        public void Serialize(XmlWriter writer, Dictionary<string, string> Namespaces)
        {
            var writerHelper = new HeatMapSharePointLayerXamlWriter(writer, Namespaces);
            writerHelper.WriteLayer(this, typeof(HeatMapSharePointLayer).Name, "clr-namespace:ESRI.ArcGIS.Mapping.SharePoint.Client.Core;assembly=ESRI.ArcGIS.Mapping.SharePoint.Client.Core");
        }

        #endregion ICustomLayer

        #endregion

    }
}
