// Stand-in for SharePoint's stored connection between two web parts of a page.
namespace Microsoft.SharePoint.WebPartPages
{
    using System.Web.UI.WebControls.WebParts;

    public class SPWebPartConnection
    {
        public string ProviderConnectionPointID { get; set; }

        public string ConsumerConnectionPointID { get; set; }

        public WebPartTransformer Transformer { get; set; }
    }
}
