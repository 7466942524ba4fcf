// Stand-in for the central administration web application (in-memory farm): made with its root site collection
// the first time it is asked for.
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPAdministrationWebApplication : SPWebApplication
    {
        private SPAdministrationWebApplication(SPFarm farm) : base(farm, "http://localhost:2013", true)
        {
        }

        public static SPAdministrationWebApplication Local
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                lock (farm.WebService.WebApplicationStore)
                {
                    SPAdministrationWebApplication admin = farm.WebService.WebApplicationStore.OfType<SPAdministrationWebApplication>().FirstOrDefault();
                    if (admin == null)
                    {
                        admin = new SPAdministrationWebApplication(farm);
                        farm.WebService.WebApplicationStore.Add(admin);
                        farm.AddSite(admin, "/");
                    }
                    return admin;
                }
            }
        }
    }
}
