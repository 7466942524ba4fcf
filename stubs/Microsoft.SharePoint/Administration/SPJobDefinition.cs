// Stand-in for a timer job definition (in-memory farm): kept by its web application; Execute is for subclasses.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPJobDefinition
    {
        public SPJobDefinition()
        {
            Id = Guid.NewGuid();
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, object server, SPJobLockType lockType) : this()
        {
            Name = name;
            WebApplication = webApplication;
            LockType = lockType;
        }

        public Guid Id { get; }

        public string Name { get; set; }

        public string Title { get; set; }

        public SPWebApplication WebApplication { get; }

        public SPJobLockType LockType { get; }

        public virtual void Execute(Guid targetInstanceId)
        {
        }

        // Keeps the job with its web application.
        public virtual void Update()
        {
            if (WebApplication != null && !WebApplication.JobStore.Contains(this))
                WebApplication.JobStore.Add(this);
        }

        public virtual void Delete()
        {
            if (WebApplication != null)
                WebApplication.JobStore.Remove(this);
        }
    }
}
