// Stand-in for the mapping framework: the message and details an error display shows.
namespace ESRI.ArcGIS.Mapping.Controls
{
    public class ErrorData
    {
        public string Message { get; set; }

        public string StackTrace { get; set; }
    }
}
