// Tests of the SharePoint data source: browsing a site's mapped lists and their views, and the layer made from a view.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.Core.DataSources;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Tests.ClientCore
{
    /// <summary>
    /// This shares its collection name with SharepointUtilsTests, which sets the same static
    /// current-site values. xUnit runs the cases of one collection one at a time.
    /// </summary>
    [Collection("SharepointUtils current site")]
    public class SharePointDataSourceTests
    {
        /// <summary>
        /// This follows the same wait pattern as the connections helper. Here the handlers are
        /// removed after each call, because one data source is browsed twice, so the first call's
        /// handlers do not fire again. A failure is caught in two places: through the failed event
        /// and through the completed event's Error.
        /// </summary>
        private static List<Resource> getChildren(SharePointDataSource dataSource, Resource parent)
        {
            GetCatalogCompletedEventArgs result = null;
            Exception failure = null;
            var done = new ManualResetEvent(false);
            EventHandler<GetCatalogCompletedEventArgs> completed = (s, e) => { result = e; done.Set(); };
            EventHandler<ExceptionEventArgs> failed = (s, e) => { failure = e.Exception; done.Set(); };
            dataSource.GetCatalogCompleted += completed;
            dataSource.GetCatalogFailed += failed;
            dataSource.GetChildResourcesAsync(parent, Filter.None, null);
            Assert.True(done.WaitOne(20000));
            dataSource.GetCatalogCompleted -= completed;
            dataSource.GetCatalogFailed -= failed;
            Assert.Null(failure);
            Assert.Null(result.Error);
            return result.ChildResources.ToList();
        }

        [Fact]
        public void MappedListsViewsAndTheLayerOfAViewComeFromTheSite()
        {
            // Clears the process-wide farm, so the catalog below sees only the site built here.
            SPFarm.Reset();
            SPWeb web = SPFarm.Local.CreateSite("http://catalog.test").RootWeb;
            SPList stores = web.Lists[web.Lists.Add("Stores", "", SPListTemplateType.GenericList)];
            stores.Fields.Add("Lat", SPFieldType.Number, false);
            stores.Fields.Add("Lon", SPFieldType.Number, false);
            // The Location field's JSON names Lon as the X column and Lat as the Y column. The
            // layer's XColumnName and YColumnName asserted below come from this mapping.
            stores.Fields.AddFieldAsXml("<Field Type='ESRI.ArcGIS.Mapping.SharePoint.Location' DisplayName='Location' Name='Location' LocationFieldConfiguration='"
                + "{\"CoordinateFieldsMapping\":{\"XCoordinateFieldName\":\"Lon\",\"YCoordinateFieldName\":\"Lat\"}}' />");
            // Arguments are the view name, its fields in order, the CAML query, a row limit of
            // 100, paged, and not made the default. The layer's field order and ViewQuery are
            // checked against these.
            SPView mapView = stores.Views.Add("Stores Map", new StringCollection { "Title", "Lat", "Lon" }, "<OrderBy><FieldRef Name='Title' /></OrderBy>", 100, true, false);
            // This list has no Location field. The Single assertion below shows that it is left
            // out of the site's children.
            web.Lists.Add("Notes", "", SPListTemplateType.GenericList);
            // The data source works from these static current web application and site values, so
            // they must be set before it is used.
            SharepointUtils.SetCurrentWebAppUrl("http://catalog.test");
            SharepointUtils.SetCurrentSiteUrl("http://catalog.test");

            var dataSource = new SharePointDataSource();
            // The root resource comes from the site URL alone; its only child is the mapped list.
            Resource list = Assert.Single(getChildren(dataSource, dataSource.GetResource("http://catalog.test", null)));
            Assert.Equal("Stores", list.DisplayName);
            Assert.Equal(ResourceType.SharePointList, list.ResourceType);
            // A list resource points at the list's AllItems.aspx page.
            Assert.Equal("http://catalog.test/Lists/Stores/AllItems.aspx", list.Url);

            // The view is picked by name because the list has more than one view.
            Resource view = getChildren(dataSource, list).Single(r => r.DisplayName == "Stores Map");
            Assert.Equal(ResourceType.SharePointView, view.ResourceType);
            // The view's page is named after its display name without the space: "Stores Map"
            // gives StoresMap.aspx.
            Assert.Equal("http://catalog.test/Lists/Stores/StoresMap.aspx", view.Url);

            CreateLayerCompletedEventArgs created = null;
            dataSource.CreateLayerCompleted += (s, e) => created = e;
            // The result is read right after the call with no wait, so the layer must be created
            // before CreateLayerAsync returns.
            dataSource.CreateLayerAsync(view, new SpatialReference(3857), null);

            var layer = Assert.IsType<SharePointListGraphicsLayer>(created.Layer);
            Assert.Equal(GeometryType.Point, created.GeometryType);
            Assert.Equal(stores.ID, layer.ListId);
            Assert.Equal(mapView.ID, layer.ViewId);
            Assert.Equal("Lon", layer.XColumnName);
            Assert.Equal("Lat", layer.YColumnName);
            Assert.Null(layer.SiteServerUrl);
            Assert.Equal("<OrderBy><FieldRef Name='Title' /></OrderBy>", layer.ViewQuery);
            // The layer's fields keep the view's field order: Title, Lat, Lon.
            Assert.Equal(new[] { "Title", "Lat", "Lon" }, layer.Fields.Select(f => f.Name).ToArray());
            // The map spatial reference is the one passed to CreateLayerAsync, not one taken from
            // the list.
            Assert.Equal(3857, layer.MapSpatialReference.WKID);
        }
    }
}
