// Stand-in for SharePoint's row-to-parameters transformer of a web part connection: which consumer fields get
// the provider row's values. It hands the row on as it is.
namespace Microsoft.SharePoint.WebPartPages
{
    using System.Web.UI.WebControls.WebParts;

    public class SPRowToParametersTransformer : WebPartTransformer
    {
        public string[] ConsumerFieldNames { get; set; }

        public override object Transform(object providerData)
        {
            return providerData;
        }
    }
}
