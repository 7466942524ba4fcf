// Server control that renders the Silverlight plug-in object for a page or web part. Each initialization
// value is written into a hidden input beside the object, and the plug-in's initParams map each key to the
// id of that input, so values of any length and content (JSON) reach the application. Callback
// invocations are scripted against the scriptable object the application registers under the plug-in id.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Mapping.SharePoint.ServerControls
{
    public class SilverlightControlHost : WebControl
    {
        private readonly Dictionary<string, string> initializationData = new Dictionary<string, string>();
        private readonly List<SilverlightCallbackMethodInvoke> callbackMethodInvokes = new List<SilverlightCallbackMethodInvoke>();

        public SilverlightControlHost()
            : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>
        /// Url of the xap package.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Culture name handed to the plug-in (culture and uiculture) and to the application as "Culture".
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Url of the splash screen xaml shown while the xap downloads.
        /// </summary>
        public string SplashScreenSouce { get; set; }

        /// <summary>
        /// Name of a page script function that receives the download progress.
        /// </summary>
        public string OnSourceDownloadProgressChangedJavaScriptHandler { get; set; }

        public IDictionary<string, string> InitializationData
        {
            get { return initializationData; }
        }

        public IList<SilverlightCallbackMethodInvoke> CallbackMethodInvokes
        {
            get { return callbackMethodInvokes; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (callbackMethodInvokes.Count > 0 && Page != null)
            {
                ScriptManager.RegisterStartupScript(Page, typeof(SilverlightControlHost), ClientID + "_callbacks", GetCallbackScript(), true);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string clientId = ClientID;
            writer.Write("<div id=\"{0}_host\" style=\"width:{1};height:{2}\">",
                HttpUtility.HtmlAttributeEncode(clientId), SizeOf(Width), SizeOf(Height));

            var initParams = new StringBuilder();
            foreach (var entry in GetInitParams())
            {
                string fieldId = string.Format("{0}_{1}", clientId, entry.Key);
                writer.Write("<input type=\"hidden\" id=\"{0}\" value=\"{1}\" />",
                    HttpUtility.HtmlAttributeEncode(fieldId), HttpUtility.HtmlAttributeEncode(entry.Value ?? string.Empty));
                if (initParams.Length > 0)
                {
                    initParams.Append(',');
                }
                initParams.Append(entry.Key).Append('=').Append(fieldId);
            }

            writer.Write("<object id=\"{0}\" data=\"data:application/x-silverlight-2,\" type=\"application/x-silverlight-2\" width=\"100%\" height=\"100%\">",
                HttpUtility.HtmlAttributeEncode(clientId));
            WriteParam(writer, "source", Source);
            WriteParam(writer, "initParams", initParams.ToString());
            if (!string.IsNullOrEmpty(Culture))
            {
                WriteParam(writer, "culture", Culture);
                WriteParam(writer, "uiculture", Culture);
            }
            if (!string.IsNullOrEmpty(SplashScreenSouce))
            {
                WriteParam(writer, "splashscreensource", SplashScreenSouce);
            }
            if (!string.IsNullOrEmpty(OnSourceDownloadProgressChangedJavaScriptHandler))
            {
                WriteParam(writer, "onSourceDownloadProgressChanged", OnSourceDownloadProgressChangedJavaScriptHandler);
            }
            WriteParam(writer, "minRuntimeVersion", "4.0.50826.0");
            WriteParam(writer, "autoUpgrade", "true");
            WriteParam(writer, "windowless", "true");
            WriteParam(writer, "background", "transparent");
            WriteParam(writer, "enableHtmlAccess", "true");
            writer.Write("</object></div>");
        }

        private IEnumerable<KeyValuePair<string, string>> GetInitParams()
        {
            if (!string.IsNullOrEmpty(Culture) && !initializationData.ContainsKey("Culture"))
            {
                yield return new KeyValuePair<string, string>("Culture", Culture);
            }
            foreach (var entry in initializationData)
            {
                yield return entry;
            }
        }

        private string GetCallbackScript()
        {
            var script = new StringBuilder();
            string id = HttpUtility.JavaScriptStringEncode(ClientID);
            script.AppendFormat("(function(){{var p=document.getElementById('{0}');if(!p||!p.Content){{return;}}var o=p.Content['{0}'];if(!o){{return;}}", id);
            foreach (var invoke in callbackMethodInvokes)
            {
                script.AppendFormat("o['{0}']('{1}');", HttpUtility.JavaScriptStringEncode(invoke.MethodName), HttpUtility.JavaScriptStringEncode(invoke.Argument ?? string.Empty));
            }
            script.Append("})();");
            return script.ToString();
        }

        private static void WriteParam(HtmlTextWriter writer, string name, string value)
        {
            writer.Write("<param name=\"{0}\" value=\"{1}\" />", name, HttpUtility.HtmlAttributeEncode(value ?? string.Empty));
        }

        private static string SizeOf(Unit unit)
        {
            return unit.IsEmpty ? "100%" : unit.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
