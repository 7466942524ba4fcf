/*
 * Carries the settings chosen when associating a geocode workflow: whether to start it on finish,
 * whether to create a review task for address match candidates, and that task's assignee, due
 * date, description and title. It is a data contract whose setters raise PropertyChanged only when
 * the value actually changes, so bound UI refreshes only on real edits.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using ESRI.ArcGIS.Mapping.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core.Resources;

namespace ESRI.ArcGIS.Mapping.SharePoint.Core
{
    [DataContract]
    public class GeocodeWorkflowAssociationData : INotifyPropertyChanged
    {
        /// <summary>
        /// By default the workflow starts on finish, and no review task is created.
        /// </summary>
        private bool _initiateWorkflowOnFinish = true;
        private bool _createTaskToReviewAddressMatchCandidates;
        private UserEntity _user;

        /// <summary>
        /// These initializers run only for instances created with new, because
        /// DataContractSerializer does not run field initializers when it deserializes; the due
        /// date then defaults to the creation time, and the description and title to localized
        /// resource strings.
        /// </summary>
        private DateTime _dueDate = DateTime.Now;
        private string _description = Strings.ReviewMatchCandidatesFor;
        private string _title = Strings.ReviewAddressMatchCandidates;

        [DataMember]
        public bool InitiateWorkflowOnFinish
        {
            get
            {
                return _initiateWorkflowOnFinish;
            }
            set
            {
                if (_initiateWorkflowOnFinish != value)
                {
                    _initiateWorkflowOnFinish = value;
                    OnPropertyChanged("InitiateWorkflowOnFinish");
                }
            }
        }

        [DataMember]
        public bool CreateTaskToReviewAddressMatchCandidates
        {
            get
            {
                return _createTaskToReviewAddressMatchCandidates;
            }
            set
            {
                if (_createTaskToReviewAddressMatchCandidates != value)
                {
                    _createTaskToReviewAddressMatchCandidates = value;
                    OnPropertyChanged("CreateTaskToReviewAddressMatchCandidates");
                }
            }
        }

        [DataMember]
        public UserEntity User
        {
            get { return _user; }
            set
            {
                if (_user != value)
                {
                    _user = value;
                    OnPropertyChanged("User");
                }
            }
        }

        [DataMember]
        public DateTime DueDate
        {
            get { return _dueDate; }
            set
            {
                if (_dueDate != value)
                {
                    _dueDate = value;
                    OnPropertyChanged("DueDate");
                }
            }
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        
        [DataMember]
         public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// The public field itself is the serialized member, not the Configuration property, so
        /// serialization reads and writes it without raising change notification.
        /// </summary>
        [DataMember]
        public string _configuration;

        /// <summary>
        /// Setting through this property, unlike writing the field directly, raises
        /// PropertyChanged.
        /// </summary>
        public string Configuration
        {
            get { return _configuration; }
            set
            {
                if (_configuration != value)
                {
                    _configuration = value;
                    OnPropertyChanged("Configuration");
                }
            }
        }


        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Hook up with the following event to update status info
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
