// Tests of the helpers that keep the connected lists and the trace log: updating a connected list from its table
// (new rows added, items whose rows are gone deleted), and writing errors to the farm's trace log.
namespace CoreTests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.BusinessData.MetadataModel;
    using Microsoft.BusinessData.MetadataModel.Collections;
    using Microsoft.BusinessData.Runtime;
    using Microsoft.SharePoint.BusinessData.SharedService;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    [Collection("In-memory farm")]
    public class ListMaintenanceTests
    {
        // Plays the database behind the external content type: its finder returns the rows the test sets.
        public class TableConnector : EM4SPConnectorBase
        {
            internal static DynamicType[] Rows = new DynamicType[0];

            public override void executeFinder(IMethodInstance methodInstance, INamedPropertyDictionary miProperties, object[] args)
            {
                args[args.Length - 1] = Rows;
            }
        }

        static DynamicType Row(int id, string owner)
        {
            var row = new DynamicType();
            row["ParcelId"] = id;
            row["Owner"] = owner;
            row["BCSShapeX"] = -117.0 - id / 100.0;
            row["BCSShapeY"] = 34.0;
            return row;
        }

        [Fact]
        public void UpdatingAConnectedListAddsNewRowsAndDeletesItemsWhoseRowsAreGone()
        {
            // The model generated for the table, its connector pointed at the test's table.
            string entityName = "Parcels" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var id = new BDCDbField { BdcDbFieldName = "ParcelId", BdcDbFieldType = "System.Int32", IsKey = true };
            string model = new EM4SPBdcmFileGenerator
            {
                NameSpace = "Esri.Tests", EntityName = entityName, DatabaseConnectionString = "Data Source=db", DatabaseTableName = "dbo.Parcels",
                GeometryColumnName = "Shape", NativeSpatialType = "Microsoft.SqlServer.Types.SqlGeometry", GeometryPattern = BdcGeometryPattern.LatLng,
                GeometryServiceUrl = "http://gis.example/Geometry/GeometryServer", IdentityField = id,
                FieldInfos = new List<BDCDbField> { id, new BDCDbField { BdcDbFieldName = "Owner", BdcDbFieldType = "System.String" } }
            }.GenerateSchema();
            model = Regex.Replace(model, @"ESRI\.ArcGIS\.Mapping\.SharePoint\.Core\.SqlServerConnector,[^<]*", typeof(TableConnector).AssemblyQualifiedName);
            BdcService bdc = SPFarm.Local.Services.GetValue<BdcService>(string.Empty);
            if (bdc == null)
                SPFarm.Local.Services.Add(bdc = new BdcService());
            bdc.ImportModel(model);
            var helper = new BdcConnectListHelper(bdc.GetDatabaseBackedMetadataCatalog(null).GetEntity("Esri.Tests", entityName));

            // A connected list as the connect workflow makes it, holding the items of rows 17, 18 and 19.
            SPWeb web = SPFarm.Local.CreateSite("http://h3-" + Guid.NewGuid().ToString("N").Substring(0, 8)).RootWeb;
            SPList list = web.Lists[web.Lists.Add("Parcels", "", SPListTemplateType.GenericList)];
            list.RootFolder.Properties[SPConstants.ExternalDataFieldName] = "Parcel";
            list.RootFolder.Properties[SPConstants.ExternalGeometryPattern] = (int)BdcGeometryPattern.LatLng;
            list.RootFolder.Update();
            helper.addExternalDataColumn(list, "Parcel");
            list.Fields.Add("ShapeX", SPFieldType.Number, false);
            list.Fields.Add("ShapeY", SPFieldType.Number, false);
            foreach (string title in new[] { "17", "18", "19" })
            {
                SPListItem item = list.Items.Add();
                item["Title"] = title;
                item.Update();
            }

            TableConnector.Rows = new[] { Row(18, "Ann"), Row(17, "Bo"), Row(20, "Cy") };
            helper.updateConnectList(list);

            Assert.Equal(new[] { "17", "18", "20" }, list.Items.Cast<SPListItem>().Select(i => (string)i["Title"]).OrderBy(t => t));
            SPListItem added = list.Items.Cast<SPListItem>().Single(i => Equals(i["Title"], "20"));
            Assert.Equal("Cy", added["Parcel: Owner"]);
            Assert.Equal(-117.2, Convert.ToDouble(added["ShapeX"]), 6);

            // A value gone from its row is cleared on the item, though nothing else in the row changed.
            TableConnector.Rows = new[] { Row(18, null), Row(17, "Bo"), Row(20, "Cy") };
            helper.updateConnectList(list);
            Assert.Null(list.Items.Cast<SPListItem>().Single(i => Equals(i["Title"], "18"))["Parcel: Owner"]);

            // A table left empty empties the list.
            TableConnector.Rows = new DynamicType[0];
            helper.updateConnectList(list);
            Assert.Empty(list.Items.Cast<SPListItem>());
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
