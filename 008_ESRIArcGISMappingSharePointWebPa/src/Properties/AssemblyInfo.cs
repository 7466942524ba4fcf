// Assembly attributes of the web parts: the map web part's page component is served as a web resource.
[assembly: System.Web.UI.WebResource("ESRI.ArcGIS.Mapping.SharePoint.WebParts.Javascript.ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.js", "text/javascript")]
