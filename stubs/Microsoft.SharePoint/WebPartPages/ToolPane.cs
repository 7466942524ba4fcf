// Stand-in for SharePoint's tool pane: the editor zone of a web part page, with its OK and Apply buttons.
namespace Microsoft.SharePoint.WebPartPages
{
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    public class ToolPane : EditorZone
    {
        private readonly Button ok = new Button { ID = "OKBtn" };
        private readonly Button apply = new Button { ID = "AppBtn" };

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            Controls.Add(ok);
            Controls.Add(apply);
        }

        public Button OK
        {
            get { return ok; }
        }

        public Button Apply
        {
            get { return apply; }
        }
    }
}
