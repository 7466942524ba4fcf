// Stand-in for the mapping framework: converts a spatial reference written in a map document (a well-known id, or a
// well-known text) to a SpatialReference and back.
namespace ESRI.ArcGIS.Mapping.Controls.Design
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using ESRI.ArcGIS.Client.Geometry;

    public class SpatialReferenceTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);
            text = text.Trim();
            if (text.Length == 0)
                return null;
            int wkid;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out wkid))
                return new SpatialReference(wkid);
            return new SpatialReference { WKT = text };
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            SpatialReference spatialReference = value as SpatialReference;
            if (destinationType == typeof(string) && spatialReference != null)
                return !string.IsNullOrEmpty(spatialReference.WKT) ? spatialReference.WKT : spatialReference.WKID.ToString(CultureInfo.InvariantCulture);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
