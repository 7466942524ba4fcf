// Stand-in for Business Connectivity Services (in-memory BDC catalog for the parts' server code): the farm's Business Data Connectivity service. A host adds it to SPFarm.Local.Services and imports the BDC
// models (.bdcm XML, as EM4SPBdcmFileGenerator writes them) that an administrator would import.
using Microsoft.BusinessData.MetadataModel;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.BusinessData.MetadataModel;

namespace Microsoft.SharePoint.BusinessData.SharedService
{
    public class BdcService : SPService
    {
        private readonly BdcCatalog catalog = new BdcCatalog();

        public BdcService() : base("BdcService", null)
        {
        }

        public void ImportModel(string modelXml)
        {
            catalog.Import(modelXml);
        }

        public IMetadataCatalog GetDatabaseBackedMetadataCatalog(SPServiceContext serviceContext)
        {
            return catalog;
        }

        public Microsoft.SharePoint.BusinessData.Administration.AdministrationMetadataCatalog GetAdministrationMetadataCatalog(SPServiceContext serviceContext)
        {
            return new Microsoft.SharePoint.BusinessData.Administration.AdministrationMetadataCatalog(this);
        }
    }
}
