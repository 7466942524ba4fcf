// Stand-in for the mapping framework's enrichment client: a ring or drive-time study area of one radius.
namespace ESRI.ArcGIS.Mapping.Core.GeoEnrich
{
    public class BufferedStudyArea
    {
        public BufferedStudyArea(int radius, BufferType bufferType, string units)
        {
            Radius = radius;
            BufferType = bufferType;
            Units = units;
        }

        public int Radius { get; private set; }

        public BufferType BufferType { get; private set; }

        public string Units { get; private set; }
    }
}
