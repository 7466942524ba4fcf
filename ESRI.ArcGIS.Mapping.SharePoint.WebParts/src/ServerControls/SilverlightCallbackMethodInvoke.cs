// One call into a running Silverlight application: the scriptable method to invoke and the string argument it gets.
namespace ESRI.ArcGIS.Mapping.SharePoint.ServerControls
{
    public class SilverlightCallbackMethodInvoke
    {
        public string MethodName { get; set; }

        public string Argument { get; set; }
    }
}
