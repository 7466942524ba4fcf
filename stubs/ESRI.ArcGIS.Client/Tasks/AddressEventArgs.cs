// Stand-in for the mapping client API: the address an asynchronous reverse geocoding request found.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;

    public class AddressEventArgs : EventArgs
    {
        public AddressEventArgs(Address address, object userState)
        {
            Address = address;
            UserState = userState;
        }

        public Address Address { get; private set; }

        public object UserState { get; private set; }
    }
}
