/*
 * Holds the pair of field names that supply X and Y coordinates. It is serializable as a data
 * contract and raises change notifications, so listeners learn when either name changes.
 * IsConfigured reports whether both names hold real field choices.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    /// <summary>
    /// Represents the Fields XCoordinate and YCoordinate from Locator Object in REST API
    /// </summary>
    [DataContract]
    public class CoordinateFieldsMapping:INotifyPropertyChanged
    {
        private string _xCoordinateFieldName;
        private string _yCoordinateFieldName;

        [DataMember]
        public string XCoordinateFieldName
        {
            get
            {
                return _xCoordinateFieldName;
            }
            set
            {
                // An event is raised only on an actual change, so assigning the same name again
                // raises nothing.
                if (_xCoordinateFieldName != value)
                {
                    _xCoordinateFieldName = value;
                    OnPropertyChanged("XCoordinateFieldName");
                }
            }
        }

        [DataMember]
        public string YCoordinateFieldName
        {
            get
            {
                return _yCoordinateFieldName;
            }
            set
            {
                if (_yCoordinateFieldName != value)
                {
                    _yCoordinateFieldName = value;
                    OnPropertyChanged("YCoordinateFieldName");
                }
            }
        }

        /// <summary>
        /// Both names must be non-empty, and neither may be the "-None-" placeholder. If only X is
        /// set, the mapping stays unconfigured.
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                if (!String.IsNullOrEmpty(this.XCoordinateFieldName) &&
                    !String.IsNullOrEmpty(this.YCoordinateFieldName) &&
                    !"-None-".Equals(this.XCoordinateFieldName) &&
                    !"-None-".Equals(this.YCoordinateFieldName))
                {
                    return true;
                }
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged; 

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached, and
        /// does nothing otherwise.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
