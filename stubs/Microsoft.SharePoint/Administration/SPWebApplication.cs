// Stand-in for a web application (in-memory farm): one scheme, host and port, its site collections, its timer job
// definitions and its application pool account.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        internal readonly List<SPJobDefinition> JobStore = new List<SPJobDefinition>();

        internal SPWebApplication(SPFarm farm, string authority, bool administration)
        {
            Farm = farm;
            Authority = authority;
            IsAdministrationWebApplication = administration;
            Id = Guid.NewGuid();
            Name = administration ? "SharePoint Central Administration v4" : "SharePoint - " + new Uri(authority).Port;
            ApplicationPool = new SPApplicationPool(Name, @"SHAREPOINT\apppool");
        }

        internal string Authority { get; }

        public Guid Id { get; }

        public string Name { get; set; }

        public SPFarm Farm { get; }

        public bool IsAdministrationWebApplication { get; }

        public SPApplicationPool ApplicationPool { get; }

        public SPSiteCollection Sites { get { return new SPSiteCollection(this); } }

        public SPJobDefinitionCollection JobDefinitions { get { return new SPJobDefinitionCollection(JobStore); } }

        /// <summary>
        /// The zone is ignored in this stub, so every zone gives the same root URL; SharePoint
        /// gives the URL mapped to the zone asked for.
        /// </summary>
        public Uri GetResponseUri(SPUrlZone zone)
        {
            return new Uri(Authority + "/");
        }

        public Uri GetResponseUri(SPUrlZone zone, string path)
        {
            return new Uri(new Uri(Authority + "/"), path);
        }

        /// <summary>
        /// Empty in this stub; in SharePoint, Update saves the web application's changes to the
        /// configuration database.
        /// </summary>
        public void Update()
        {
        }
    }
}
