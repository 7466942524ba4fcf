// Stand-in for the Secure Store (in-memory credential store for the parts' server code): a target application: the id credentials are stored under.
using System;
using Microsoft.BusinessData.Infrastructure.SecureStore;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class TargetApplication
    {
        public TargetApplication(string applicationId, string friendlyName, string contactEmail, int ticketTimeout, TargetApplicationType type, Uri setCredentialsUri)
        {
            ApplicationId = applicationId;
            FriendlyName = friendlyName;
            ContactEmail = contactEmail;
            TicketTimeout = ticketTimeout;
            Type = type;
            SetCredentialsUri = setCredentialsUri;
        }

        public string ApplicationId { get; }

        public string Name { get { return ApplicationId; } }

        public string FriendlyName { get; }

        public string ContactEmail { get; }

        public int TicketTimeout { get; }

        public TargetApplicationType Type { get; }

        public Uri SetCredentialsUri { get; }
    }
}
