// Tests of the map web part's layers as the mapping framework stand-in joins them (its View and Map are WPF controls
// and do not load under Mono): a connected layer initialised when the app adds it to, or puts it back in, the map's
// layers; a SharePoint list layer written into the map document and the selected-layer XAML with its fields and
// pop-up settings; a chosen base map written with its service's address.
namespace MapWebPartAppTests
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.WebMap;
    using ESRI.ArcGIS.Mapping.Core;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
    using Xunit;

    public class MapLayersTests
    {
        static MapWebPartConnectionLayer ConnectedLayer(string id, string title)
        {
            return new MapWebPartConnectionLayer
            {
                ID = id,
                XColumnName = "X",
                YColumnName = "Y",
                LayerSpatialReference = new SpatialReference(4326),
                Data = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Title", title }, { "X", 2.35 }, { "Y", 48.85 } } }
            };
        }

        [Fact]
        public void ConnectedLayersGetTheirGraphicsWhenAddedOrPutBackInPlace()
        {
            // MainPage.addConnectedLayers adds; RefreshLayers removes the old layer and inserts the new one at its index.
            var layers = new LayerCollection();
            int initializedReports = 0;
            layers.LayersInitialized += (o, e) => initializedReports++;
            layers.Add(ConnectedLayer("shops", "Paris"));
            layers.Add(ConnectedLayer("depots", "Lyon"));
            layers.RemoveAt(0);
            layers.Insert(0, ConnectedLayer("shops", "Lille"));

            var shops = (MapWebPartConnectionLayer)layers["shops"];
            Assert.True(shops.IsInitialized);
            Assert.Equal("Lille", Assert.Single(shops.Graphics).Attributes["Title"]);
            Assert.Equal(48.85, ((MapPoint)shops.Graphics[0].Geometry).Y);
            Assert.Single(((GraphicsLayer)layers["depots"]).Graphics);
            Assert.True(initializedReports >= 3);
        }

        [Fact]
        public void ListLayerIsWrittenWithItsFieldsAndPopupSettings()
        {
            var layer = new SharePointListGraphicsLayer
            {
                ID = "stores",
                ListId = new System.Guid("0f6b2f5e-3d5c-4bd3-9d49-2f1b0e1c3a77"),
                XColumnName = "X",
                YColumnName = "Y",
                Opacity = 0.5,
                Fields = new Collection<FieldInfo> { new FieldInfo { Name = "Title", DisplayName = "Store & name", VisibleOnMapTip = true } }
            };
            layer.SetIsPopupEnabled(false);
            layer.SetDisplayField("Title");

            // As the View writes the selected layer: its element inside a ContentControl, with the app's prefixes.
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("ContentControl", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                layer.Serialize(writer, new Dictionary<string, string> { { "esriSharePoint", "clr-namespace:ESRI.ArcGIS.Mapping.SharePoint.Client.Core;assembly=ESRI.ArcGIS.Mapping.SharePoint.Client.Core" } });
                writer.WriteEndElement();
            }

            XElement element = XDocument.Parse(text.ToString()).Root.Elements().Single();
            XNamespace core = "clr-namespace:ESRI.ArcGIS.Mapping.Core;assembly=ESRI.ArcGIS.Mapping.Controls";
            Assert.Equal("SharePointListGraphicsLayer", element.Name.LocalName);
            Assert.Equal("0f6b2f5e-3d5c-4bd3-9d49-2f1b0e1c3a77", (string)element.Attribute("ListId"));
            Assert.Equal("0.5", (string)element.Attribute("Opacity"));
            Assert.Equal("False", (string)element.Attribute(core + "LayerExtensions.IsPopupEnabled"));
            Assert.Equal("Title", (string)element.Attribute(core + "LayerExtensions.DisplayField"));
            XElement collection = element.Element(core + "LayerExtensions.Fields").Elements().Single();
            string[] typeArgument = ((string)collection.Attribute(XNamespace.Get("http://schemas.microsoft.com/winfx/2009/xaml") + "TypeArguments")).Split(':');
            Assert.Equal(core, collection.GetNamespaceOfPrefix(typeArgument[0]));
            XElement field = collection.Elements(core + "FieldInfo").Single();
            Assert.Equal("Store & name", (string)field.Attribute("DisplayName"));
            Assert.Equal("True", (string)field.Attribute("VisibleOnMapTip"));
        }

        [Fact]
        public void ChosenBaseMapIsWrittenWithItsServiceUrl()
        {
            // As View.GetMapConfiguration writes the layer that ChangeBaseMap puts in the map. (A heat map's writer names
            // the WPF gradient type, so it is followed through the code, not run.)
            var baseMap = new ArcGISTiledMapServiceLayer { ID = "Streets", Url = "http://127.0.0.1/arcgis/rest/services/Streets/MapServer" };
            Document.SetIsBaseMap(baseMap, true);
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
                new LayerXamlWriter(writer, null).WriteLayer(baseMap, "ArcGISTiledMapServiceLayer", "http://schemas.esri.com/arcgis/client/2009");

            XElement element = XDocument.Parse(text.ToString()).Root;
            Assert.Equal(baseMap.Url, (string)element.Attribute("Url"));
            Assert.Equal("True", (string)element.Attribute(XNamespace.Get("clr-namespace:ESRI.ArcGIS.Client.WebMap;assembly=ESRI.ArcGIS.Client") + "Document.IsBaseMap"));
        }
    }
}
