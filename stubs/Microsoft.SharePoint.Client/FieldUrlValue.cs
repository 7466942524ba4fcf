// Stand-in for the value of a URL field in the client object model.
namespace Microsoft.SharePoint.Client
{
    public class FieldUrlValue
    {
        public string Url { get; set; }

        public string Description { get; set; }
    }
}
