// Assembly attributes of the web parts: the page components of the map web part and of the Location field are served as web resources.
[assembly: System.Web.UI.WebResource("ESRI.ArcGIS.Mapping.SharePoint.WebParts.Javascript.ESRI.ArcGIS.Mapping.SharePoint.WebParts.MapWebPart.js", "text/javascript")]
[assembly: System.Web.UI.WebResource("ESRI.ArcGIS.Mapping.SharePoint.WebParts.Javascript.ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField.js", "text/javascript")]
