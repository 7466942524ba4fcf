// Stand-in for the Secure Store (in-memory credential store for the parts' server code): the farm's Secure Store Service, which keeps the target applications and their credentials in memory. A host
// adds it to SPFarm.Local.Services to make the farm a Server farm; without it the farm is a Foundation farm.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.BusinessData.Infrastructure.SecureStore;
using Microsoft.SharePoint.Administration;

namespace Microsoft.Office.SecureStoreService.Server
{
    public class SecureStoreService : SPService, ISecureStore
    {
        private sealed class Entry
        {
            internal TargetApplication Application;
            internal List<TargetApplicationField> Fields;
            /// <summary>
            /// The claims are stored but never checked in this stub, whereas the real Secure Store
            /// gives credentials only to the users its claims admit.
            /// </summary>
            internal TargetApplicationClaims Claims;
            internal List<string> GroupValues;
        }

        private readonly Dictionary<string, Entry> applications = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        public SecureStoreService() : base("SecureStoreService", null)
        {
        }

        private Entry Find(string applicationId)
        {
            Entry entry;
            if (applicationId == null || !applications.TryGetValue(applicationId, out entry))
                throw new SecureStoreServiceTargetApplicationNotFoundException("Target application " + applicationId + " not found.");
            return entry;
        }

        public TargetApplication GetApplication(string applicationId)
        {
            lock (applications)
            {
                return Find(applicationId).Application;
            }
        }

        public IList<TargetApplicationField> GetApplicationFields(string applicationId)
        {
            lock (applications)
            {
                return Find(applicationId).Fields.ToList();
            }
        }

        public void CreateApplication(TargetApplication application, IList<TargetApplicationField> applicationFields, TargetApplicationClaims applicationClaims)
        {
            if (application == null)
                throw new ArgumentNullException("application");
            lock (applications)
            {
                if (applications.ContainsKey(application.ApplicationId))
                    throw new SecureStoreException("A target application with the id " + application.ApplicationId + " already exists.");
                applications[application.ApplicationId] = new Entry
                {
                    Application = application,
                    Fields = (applicationFields ?? new List<TargetApplicationField>()).ToList(),
                    Claims = applicationClaims
                };
            }
        }

        public void DeleteApplication(string applicationId)
        {
            lock (applications)
            {
                Find(applicationId);
                applications.Remove(applicationId);
            }
        }

        // The values are kept in field order; there must be one per field.
        public void SetGroupCredentials(string applicationId, SecureStoreCredentialCollection credentials)
        {
            lock (applications)
            {
                Entry entry = Find(applicationId);
                if (entry.Application.Type != TargetApplicationType.Group && entry.Application.Type != TargetApplicationType.GroupWithTicketing && entry.Application.Type != TargetApplicationType.RestrictedGroup)
                    throw new SecureStoreException("The target application " + applicationId + " is not a group application.");
                entry.GroupValues = Values(entry, credentials);
            }
        }

        private static List<string> Values(Entry entry, SecureStoreCredentialCollection credentials)
        {
            if (credentials == null || credentials.Count != entry.Fields.Count)
                throw new SecureStoreException("The number of credentials does not match the fields of " + entry.Application.ApplicationId + ".");
            return credentials.Select(c => Read(c.Credential)).ToList();
        }

        // The group credentials of the application.
        internal SecureStoreCredentialCollection GetCredentials(string applicationId)
        {
            lock (applications)
            {
                Entry entry;
                if (applicationId == null || !applications.TryGetValue(applicationId, out entry))
                    throw new SecureStoreTargetApplicationNotFoundException("Target application " + applicationId + " not found.");
                // Only group values are kept, so an Individual application always throws here in
                // this stub, whereas the real Secure Store returns the current user's own
                // credentials.
                List<string> values = entry.GroupValues;
                if (values == null)
                    throw new SecureStoreCredentialsNotFoundException("No credentials are set for " + applicationId + ".");
                List<ISecureStoreCredential> credentials = new List<ISecureStoreCredential>();
                for (int i = 0; i < values.Count; i++)
                    credentials.Add(new SecureStoreCredential(Make(values[i]), entry.Fields[i].CredentialType));
                return new SecureStoreCredentialCollection(credentials);
            }
        }

        internal static SecureStoreService Local
        {
            get
            {
                SecureStoreService service = SPFarm.Local.Services.GetValue<SecureStoreService>(string.Empty);
                if (service == null)
                    throw new SecureStoreException("The Secure Store Service is not available in this farm.");
                return service;
            }
        }

        private static string Read(SecureString s)
        {
            if (s == null)
                return null;
            IntPtr p = Marshal.SecureStringToBSTR(s);
            try
            {
                return Marshal.PtrToStringBSTR(p);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(p);
            }
        }

        private static SecureString Make(string value)
        {
            SecureString s = new SecureString();
            foreach (char c in value ?? string.Empty)
                s.AppendChar(c);
            s.MakeReadOnly();
            return s;
        }
    }
}
