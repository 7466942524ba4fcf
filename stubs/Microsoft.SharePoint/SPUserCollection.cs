// Stand-in for SharePoint's user collection (in-memory farm): the users known to a site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPUserCollection : IEnumerable
    {
        private readonly List<SPUser> users;

        internal SPUserCollection(List<SPUser> users)
        {
            this.users = users;
        }

        public int Count { get { return users.Count; } }

        public SPUser this[int index] { get { return users[index]; } }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                    throw new SPException("User cannot be found.");
                return user;
            }
        }

        public SPUser GetByID(int id)
        {
            SPUser user = users.FirstOrDefault(u => u.ID == id);
            if (user == null)
                throw new SPException("User cannot be found.");
            return user;
        }

        public IEnumerator GetEnumerator()
        {
            return users.GetEnumerator();
        }
    }
}
