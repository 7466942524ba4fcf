/*
 * Browses a SharePoint site as a resource tree and turns a chosen view into a map layer.
 * GetResource wraps a site URL as the root resource, and GetChildResourcesAsync queries that site
 * for lists with a configured location field, then queries the views of a chosen list. Each step
 * packs what it fetched into the resource's Tag object array, and the next step reads that array
 * by position. The list Tag layout, the ten-slot view Tag layout and the indices CreateLayerAsync
 * reads must therefore change together. CreateLayerAsync builds the SharePointListGraphicsLayer
 * from the view Tag alone and runs no query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Controls;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Core.DataSources;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Resources;
using Microsoft.SharePoint.Client;
using Site = Microsoft.SharePoint.Client.Site;
using System.Collections.ObjectModel;
using System.Dynamic;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    /// <summary>
    /// SharePoint Data Souce
    /// </summary>
    public class SharePointDataSource : DataSourceWithResources
    {
        /// <summary>
        /// Gets or sets the configuration store.
        /// </summary>
        public ConfigurationStore ConfigurationStore { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="ESRI.ArcGIS.Mapping.Core.DataSources.Resource"/> is selectable based on the specified filters.
        /// </summary>
        /// <param name="resource">The <see cref="ESRI.ArcGIS.Mapping.Core.DataSources.Resource"/> object.</param>
        /// <param name="filter">The <see cref="ESRI.ArcGIS.Mapping.Core.DataSources.Filter"/> object.</param>
        /// <returns></returns>
        public override bool IsResourceSelectable(Resource resource, Filter filter)
        {
            // Only views yield layers; sites and lists can be browsed but not picked, whatever the
            // filter.
            return resource.ResourceType == ResourceType.SharePointView;         
        }

        /// <summary>
        /// Create a Layer based on the provided Layer <see cref="Resource"/>.
        /// </summary>
        /// <param name="layerResource">The layer <see cref="Resource"/> object.</param>
        /// <param name="mapSpatialReference">The <see cref="SpatialReference"/>  object.</param>
        /// <param name="userState">The user state object.</param>
        public override void CreateLayerAsync(Resource layerResource,
            SpatialReference mapSpatialReference, object userState)
        {
            if (layerResource.ResourceType !=  ResourceType.SharePointView)
            {
                OnCreateLayerFailed(new ExceptionEventArgs(
                       new Exception(Strings.ExceptionCannotOnlyCreateLayersFromSharePointViews),
                      userState));
                return;
            }

            // These defaults stay when the Tag is missing or is not an array of at least ten
            // slots, so a layer is still built with empty Guids, titles and null columns.
            string siteUrl = null;
            string siteServerRelativeUrl = null;
            Guid listId = Guid.Empty;
            Guid viewId = Guid.Empty;
            string listTitle = string.Empty;
            string viewTitle = string.Empty;
            FieldCollection listFields = null;
            ViewFieldCollection viewFields = null;
            LocationFieldConfiguration locationFieldConf = null;
            string viewQuery = null;

            if (layerResource.Tag != null)
            {
                var vals = layerResource.Tag as object[]; ;

                // Slot order as getViews writes it: site URL, server-relative URL, list Id, view
                // Id, list title, view title, list fields, view fields, location configuration,
                // view query.
                if (vals != null && vals.Length > 9)
                {
                    siteUrl = vals[0] as string;
                    siteServerRelativeUrl = vals[1] as string;
                    // Unlike the 'as' reads around them, these unboxing casts require boxed Guid
                    // values in slots 2 and 3.
                    listId = (Guid)vals[2];
                    viewId = (Guid)vals[3];
                    listTitle = vals[4] as string;
                    viewTitle = vals[5] as string;
                    listFields = vals[6] as FieldCollection;
                    viewFields = vals[7] as ViewFieldCollection;
                    locationFieldConf = vals[8] as LocationFieldConfiguration;
                    viewQuery = vals[9] as string;
                }
            }

            var graphicLayer = new SharePointListGraphicsLayer
                {
                    ListId = listId,
                    ViewId = viewId,
                    ListTitle = listTitle,
                    ViewTitle = viewTitle,
                    MapSpatialReference = mapSpatialReference,
                    ViewQuery = viewQuery,
                    Visible = true,
                    LayerSpatialReference = SPConstants.GCSSpatialReference
                };

            // SiteServerUrl stays unset for the current site. Otherwise it takes the
            // server-relative path when the URL lies in the current web application, and the full
            // site URL when it does not.
            if (!SharepointUtils.IsCurrentSite(siteUrl))
            {
                graphicLayer.SiteServerUrl = SharepointUtils.IsUrlWithinCurrentWebApplication(siteUrl)
                                                 ? siteServerRelativeUrl
                                                 : siteUrl;
            }

            string displayFieldName = null;

            if (viewFields != null)
            {
                graphicLayer.Fields = new Collection<FieldInfo>();

                foreach (string viewFieldName in viewFields)
                {
                    FieldInfo fieldInfo = SharepointUtils.GetFieldInfoForViewField(viewFieldName, listFields);

                    if (fieldInfo != null)
                    {
                        graphicLayer.Fields.Add(fieldInfo);

                        // The match ignores case, so 'Title' becomes the display field. If several
                        // fields match, the last wins; if none does, the display field stays null.
                        if (fieldInfo.Name.ToLower() == "title")
                        {
                            displayFieldName = fieldInfo.Name;
                        }
                    }
                }
            }

            // A configuration that carries neither a shape mapping nor a coordinate mapping leaves
            // every column name unset.
            if (locationFieldConf !=  null)
            {
                // A shape column mapping takes precedence, and the X and Y column names are then
                // left unset.
                if (locationFieldConf.ShapeFieldMapping !=  null)
                {
                    graphicLayer.ShapeColumnName = locationFieldConf.ShapeFieldMapping.ShapeFieldName;
                    graphicLayer.GeometryTypeInShapeColumn = locationFieldConf.ShapeFieldMapping.GeometryType;
                }
                else if (locationFieldConf.CoordinateFieldsMapping !=  null)
                {
                    // An empty name or the '-None-' placeholder falls back to ShapeY, and X falls
                    // back to ShapeX the same way. For example, X '-None-' and Y 'Lat' give
                    // 'ShapeX' and 'Lat'.
                    if (!string.IsNullOrEmpty(locationFieldConf.CoordinateFieldsMapping.YCoordinateFieldName))
                    {
                        string yFieldName = locationFieldConf.CoordinateFieldsMapping.YCoordinateFieldName;
                        if (yFieldName == "-None-") yFieldName = "ShapeY";

                        graphicLayer.YColumnName = yFieldName;
                    }
                    else
                    {
                        graphicLayer.YColumnName = "ShapeY";
                    }

                    if (!string.IsNullOrEmpty(locationFieldConf.CoordinateFieldsMapping.XCoordinateFieldName))
                    {
                        string xFieldName = locationFieldConf.CoordinateFieldsMapping.XCoordinateFieldName;
                        if (xFieldName == "-None-") xFieldName = "ShapeX";

                        graphicLayer.XColumnName = xFieldName;
                    }
                    else
                    {
                        graphicLayer.XColumnName = "ShapeX";
                    }
                }
            }else
            {
                // With no location configuration, the layer falls back to the ShapeX and ShapeY
                // columns.
                graphicLayer.YColumnName = "ShapeY";
                graphicLayer.XColumnName = "ShapeX";
            }

            // Point is used unless a shape column was mapped. A coordinate-mapped list gives
            // Point, and a shape-mapped list gives its configured geometry type.
            GeometryType geomType = graphicLayer.ShapeColumnName == null ? GeometryType.Point : graphicLayer.GeometryTypeInShapeColumn;

            // For example, list 'Stores' and view 'Open' give 'Stores.Open', and blank titles from
            // a missing Tag give '.'.
            string sharepointLayerName = string.Format("{0}.{1}", listTitle, viewTitle);

            //Set the display name for the layer in the map's table of contents.
            graphicLayer.SetValue(MapApplication.LayerNameProperty, sharepointLayerName);
            // Each call yields a fresh 32-hex-digit id without hyphens, so two layers made from
            // one view never share an id.
            graphicLayer.ID = Guid.NewGuid().ToString("N");
            graphicLayer.SetFields(graphicLayer.Fields);
            graphicLayer.SetGeometryType(geomType);
            graphicLayer.SetDisplayUrl(layerResource.Url);

            //Set the display field for the graphics layer if we were able to find the 
            //appropriate display field.
            graphicLayer.SetDisplayField(displayFieldName);

            // The completion is raised before this method returns, because nothing here is
            // asynchronous.
            OnCreateLayerCompleted(new CreateLayerCompletedEventArgs
            {
                GeometryType = geomType,
                UserState = userState,
                Layer = graphicLayer
            });
        }

        /// <summary>
        /// Gets the <see cref="ESRI.ArcGIS.Mapping.Core.DataSources.Resource"/>  for the specified serialized connection string.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        public override Resource GetResource(string connectionString, string proxyUrl)
        {
            // The connection string is taken as the site URL and becomes the root resource that
            // GetChildResourcesAsync expands.
            var resource = new Resource
            {
                Url = connectionString,
                ResourceType = ResourceType.Project
            };

            return resource;
        }

        /// <summary>
        /// Lists the resources under a resource: under a site (the project resource of a SharePoint
        /// connection), its lists that have a configured Location column; under such a list, its
        /// views, as the resources layers are created from.
        /// </summary>
        public override void GetChildResourcesAsync(Resource parentResource, Filter filter, object userState)
        {
            // Any resource other than a list is treated as a site whose Url names the web to
            // query.
            if (parentResource.ResourceType == ResourceType.SharePointList)
            {
                getViews(parentResource, userState);
                return;
            }

            string siteUrl = parentResource.Url.TrimEnd('/');
            var clientContext = new ClientContext(siteUrl);
            ListCollection lists = clientContext.Web.Lists;
            clientContext.Load(lists, ls => ls.Include(l => l.Title, l => l.Id, l => l.DefaultViewUrl, l => l.Fields));
            // The lists collection is filled only when the success callback runs, so it is read
            // there. Failures raise the catalog-failed event with the query's exception.
            clientContext.ExecuteQueryAsync(
                (o, e) => handleQueryResponse(siteUrl, new Uri(siteUrl).AbsolutePath, lists, userState),
                (o, e) => OnGetCatalogFailed(new ExceptionEventArgs(e.Exception, userState)));
        }

        /// <summary>
        /// Reads the list Tag from handleQueryResponse by position with hard casts: site URL,
        /// server-relative URL, list Id, title, fields, location configuration.
        /// </summary>
        private void getViews(Resource listResource, object userState)
        {
            var vals = (object[])listResource.Tag;
            string siteUrl = (string)vals[0];
            string listTitle = (string)vals[3];
            var clientContext = new ClientContext(siteUrl);
            List list = clientContext.Web.Lists.GetById((Guid)vals[2]);
            ViewCollection views = list.Views;
            clientContext.Load(views, vs => vs.Include(v => v.Id, v => v.Title, v => v.ViewFields, v => v.ViewQuery, v => v.DefaultView));
            clientContext.ExecuteQueryAsync((o, e) =>
            {
                // The default view keeps the list URL. Other views replace 'AllItems.aspx' in it
                // with their handled title plus '.aspx', so '/Lists/Stores/AllItems.aspx' becomes
                // '/Lists/Stores/Open.aspx' for a title handled to 'Open'. A URL that lacks
                // 'AllItems.aspx' is left unchanged. The Tag regroups the list slots into the ten
                // CreateLayerAsync reads, moving the fields from slot 4 to 6 and the configuration
                // from 5 to 8.
                var childResources = views.Select(view => new Resource
                {
                    DisplayName = view.Title,
                    ResourceType = ResourceType.SharePointView,
                    Url = view.DefaultView ? listResource.Url : listResource.Url.Replace("AllItems.aspx", string.Concat(handleQueryParam(view.Title), ".aspx")),
                    Tag = new object[] { siteUrl, vals[1], vals[2], view.Id, listTitle, view.Title, vals[4], view.ViewFields, vals[5], view.ViewQuery }
                }).ToList();
                // A list with no views still completes rather than fails, and the error text names
                // the list.
                OnGetCatalogCompleted(new GetCatalogCompletedEventArgs
                {
                    ChildResources = childResources,
                    UserState = userState,
                    Error = childResources.Count == 0 ? string.Format(Strings.ExceptionNoViewsFoundInList, listTitle) : null
                });
            }, (o, e) => OnGetCatalogFailed(new ExceptionEventArgs(e.Exception, userState)));
        }

        /// <summary>
        /// Only the first field of the location type in each list is considered.
        /// </summary>
        private void handleQueryResponse(string siteUrl, string siteServerRelativeUrl, ListCollection collList, object userState)
        {
            var childResources = new List<Resource>();
            var clientContext = new ClientContext(siteUrl);

            foreach (List list in collList)
            {
                if (list != null)
                {
                    LocationFieldConfiguration fieldConf = null;
                    Field field = SharepointUtils.GetFirstFieldOfTypeName(list, "ESRI.ArcGIS.Mapping.SharePoint.Location");

                    if (field != null)
                    {
                        fieldConf = new LocationFieldConfiguration(field.SchemaXml);

                        // A list qualifies when its coordinate mapping reports IsConfigured or its
                        // shape mapping names a shape field.
                        if ((fieldConf != null) &&
                            ((fieldConf.CoordinateFieldsMapping != null && fieldConf.CoordinateFieldsMapping.IsConfigured) 
                            || (fieldConf.ShapeFieldMapping != null && fieldConf.ShapeFieldMapping.ShapeFieldName != null)))
                        {
                            childResources.Add(new Resource
                            {
                                DisplayName = list.Title,
                                ResourceType = ResourceType.SharePointList,
                                Url = new Uri(new Uri(siteUrl), list.DefaultViewUrl).ToString(),
                                Tag = new object[] {
                                    siteUrl,
                                    siteServerRelativeUrl,
                                    list.Id,                // 2
                                    list.Title,             // 3
                                    list.Fields,            // 4
                                    fieldConf }
                            });
                        }
                    }
                }
            }

            string noResaultsMsg = null;

            // With no qualifying list, the query still completes, and the no-results message
            // becomes the error text.
            if (childResources.Count == 0)
            {
                noResaultsMsg = Strings.SharepointDataSourceNoResultsFound;
            }

            OnGetCatalogCompleted(new GetCatalogCompletedEventArgs
            {
                ChildResources = childResources,
                UserState = userState,
                Error = noResaultsMsg
            });
        }

        private string handleQueryParam(string str)
        {
            return SharepointUtils.HandleQueryParam(str);
        }

        /// <summary>
        /// Gets a value indicating whether [supports child resources].
        /// Resource needs to be of type SharePoint list, for SP we only support one level 
        /// of hierarchy for building the tree. 
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>
        /// 	<c>true</c> if [supports child resources]; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsChildResources(ESRI.ArcGIS.Mapping.Core.DataSources.Resource resource, 
            ESRI.ArcGIS.Mapping.Core.DataSources.Filter filter)
        {
                // Views are leaves that CreateLayerAsync turns into layers, and sites are expanded
                // by GetChildResourcesAsync without this check.
                return (resource.ResourceType == ResourceType.SharePointList);
        }

        public override string ID
        {
            get
            {
                // This value must match the 'SharePoint' literal that SharePointDataSourceProvider
                // compares ids against.
                return "SharePoint";
            }
        }
    }
}
