// Tests of the connected list's list receiver: deleting the list removes the timer job named after it.
namespace CoreTests
{
    using System;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    [Collection("In-memory farm")]
    public class BCSListEventReceiverTests
    {
        [Fact]
        public void DeletingTheListRemovesItsTimerJob()
        {
            SPSite site = SPFarm.Local.CreateSite("http://h3-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string title = "Parcels " + Guid.NewGuid().ToString("N");
            SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add(title, "", SPListTemplateType.GenericList)];
            // Registered as the connect workflow registers it on the list it makes.
            list.AddEventReceiver(typeof(BCSListEventReceiver).Assembly.FullName, typeof(BCSListEventReceiver).FullName, 10000, SPEventReceiverType.ListDeleted, SPEventHostType.List);
            new SPJobDefinition(title, site.WebApplication, null, SPJobLockType.Job).Update();
            new SPJobDefinition(title + " other", site.WebApplication, null, SPJobLockType.Job).Update();

            list.Delete();

            Assert.Equal(new[] { title + " other" }, site.WebApplication.JobDefinitions.Select(j => j.Name).Where(n => n.StartsWith(title)));
        }
    }
}
