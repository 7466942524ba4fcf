// Stand-in host that plays SharePoint for the server parts (002, 008): it starts ASP.NET in-process over a
// temporary site folder holding the built assemblies in bin/, and hands the command line to FarmHost there.
//
//   SharePointHost activate                                  lists the provisioned lists and settings
//   SharePointHost deactivate                                runs the feature receivers' FeatureDeactivating, lists what is left
//   SharePointHost get <url>                                 an application page, e.g. /_layouts/ESRI.ArcGIS.Mapping.SharePoint/pages/WorkflowSettings.aspx
//   SharePointHost post <url> name=value name=@file button   gets the page and posts its form back with those fields
//   SharePointHost post <page.aspx/Method> '{json}'          calls a page method with that JSON
//   SharePointHost webpart <MapWebPart|EsriMapWebPart> [Property=value ...]   a page holding the web part (ASP.NET web
//                                                            parts: not under Mono, whose System.Web has no WebPartManager)
//   SharePointHost list <title> [name:FieldType ...]        a custom list (FieldType e.g. Text, Number, ESRI.ArcGIS.Mapping.SharePoint.Location)
//   SharePointHost additem <list> name=value ...             adds an item; setitem <list> <id> name=value ... changes one
//   SharePointHost items <list> | fields <list>
// Each run builds a new farm (a site collection on http://localhost) and activates the packaged feature first; the
// steps then run in order against that farm, and a query's List=<title> stands for that list's ID.
using System;
using System.IO;
using System.Web.Hosting;

namespace SharePointHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Write(Execute(args));
            return 0;
        }

        public static string Execute(string[] args)
        {
            // The build's output folder (CodeBase, as a test runner may run a shadow copy of this assembly).
            string output = Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath);
            string site = Path.Combine(Path.GetTempPath(), "SharePointHost-" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            try
            {
                foreach (string file in Directory.GetFiles(output))
                {
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (extension == ".dll" || extension == ".exe")
                        File.Copy(file, Path.Combine(bin, Path.GetFileNameWithoutExtension(file) + ".dll"), true);
                }
                // The site is fixed for the run: no file watching, so ASP.NET never restarts the farm's domain midway.
                Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
                FarmHost farm = (FarmHost)ApplicationHost.CreateApplicationHost(typeof(FarmHost), "/", site);
                return farm.Run(Path.Combine(output, "TEMPLATE"), args);
            }
            finally
            {
                try { Directory.Delete(site, true); } catch (IOException) { }
            }
        }
    }
}
