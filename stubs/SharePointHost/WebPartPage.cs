// Stand-in host: a web part page. The web part comes from the gallery's .webpart file named in the query
// (WebPart=MapWebPart), with the file's properties and the query's other values set on it. It is placed straight
// on the page, since a WebPartZone cannot render a web part under Mono (WebPart.Direction is not implemented).
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace SharePointHost
{
    public class WebPartPage : Page
    {
        private static readonly XNamespace v3 = "http://schemas.microsoft.com/WebPart/v3";

        protected PlaceHolder zone;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPFile file = SPContext.Current.Web.GetCatalog(SPListTemplateType.WebPartCatalog).RootFolder.Files[Request.QueryString["WebPart"] + ".webpart"];
            XElement definition = XDocument.Load(new MemoryStream(file.OpenBinary())).Root.Element(v3 + "webPart");
            Type type = Type.GetType((string)definition.Element(v3 + "metaData").Element(v3 + "type").Attribute("name"), true);
            WebPart part = (WebPart)Activator.CreateInstance(type);
            part.ID = "g_" + Guid.NewGuid().ToString("N");
            foreach (XElement property in definition.Element(v3 + "data").Element(v3 + "properties").Elements(v3 + "property"))
            {
                Set(part, (string)property.Attribute("name"), property.Value);
            }
            foreach (string name in Request.QueryString.AllKeys)
            {
                if (name != "WebPart")
                    Set(part, name, Request.QueryString[name]);
            }
            zone.Controls.Add(part);
        }

        private static void Set(object target, string name, string value)
        {
            var property = target.GetType().GetProperty(name);
            if (property != null && property.CanWrite)
                property.SetValue(target, Convert.ChangeType(value, property.PropertyType), null);
        }
    }
}
