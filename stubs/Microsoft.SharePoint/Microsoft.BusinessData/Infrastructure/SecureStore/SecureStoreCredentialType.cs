// Stand-in for the Secure Store (in-memory credential store for the parts' server code): kinds of credential field.
namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public enum SecureStoreCredentialType
    {
        UserName = 0, Password = 1, Pin = 2, Key = 3, Generic = 4, WindowsUserName = 5, WindowsPassword = 6, Certificate = 7, CertificatePassword = 8
    }
}
