// Stand-in for Business Connectivity Services: the administration view of the in-memory BDC catalog, through which
// farm code imports a model package (.bdcm XML); its external content types then come from the catalog.
namespace Microsoft.SharePoint.BusinessData.Administration
{
    using System;
    using Microsoft.SharePoint.BusinessData.SharedService;

    public class AdministrationMetadataCatalog
    {
        private readonly BdcService service;

        internal AdministrationMetadataCatalog(BdcService service)
        {
            this.service = service;
        }

        public void ImportPackage(string packageXml, out string[] errors, PackageContents packageContents, string settingId, IPackageTracker tracker)
        {
            try
            {
                service.ImportModel(packageXml);
                errors = new string[0];
            }
            catch (Exception ex)
            {
                errors = new[] { ex.Message };
            }
        }
    }
}
