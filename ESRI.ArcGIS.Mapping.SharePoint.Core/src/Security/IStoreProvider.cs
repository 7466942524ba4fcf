/*
 * Contract for reading, saving and deleting named credential values per site and PermissionsLevel,
 * held as name-to-value dictionaries, and for checking whether they may be set.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
namespace ESRI.ArcGIS.Mapping.SharePoint.Core.Security
{
    public interface IStoreProvider
    {
        Dictionary<string, string> GetCredentials(SPSite site, string[] fields, PermissionsLevel permissionsLevel);
        void SetCredentials(SPSite site, Dictionary<string, string> credentials, PermissionsLevel permissionsLevel);
        void DeleteCredentials(SPSite site, PermissionsLevel permissionsLevel);
        bool CanSetCredentials(SPSite site, PermissionsLevel permissionsLevel);
    }
}
