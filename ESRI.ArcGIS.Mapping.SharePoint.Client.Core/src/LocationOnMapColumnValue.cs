/*
 * Holds the geocoding state of one location column value: the candidate list, the candidate the
 * user picked, whether a pick was made, the address last geocoded and the linked task list item
 * ID. Only HasSelectionBeenMade and LastGeocodedAddress raise PropertyChanged, and only when their
 * value actually changes. The candidate list, the selected candidate and the item ID change
 * without notice, so a bound view sees them only when it reads them again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    [DataContract]
    public class LocationOnMapColumnValue: INotifyPropertyChanged
    {
        /// <summary>
        /// A list of candidates that were found based on the results of geocoding
        /// </summary>
        [DataMember]
        public List<AddressCandidateExtension> AddressCandidates { get; set; }

        /// <summary>
        /// The AddressCandidate that was selected by the user from the address candidates
        /// The purpose of this object is to maintain a reference to the actual AddressCandidate 
        /// object the user selected as that object contains the MapPoint that should be saved in SharePoint
        /// rather than just the address string
        /// </summary>
        [DataMember]
        public AddressCandidateExtension SelectedCandidate { get; set; }

        private bool _hasSelectionBeenMade;
        [DataMember]
        public bool HasSelectionBeenMade
        {
            get
            {
                return _hasSelectionBeenMade;
            }
            set
            {
                if (_hasSelectionBeenMade != value)
                {
                    _hasSelectionBeenMade = value;
                    OnPropertyChanged("HasSelectionBeenMade");
                }            
            }
        }

        private string _lastGeocodedAddress;
        [DataMember]
        public string LastGeocodedAddress
        {
            get
            {
                return _lastGeocodedAddress;
            }
            set
            {
                // Strings compare by value, so assigning "Main St" twice raises one notification;
                // going from null to "Main St" counts as a change and raises one.
                if (_lastGeocodedAddress != value)
                {
                    _lastGeocodedAddress = value;
                    OnPropertyChanged("LastGeocodedAddress");
                } 
            }
        }

        /// <summary>
        /// Starts at -1, which is the value read back when the ID was never assigned; the setter
        /// stores any int as given and raises no PropertyChanged.
        /// </summary>
        private int _associatedTaskListItemId = -1;
        [DataMember]
        public int AssociatedTaskListItemId 
        {
            get
            {
                return _associatedTaskListItemId;
            }
            set
            {
                _associatedTaskListItemId = value;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed, and does nothing otherwise; a
        /// binding reacts only if the name passed matches the property name exactly.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
