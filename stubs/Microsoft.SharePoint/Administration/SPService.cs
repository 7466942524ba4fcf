// Stand-in for a farm service (in-memory farm): the base of the services a farm holds.
namespace Microsoft.SharePoint.Administration
{
    public class SPService
    {
        public SPService()
        {
        }

        public SPService(string name, SPFarm farm)
        {
            Name = name;
            Farm = farm;
        }

        public string Name { get; set; }

        public SPFarm Farm { get; internal set; }

        public virtual void Update()
        {
        }
    }
}
