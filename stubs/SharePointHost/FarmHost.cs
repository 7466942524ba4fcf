// Stand-in host: runs inside the ASP.NET application domain. It builds the in-memory farm (a site collection on
// http://localhost), installs the field types and activates the features found in the package folder (elements
// first, then the feature's own receiver), and then runs the command line's steps in order: requests for pages,
// page methods and web part pages, list item changes and the features' deactivation, printing what each returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace SharePointHost
{
    public class FarmHost : MarshalByRefObject
    {
        private static readonly XNamespace sp = "http://schemas.microsoft.com/sharepoint/";

        // Field type name -> the virtual path of its editor control, as the fldtypes files give them.
        internal static readonly Dictionary<string, string> FieldEditors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private SPSite site;
        // The activated features with their receivers, in order of activation.
        private readonly List<KeyValuePair<SPFeatureReceiver, SPFeature>> features = new List<KeyValuePair<SPFeatureReceiver, SPFeature>>();
        private TextWriter output;

        public override object InitializeLifetimeService() { return null; }

        public string Run(string template, string[] args)
        {
            output = new StringWriter();
            SPFarm.Reset();
            site = SPFarm.Local.CreateSite("http://localhost");
            SPContext.Current = new SPContext(site.RootWeb);
            InstallFieldTypes(Path.Combine(template, "XML"));
            Deploy(template);
            foreach (string feature in Directory.GetDirectories(Path.Combine(template, "FEATURES")))
            {
                ActivateFeature(feature);
            }

            for (int i = 0; i < args.Length; i++)
            {
                string command = args[i].ToLowerInvariant();
                List<string> rest = new List<string>();
                while (i + 1 < args.Length && !IsCommand(args[i + 1]))
                {
                    rest.Add(args[++i]);
                }
                try
                {
                    RunStep(command, rest);
                }
                catch (Exception e)
                {
                    output.WriteLine("!! " + command + " failed: " + e.GetBaseException().Message);
                }
            }
            return output.ToString();
        }

        private static bool IsCommand(string arg)
        {
            return new[] { "activate", "deactivate", "get", "post", "webpart", "list", "additem", "setitem", "items", "fields" }.Contains(arg.ToLowerInvariant());
        }

        private void RunStep(string command, List<string> rest)
        {
            SPWeb web = site.RootWeb;
            switch (command)
            {
                case "activate":
                    output.WriteLine("== lists");
                    foreach (SPList list in web.Lists)
                    {
                        output.WriteLine("{0} ({1} items)", list.Title, list.ItemCount);
                        if (list.Fields.ContainsField("Value"))
                        {
                            foreach (SPListItem item in list.Items)
                                output.WriteLine("  {0} = {1}", item["Title"], item["Value"]);
                        }
                    }
                    foreach (SPWorkflowTemplate template in web.WorkflowTemplates)
                        output.WriteLine("workflow template {0} ({1}) {2}", template.Name, template.BaseId, template.AssociationUrl);
                    foreach (SPWorkflowAssociation association in web.WorkflowAssociations)
                        output.WriteLine("site workflow {0} ({1})", association.Name, association.BaseId);
                    break;
                case "deactivate":
                    // As SharePoint deactivates a feature: its receiver's FeatureDeactivating, last activated first.
                    foreach (var feature in Enumerable.Reverse(features))
                        feature.Key.FeatureDeactivating(new SPFeatureReceiverProperties(feature.Value));
                    output.WriteLine("== web part gallery");
                    foreach (SPListItem item in web.GetCatalog(SPListTemplateType.WebPartCatalog).Items)
                        output.WriteLine("{0} (Group {1})", item.Name, item["Group"]);
                    foreach (SPWorkflowAssociation association in web.WorkflowAssociations)
                        output.WriteLine("site workflow {0} ({1})", association.Name, association.BaseId);
                    break;
                case "get":
                    Request("GET", rest[0], null);
                    break;
                case "post":
                    Request("POST", rest[0], rest.Skip(1).ToList());
                    break;
                case "webpart":
                    Request("GET", "/WebPartPage.aspx?WebPart=" + HttpUtility.UrlEncode(rest[0]) + string.Concat(rest.Skip(1).Select(p => "&" + QueryPair(p))), null);
                    break;
                case "list":
                    web.Lists.Add(rest[0], string.Empty, SPListTemplateType.GenericList);
                    SPList created = web.Lists[rest[0]];
                    foreach (string field in rest.Skip(1))
                    {
                        string[] nameType = field.Split(new[] { ':' }, 2);
                        created.Fields.Add(created.Fields.CreateNewField(nameType.Length > 1 ? nameType[1] : "Text", nameType[0]));
                    }
                    created.Update();
                    output.WriteLine("== list {0} {1}", created.Title, created.ID);
                    break;
                case "additem":
                    SPListItem added = web.Lists[rest[0]].Items.Add();
                    SetValues(added, rest.Skip(1));
                    added.Update();
                    output.WriteLine("== added item {0} to {1}", added.ID, rest[0]);
                    PrintItem(added);
                    break;
                case "setitem":
                    SPListItem changed = web.Lists[rest[0]].GetItemById(int.Parse(rest[1]));
                    SetValues(changed, rest.Skip(2));
                    changed.Update();
                    output.WriteLine("== changed item {0} of {1}", changed.ID, rest[0]);
                    PrintItem(changed);
                    break;
                case "items":
                    foreach (SPListItem item in web.Lists[rest[0]].Items)
                        PrintItem(item);
                    break;
                case "fields":
                    foreach (SPField field in web.Lists[rest[0]].Fields)
                        if (!field.Hidden)
                            output.WriteLine("{0} ({1}) {2}", field.InternalName, field.TypeAsString, field.SchemaXml);
                    foreach (SPWorkflowAssociation association in web.Lists[rest[0]].WorkflowAssociations)
                        output.WriteLine("association {0} ({1}) {2}", association.Name, association.BaseId, association.AssociationData);
                    break;
                default:
                    output.WriteLine("!! unknown step " + command);
                    break;
            }
        }

        private static string QueryPair(string pair)
        {
            string[] nameValue = pair.Split(new[] { '=' }, 2);
            return HttpUtility.UrlEncode(nameValue[0]) + "=" + HttpUtility.UrlEncode(nameValue.Length > 1 ? nameValue[1] : string.Empty);
        }

        private static void SetValues(SPListItem item, IEnumerable<string> pairs)
        {
            foreach (string pair in pairs)
            {
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                item[nameValue[0]] = nameValue.Length > 1 ? nameValue[1] : null;
            }
        }

        private void PrintItem(SPListItem item)
        {
            output.WriteLine("item {0}", item.ID);
            foreach (SPField field in item.ParentList.Fields)
            {
                object value = field.Hidden ? null : item[field.Id];
                if (value != null)
                    output.WriteLine("  {0} = {1}", field.InternalName, value);
            }
        }

        // Registers each custom field type's class and editor control from the fldtypes files.
        private static void InstallFieldTypes(string xmlFolder)
        {
            foreach (string file in Directory.GetFiles(xmlFolder, "fldtypes*.xml"))
            {
                foreach (XElement type in XDocument.Load(file).Root.Elements("FieldType"))
                {
                    Func<string, string> value = name => (string)type.Elements("Field").FirstOrDefault(f => (string)f.Attribute("Name") == name);
                    SPFarm.Local.RegisterFieldType(value("TypeName"), Type.GetType(value("FieldTypeClass"), true));
                    if (value("FieldEditorUserControl") != null)
                        FieldEditors[value("TypeName")] = "~" + value("FieldEditorUserControl");
                }
            }
        }

        // Puts the package's layouts files, control templates and the host's own pages where their URLs lead.
        private static void Deploy(string template)
        {
            string root = HttpRuntime.AppDomainAppPath;
            string layouts = Path.Combine(root, "_layouts", HivePrefix());
            Copy(Path.Combine(template, "LAYOUTS"), layouts);
            Copy(Path.Combine(template, "CONTROLTEMPLATES"), Path.Combine(root, "_controltemplates"));
            File.Copy(Path.Combine(template, "HOST", "WebPartPage.aspx"), Path.Combine(root, "WebPartPage.aspx"), true);
            File.Copy(Path.Combine(template, "HOST", "FldEdit.aspx"), Path.Combine(layouts, "FldEdit.aspx"), true);
        }

        // The layouts folder of the farm's version: /_layouts/15/ on a 2013 farm, /_layouts/ on a 2010 farm.
        private static string HivePrefix()
        {
            return typeof(SPFarm).Assembly.GetName().Version.Major == 15 ? "15" : string.Empty;
        }

        private static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        // Provisions the feature's elements (workflow templates, files into lists) and then runs its receiver.
        private void ActivateFeature(string folder)
        {
            XElement feature = XDocument.Load(Path.Combine(folder, "Feature.xml")).Root;
            foreach (XElement manifest in feature.Descendants(sp + "ElementManifest"))
            {
                string location = Path.Combine(folder, ((string)manifest.Attribute("Location")).Replace('\\', '/'));
                foreach (XElement element in XDocument.Load(location).Root.Elements())
                {
                    // Only Workflow and Module elements are provisioned. The other element types a
                    // SharePoint manifest may hold, such as ListInstance, Field or CustomAction,
                    // are passed over.
                    if (element.Name == sp + "Workflow")
                        AddWorkflowTemplate(element);
                    else if (element.Name == sp + "Module")
                        AddModuleFiles(element, folder);
                }
            }

            string receiverClass = (string)feature.Attribute("ReceiverClass");
            if (receiverClass != null)
            {
                Type receiverType = Type.GetType(receiverClass + ", " + (string)feature.Attribute("ReceiverAssembly"), true);
                SPFeatureReceiver receiver = (SPFeatureReceiver)Activator.CreateInstance(receiverType);
                // The feature's Scope attribute is not read. Every receiver gets a feature on the
                // site collection, whatever scope Feature.xml declares.
                SPFeature activated = new SPFeature(site, new Guid((string)feature.Attribute("Id")));
                receiver.FeatureActivated(new SPFeatureReceiverProperties(activated));
                features.Add(new KeyValuePair<SPFeatureReceiver, SPFeature>(receiver, activated));
            }
        }

        private void AddWorkflowTemplate(XElement workflow)
        {
            // Of the Workflow element, only Id, Name, Description and AssociationUrl are kept.
            // Attributes such as CodeBesideClass or InstantiationUrl are not read.
            SPWorkflowTemplate template = new SPWorkflowTemplate(new Guid((string)workflow.Attribute("Id")), (string)workflow.Attribute("Name"))
            {
                Description = (string)workflow.Attribute("Description"),
                AssociationUrl = (string)workflow.Attribute("AssociationUrl")
            };
            foreach (SPWeb web in site.AllWebs)
            {
                web.WorkflowTemplates.Add(template);
            }
        }

        private void AddModuleFiles(XElement module, string folder)
        {
            SPWeb web = site.RootWeb;
            string listAttribute = (string)module.Attribute("List");
            SPList list = listAttribute != null ? web.GetCatalog((SPListTemplateType)int.Parse(listAttribute)) : web.GetList((string)module.Attribute("Url"));
            foreach (XElement file in module.Elements(sp + "File"))
            {
                byte[] content = File.ReadAllBytes(Path.Combine(folder, ((string)file.Attribute("Path")).Replace('\\', '/')));
                // The File element's other attributes, such as IgnoreIfAlreadyExists, are not
                // read, so an existing file at that URL is always overwritten.
                SPFile added = list.RootFolder.Files.Add((string)file.Attribute("Url"), content, true);
                foreach (XElement property in file.Elements(sp + "Property"))
                {
                    if (!list.Fields.ContainsField((string)property.Attribute("Name")))
                        list.Fields.Add((string)property.Attribute("Name"), SPFieldType.Text, false);
                    added.Item[(string)property.Attribute("Name")] = (string)property.Attribute("Value");
                }
                added.Item.Update();
            }
        }

        // One request through ASP.NET. A POST first gets the page, as a browser shows it, and posts its form back
        // with the given fields: name=value sets a field (by name or by element id), name=@path attaches a file,
        // and a lone name clicks that button. A POST of one JSON value goes as it is to a page method (Page.aspx/Method),
        // as the page's script proxy sends it.
        private void Request(string method, string url, List<string> fields)
        {
            string path = url;
            if (path.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase))
                path = path.Substring("http://localhost".Length);
            string query = string.Empty;
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                query = path.Substring(q + 1);
                path = path.Substring(0, q);
            }
            query = ResolveListQuery(query);

            byte[] body = null;
            string contentType = null;
            if (method == "POST" && fields.Count == 1 && fields[0].TrimStart().StartsWith("{"))
            {
                body = Encoding.UTF8.GetBytes(fields[0]);
                contentType = "application/json; charset=utf-8";
            }
            else if (method == "POST")
            {
                string page = Send("GET", path, query, null, null, false);
                body = FormBody(page, fields, out contentType);
            }
            Send(method, path, query, body, contentType, true);
        }

        // List=<title> in a query is taken as the list's ID, as the list settings pages put it.
        private string ResolveListQuery(string query)
        {
            return string.Join("&", query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(pair =>
            {
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                Guid id;
                if (nameValue[0] == "List" && nameValue.Length > 1 && !Guid.TryParse(HttpUtility.UrlDecode(nameValue[1]), out id))
                {
                    SPList list = site.RootWeb.Lists.TryGetList(HttpUtility.UrlDecode(nameValue[1]));
                    if (list != null)
                        return "List=" + HttpUtility.UrlEncode(list.ID.ToString("B"));
                }
                return pair;
            }));
        }

        private string Send(string method, string path, string query, byte[] body, string contentType, bool print)
        {
            SPContext context = new SPContext(site.RootWeb);
            string listId = HttpUtility.ParseQueryString(query)["List"];
            Guid id;
            if (listId != null && Guid.TryParse(listId, out id))
                context.List = site.RootWeb.Lists[id];
            SPContext.Current = context;

            StringWriter page = new StringWriter();
            HostWorkerRequest request = new HostWorkerRequest(path.TrimStart('/'), query, method, body, contentType, page);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            if (print)
            {
                output.WriteLine("== {0} {1}{2} -> {3}", method, path, query.Length > 0 ? "?" + query : string.Empty, request.Status);
                string location;
                if (request.Headers.TryGetValue("Location", out location))
                    output.WriteLine("Location: " + location);
                output.WriteLine(page.ToString());
            }
            return page.ToString();
        }

        private static byte[] FormBody(string page, List<string> fields, out string contentType)
        {
            // The form's inputs as the page rendered them: name -> value, and element id -> name.
            var values = new List<KeyValuePair<string, string>>();
            var nameOfId = new Dictionary<string, string>();
            var buttons = new Dictionary<string, string>();
            // Only input tags are read. Unlike a browser, this sends no select or textarea values,
            // and it sends checkboxes and radio buttons with their value whether they are checked
            // or not.
            foreach (System.Text.RegularExpressions.Match input in System.Text.RegularExpressions.Regex.Matches(page, "<input[^>]*>"))
            {
                string name = Attribute(input.Value, "name");
                if (name == null)
                    continue;
                string id = Attribute(input.Value, "id");
                if (id != null)
                    nameOfId[id] = name;
                string type = Attribute(input.Value, "type") ?? "text";
                if (type == "submit" || type == "button")
                    buttons[name] = Attribute(input.Value, "value") ?? string.Empty;
                else if (type != "file")
                    values.Add(new KeyValuePair<string, string>(name, Attribute(input.Value, "value") ?? string.Empty));
            }

            var files = new List<KeyValuePair<string, string>>();
            foreach (string field in fields)
            {
                string[] nameValue = field.Split(new[] { '=' }, 2);
                string name = nameValue[0];
                // A control's own ID stands for its rendered name, also inside a naming container (ctl02_ID).
                string mapped = nameOfId.Where(p => p.Key == name || p.Key.EndsWith("_" + name)).Select(p => p.Value).FirstOrDefault();
                if (mapped != null && !values.Any(v => v.Key == name) && !buttons.ContainsKey(name))
                    name = mapped;
                if (nameValue.Length == 1)
                {
                    values.Add(new KeyValuePair<string, string>(name, buttons.ContainsKey(name) ? buttons[name] : string.Empty));
                }
                else if (nameValue[1].StartsWith("@"))
                {
                    files.Add(new KeyValuePair<string, string>(name, nameValue[1].Substring(1)));
                }
                else
                {
                    values.RemoveAll(v => v.Key == name);
                    values.Add(new KeyValuePair<string, string>(name, nameValue[1]));
                }
            }

            if (files.Count == 0)
            {
                contentType = "application/x-www-form-urlencoded";
                return Encoding.UTF8.GetBytes(string.Join("&", values.Select(v => HttpUtility.UrlEncode(v.Key) + "=" + HttpUtility.UrlEncode(v.Value))));
            }

            string boundary = "----SharePointHost" + Guid.NewGuid().ToString("N");
            contentType = "multipart/form-data; boundary=" + boundary;
            MemoryStream stream = new MemoryStream();
            Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); };
            foreach (var value in values)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + value.Key + "\"\r\n\r\n" + value.Value + "\r\n");
            foreach (var file in files)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Key + "\"; filename=\"" + Path.GetFileName(file.Value) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                byte[] content = File.ReadAllBytes(file.Value);
                stream.Write(content, 0, content.Length);
                write("\r\n");
            }
            write("--" + boundary + "--\r\n");
            return stream.ToArray();
        }

        private static string Attribute(string tag, string name)
        {
            var match = System.Text.RegularExpressions.Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }
}
