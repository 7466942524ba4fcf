// Stand-in for the properties handed to a feature receiver (in-memory farm); the host creates them.
namespace Microsoft.SharePoint
{
    public class SPFeatureReceiverProperties
    {
        public SPFeatureReceiverProperties(SPFeature feature)
        {
            Feature = feature;
        }

        public SPFeature Feature { get; }
    }
}
