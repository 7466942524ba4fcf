// Stand-in for the Secure Store (in-memory credential store for the parts' server code): kinds of target application.
namespace Microsoft.BusinessData.Infrastructure.SecureStore
{
    public enum TargetApplicationType
    {
        Individual = 0, Group = 1, IndividualWithTicketing = 2, GroupWithTicketing = 3, RestrictedIndividual = 4, RestrictedGroup = 5
    }
}
