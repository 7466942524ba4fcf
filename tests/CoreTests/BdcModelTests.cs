// Tests of the BDC model that EM4SPBdcmFileGenerator writes for one SQL table: the custom LOB system served by
// SqlServerConnector, the ReadList, ReadItem and Update methods, and the shape columns each geometry pattern adds.
namespace CoreTests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Xunit;

    /// <summary>
    /// Generate builds one model for a three-column table. The helpers below pull properties and
    /// entity type descriptors out of its methods. Each check runs on every method of the model.
    /// </summary>
    public class BdcModelTests
    {
        /// <summary>
        /// Every element of the model is in this namespace, so each lookup must be qualified with
        /// it.
        /// </summary>
        static readonly XNamespace Bdc = "http://schemas.microsoft.com/windows/2007/BusinessDataCatalog";

        /// <summary>
        /// ParcelId is both the identity field and the first entry of FieldInfos. Owner allows null
        /// and Area does not. The XML declaration is checked on the raw text before parsing, where
        /// its utf-8 encoding is still visible as written.
        /// </summary>
        static XDocument Generate(BdcGeometryPattern pattern, string geometryServiceUrl = "http://gis.example/Geometry/GeometryServer")
        {
            var id = new BDCDbField { BdcDbFieldName = "ParcelId", BdcDbFieldType = "System.Int32", IsKey = true, IsReadOnly = true };
            var generator = new EM4SPBdcmFileGenerator
            {
                NameSpace = "Esri.Parcels",
                EntityName = "Parcels",
                DatabaseConnectionString = "Data Source=db;Initial Catalog=gis;Integrated Security=True",
                DatabaseTableName = "dbo.Parcels",
                GeometryColumnName = "Shape",
                NativeSpatialType = "Microsoft.SqlServer.Types.SqlGeography",
                GeometryPattern = pattern,
                GeometryServiceUrl = geometryServiceUrl,
                IdentityField = id,
                FieldInfos = new List<BDCDbField>
                {
                    id,
                    new BDCDbField { BdcDbFieldName = "Owner", BdcDbFieldType = "System.String", AllowDBNull = true },
                    new BDCDbField { BdcDbFieldName = "Area", BdcDbFieldType = "System.Double" }
                }
            };
            string xml = generator.GenerateSchema();
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            return XDocument.Parse(xml);
        }

        static string Property(XElement method, string name)
        {
            // Single fails the check if the named property is missing from the method or appears
            // twice.
            return method.Element(Bdc + "Properties").Elements(Bdc + "Property").Single(p => (string)p.Attribute("Name") == name).Value;
        }

        static IEnumerable<string> EntityDescriptorNames(XElement method)
        {
            // Finds the one descriptor named after the entity, "Parcels", and returns the names of
            // its direct child descriptors in document order. These are the table columns plus any
            // shape columns.
            return method.Descendants(Bdc + "TypeDescriptor").Single(t => (string)t.Attribute("Name") == "Parcels")
                .Element(Bdc + "TypeDescriptors").Elements(Bdc + "TypeDescriptor").Select(t => (string)t.Attribute("Name"));
        }

        [Fact]
        public void ModelDescribesTheTableForTheConnector()
        {
            XDocument model = Generate(BdcGeometryPattern.ShapeAsJson);

            XElement lobSystem = model.Root.Element(Bdc + "LobSystems").Element(Bdc + "LobSystem");
            Assert.Equal("ParcelsSystem", (string)lobSystem.Attribute("Name"));
            Assert.Equal("Custom", (string)lobSystem.Attribute("Type"));
            // The LOB system's first property holds the connector's assembly-qualified type name.
            string utility = lobSystem.Element(Bdc + "Properties").Element(Bdc + "Property").Value;
            Assert.StartsWith("ESRI.ArcGIS.Mapping.SharePoint.Core.SqlServerConnector,", utility);
            Assert.Contains(typeof(SqlServerConnector).Assembly.FullName, utility);

            XElement entity = lobSystem.Element(Bdc + "Entities").Element(Bdc + "Entity");
            Assert.Equal("Esri.Parcels", (string)entity.Attribute("Namespace"));
            Assert.Equal("System.Int32", (string)entity.Element(Bdc + "Identifiers").Element(Bdc + "Identifier").Attribute("TypeName"));

            var methods = entity.Element(Bdc + "Methods").Elements(Bdc + "Method").ToList();
            // The methods must appear in exactly this order, and each has one method instance of
            // the matching type.
            Assert.Equal(new[] { "ReadList", "ReadItem", "Update" }, methods.Select(m => (string)m.Attribute("Name")));
            Assert.Equal(new[] { "Finder", "SpecificFinder", "Updater" },
                methods.Select(m => (string)m.Element(Bdc + "MethodInstances").Element(Bdc + "MethodInstance").Attribute("Type")));

            XElement readList = methods[0];
            // Each field name is wrapped in double brackets, and the names are comma-joined in
            // FieldInfos order.
            Assert.Equal("[[ParcelId]],[[Owner]],[[Area]]", Property(readList, "FieldNames"));
            Assert.Equal("System.Int32,System.String,System.Double", Property(readList, "FieldTypes"));
            Assert.Equal("[[ParcelId]]", Property(readList, "ReadOnlyFieldNames"));
            // Only fields marked AllowDBNull are listed here, so Owner appears and Area does not.
            Assert.Equal("[[Owner]]", Property(readList, "AllowDBNullFieldNames"));
            Assert.Equal("dbo.Parcels", Property(readList, "TableName"));
            Assert.Equal("ParcelId", Property(readList, "IdColumnName"));

            var readListDescriptors = readList.Descendants(Bdc + "TypeDescriptor").ToList();
            // Area is described as nullable double even though its field does not allow null.
            Assert.Equal("System.Nullable`1[[System.Double]]", (string)readListDescriptors.Single(t => (string)t.Attribute("Name") == "Area").Attribute("TypeName"));
            XElement idDescriptor = readListDescriptors.Single(t => (string)t.Attribute("Name") == "ParcelId");
            Assert.Equal("Identifier", (string)idDescriptor.Attribute("IdentifierName"));
            // The key field's descriptor points at the entity identifier and is marked read-only.
            Assert.Equal("true", (string)idDescriptor.Attribute("ReadOnly"));
        }

        [Fact]
        public void PointDataCarriesXAndYShapeColumnsAndShapesCarryJson()
        {
            // The connector reads BCSShapeX/BCSShapeY whenever IsPointData is set, so both must follow the same pattern.
            foreach (XElement method in Generate(BdcGeometryPattern.LatLng).Descendants(Bdc + "Method"))
            {
                Assert.Equal("true", Property(method, "IsPointData"));
                // With LatLng, BCSShapeX and BCSShapeY are appended after the table fields. The
                // geometry column "Shape" itself is not among the descriptors.
                Assert.Equal(new[] { "ParcelId", "Owner", "Area", "BCSShapeX", "BCSShapeY" }, EntityDescriptorNames(method));
            }
            foreach (XElement method in Generate(BdcGeometryPattern.ShapeAsJson).Descendants(Bdc + "Method"))
            {
                Assert.Equal("false", Property(method, "IsPointData"));
                // With ShapeAsJson, a single BCSShapeColumn is appended instead of the X and Y
                // pair.
                Assert.Equal(new[] { "ParcelId", "Owner", "Area", "BCSShapeColumn" }, EntityDescriptorNames(method));
            }
        }

        [Fact]
        public void ModelWithoutGeometryServiceHasAnEmptyGeometryServiceUrl()
        {
            // A null geometry service URL must still give the property on every method, holding an
            // empty string.
            foreach (XElement method in Generate(BdcGeometryPattern.LatLng, null).Descendants(Bdc + "Method"))
            {
                Assert.Equal("", Property(method, "GeometryServiceUrl"));
            }
        }
    }
}
