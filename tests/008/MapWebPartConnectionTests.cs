// Tests of the map web part's consumer end of web part connections: a list view connected to the map hands it the list's rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using ESRI.ArcGIS.Mapping.SharePoint.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace Tests.WebParts
{
    public class MapWebPartConnectionTests
    {
        [Fact]
        public void ConnectedListView_HandsItsRowsToTheMap()
        {
            SPWeb web = SPFarm.Local.CreateSite("http://localhost/sites/connect" + Guid.NewGuid().ToString("N")).RootWeb;
            SPContext.Current = new SPContext(web);
            Guid listId = web.Lists.Add("Stores", "", SPListTemplateType.GenericList);
            SPList list = web.Lists[listId];
            list.Fields.Add("ShapeX", SPFieldType.Number, false);
            SPListItem item = list.Items.Add();
            item["Title"] = "Redlands";
            item["ShapeX"] = -117.19;
            item.Update();

            // The consumer end as a connection calls it with the provider's table (Mono's System.Web has no working
            // web part manager or connection points, so the connection's call is made here).
            var map = new MapWebPart();
            map.SetConnectionInterface(new XsltListViewWebPart { ListId = listId });

            var views = (List<DataView>)typeof(MapWebPart).GetField("_dataTableViews", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);
            DataRow row = views.Single().Table.Rows.Cast<DataRow>().Single();
            Assert.Equal("Redlands", row["Title"]);
            Assert.Equal(-117.19, Convert.ToDouble(row["ShapeX"]));
        }
    }
}
