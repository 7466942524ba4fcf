/*
 * Removes the timer job that shares its name with a list when that list is deleted. The first job
 * in the web application whose name equals the deleted list's title is deleted, and any error is
 * traced rather than rethrown.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.Office.Server.Administration;
using ESRI.ArcGIS.Mapping.Core;
using System.Security.Cryptography.X509Certificates;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    public class BCSListEventReceiver : SPListEventReceiver
    {
        public override void ListDeleted(SPListEventProperties properties)
        {
            base.ListDeleted(properties);
            try
            {
                SPSite spSite = properties.Web.Site;
                // delete timer job
                foreach (SPJobDefinition jobDefinition in spSite.WebApplication.JobDefinitions)
                {
                    // Matching is by exact title, and the loop stops after the first match, so at
                    // most one job is removed.
                    if (jobDefinition.Name == properties.ListTitle)
                    {
                        jobDefinition.Delete();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("Esri", TraceSeverity.Unexpected, EventSeverity.ErrorCritical), TraceSeverity.Unexpected, ex.Message);
            }
        }
    }
}
