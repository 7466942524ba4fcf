// Tests of the external data connection: the external content types the farm's BDC catalog holds for this
// connector (as the BCS association form lists them), and the external data column added to a connected list.
namespace CoreTests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Microsoft.BusinessData.MetadataModel;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.BusinessData.SharedService;
    using Xunit;

    [Collection("In-memory farm")]
    public class ExternalDataTests
    {
        // Imports the model generated for a table into the farm's BDC service, as an administrator would.
        static IEntity ImportModel(string entityName)
        {
            BdcService bdc = SPFarm.Local.Services.GetValue<BdcService>(string.Empty);
            if (bdc == null)
                SPFarm.Local.Services.Add(bdc = new BdcService());
            var id = new BDCDbField { BdcDbFieldName = "ParcelId", BdcDbFieldType = "System.Int32", IsKey = true };
            bdc.ImportModel(new EM4SPBdcmFileGenerator
            {
                NameSpace = "Esri.Tests",
                EntityName = entityName,
                DatabaseConnectionString = "Data Source=db;Initial Catalog=gis;Integrated Security=True",
                DatabaseTableName = "dbo.Parcels",
                GeometryColumnName = "Shape",
                NativeSpatialType = "Microsoft.SqlServer.Types.SqlGeometry",
                GeometryPattern = BdcGeometryPattern.LatLng,
                GeometryServiceUrl = "http://gis.example/Geometry/GeometryServer",
                IdentityField = id,
                FieldInfos = new List<BDCDbField> { id, new BDCDbField { BdcDbFieldName = "Owner", BdcDbFieldType = "System.String" }, new BDCDbField { BdcDbFieldName = "Built", BdcDbFieldType = "System.DateTime" } }
            }.GenerateSchema());
            return bdc.GetDatabaseBackedMetadataCatalog(null).GetEntity("Esri.Tests", entityName);
        }

        [Fact]
        public void TheConnectorsExternalContentTypesAreListed()
        {
            string name = "Parcels" + Guid.NewGuid().ToString("N").Substring(0, 6);
            ImportModel(name);
            SPSite site = SPFarm.Local.CreateSite("http://h3-" + Guid.NewGuid().ToString("N").Substring(0, 8));

            BdcEntityMetadata entity = BdcDbHelper.getExsitingEM4SPECT(site).Single(e => e.BdcEntityName == name);

            Assert.Equal("dbo.Parcels", entity.TableName);
            Assert.Equal("ParcelId", entity.IdFieldName);
            Assert.Equal("Shape", entity.GeometryFieldName);
            Assert.Equal("[[ParcelId]],[[Owner]],[[Built]]", entity.FieldNames);
            Assert.Equal("Microsoft.SqlServer.Types.SqlGeometry", entity.NativeSpatialType);
            Assert.True(entity.IsPointData);
        }

        [Fact]
        public void AConnectedListGetsTheExternalDataColumnWithItsSecondaryFields()
        {
            var helper = new BdcConnectListHelper(ImportModel("Parcels" + Guid.NewGuid().ToString("N").Substring(0, 6)));
            SPWeb web = SPFarm.Local.CreateSite("http://h3-" + Guid.NewGuid().ToString("N").Substring(0, 8)).RootWeb;
            SPList list = web.Lists[web.Lists.Add("Parcels", "", SPListTemplateType.GenericList)];

            helper.addExternalDataColumn(list, "Parcel");

            SPBusinessDataField field = list.Fields.Cast<SPField>().OfType<SPBusinessDataField>().Single();
            Assert.Equal("ParcelId", field.BdcFieldName);
            // Text and number fields become secondary columns; dates and the shape columns do not.
            Assert.Equal(new[] { "ParcelId", "Owner" }, field.GetSecondaryFieldsNames());
            Assert.True(list.DefaultView.ViewFields.Exists("Parcel: Owner"));
            // A list has at most one external data column.
            helper.addExternalDataColumn(list, "Parcel 2");
            Assert.Single(list.Fields.Cast<SPField>().OfType<SPBusinessDataField>());
        }
    }
}
