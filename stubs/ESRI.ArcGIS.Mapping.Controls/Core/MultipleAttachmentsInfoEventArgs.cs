// Stand-in for the mapping framework: the attachments an attachments provider loaded, with the caller's state.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;

    public class MultipleAttachmentsInfoEventArgs : EventArgs
    {
        public MultipleAttachmentsInfo AttachmentInfo { get; set; }

        public object UserState { get; set; }
    }
}
