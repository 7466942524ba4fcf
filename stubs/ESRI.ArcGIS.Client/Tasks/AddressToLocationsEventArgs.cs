// Stand-in for the mapping client API: the matches an asynchronous geocoding request found.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;
    using System.Collections.Generic;

    public class AddressToLocationsEventArgs : EventArgs
    {
        public AddressToLocationsEventArgs(List<AddressCandidate> results, object userState)
        {
            Results = results;
            UserState = userState;
        }

        public List<AddressCandidate> Results { get; private set; }

        public object UserState { get; private set; }
    }
}
