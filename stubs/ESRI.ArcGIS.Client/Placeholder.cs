namespace ESRI.ArcGIS.Client { }
