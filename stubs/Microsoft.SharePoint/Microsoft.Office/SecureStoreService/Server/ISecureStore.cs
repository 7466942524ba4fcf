// Stand-in for the Secure Store (in-memory credential store for the parts' server code): managing target applications and their group credentials.
using System.Collections.Generic;
using Microsoft.BusinessData.Infrastructure.SecureStore;

namespace Microsoft.Office.SecureStoreService.Server
{
    public interface ISecureStore
    {
        TargetApplication GetApplication(string applicationId);

        IList<TargetApplicationField> GetApplicationFields(string applicationId);

        void CreateApplication(TargetApplication application, IList<TargetApplicationField> applicationFields, TargetApplicationClaims applicationClaims);

        void DeleteApplication(string applicationId);

        void SetGroupCredentials(string applicationId, SecureStoreCredentialCollection credentials);
    }
}
