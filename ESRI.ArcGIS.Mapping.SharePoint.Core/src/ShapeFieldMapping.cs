/*
 * Holds which list field carries a shape and what geometry type that shape has, as a serializable
 * data contract that raises change notifications for bindings. Both setters notify only when the
 * value actually changes. IsConfigured derives readiness from the field name alone.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using ESRI.ArcGIS.Mapping.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    [DataContract]
    public class ShapeFieldMapping : INotifyPropertyChanged
    {
        private string shapeFieldName;

        [DataMember]
        public string ShapeFieldName
        {
            get
            {
                return this.shapeFieldName;
            }
            set
            {
                // Comparing first keeps a repeated assignment of the same name from firing
                // PropertyChanged.
                if (this.shapeFieldName != value)
                {
                    this.shapeFieldName = value;
                    this.OnPropertyChanged("ShapeFieldName");
                }
            }
        }

        private GeometryType geometryType;
        [DataMember]
        public GeometryType GeometryType
        {
            get
            {
                return this.geometryType;
            }
            set
            {
                if (this.geometryType != value)
                {
                    this.geometryType = value;
                    this.OnPropertyChanged("GeometryType");
                }
            }
        }

        public bool IsConfigured
        {
            get
            {
                // Null, empty and the placeholder "-None-" all count as not configured, while any
                // other name, e.g. "Shape", yields true; GeometryType plays no part in the result.
                return !string.IsNullOrEmpty(this.ShapeFieldName) && !("-None-".Equals(this.ShapeFieldName));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
