// Tests of the helpers that keep the connected lists and the trace log: removing list items whose external rows
// are gone, and writing errors to the farm's trace log.
namespace CoreTests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    [Collection("In-memory farm")]
    public class ListMaintenanceTests
    {
        static SPList ConnectedList(params string[] titles)
        {
            SPSite site = SPFarm.Local.CreateSite("http://h3-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            SPWeb web = site.RootWeb;
            SPList list = web.Lists[web.Lists.Add("Parcels", "", SPListTemplateType.GenericList)];
            foreach (string title in titles)
            {
                SPListItem item = list.Items.Add();
                item["Title"] = title;
                item.Update();
            }
            return list;
        }

        // BdcConnectListHelper.updateConnectList deletes the items whose identifiers the source no longer returns.
        static IEnumerable<string> DeleteStale(SPList list, params string[] remainingIds)
        {
            typeof(BdcConnectListHelper).GetMethod("deleteItems", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { list, remainingIds.ToList() });
            return list.Items.Cast<SPListItem>().Select(i => (string)i["Title"]).OrderBy(t => t);
        }

        [Fact]
        public void ItemsWhoseRowsAreGoneAreDeleted()
        {
            Assert.Equal(new[] { "17", "18" }, DeleteStale(ConnectedList("17", "18", "19"), "18", "17"));
            Assert.Equal(new[] { "18" }, DeleteStale(ConnectedList("17", "18"), "18"));
            Assert.Empty(DeleteStale(ConnectedList("17", "18")));
        }

        [Fact]
        public void LoggedErrorsKeepTheirText()
        {
            string message = "The locator list could not be read " + Guid.NewGuid();

            Logger.LogError(message);

            Assert.Contains(SPDiagnosticsServiceBase.WrittenTraces, t => t.Contains(message));
        }
    }
}
