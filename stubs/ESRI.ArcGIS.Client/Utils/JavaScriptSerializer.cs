// Stand-in for the mapping client API: reads JSON text into dictionaries, arrays and values.
namespace ESRI.ArcGIS.Client.Utils
{
    public class JavaScriptSerializer
    {
        public object DeserializeObject(string input)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(input);
        }
    }
}
