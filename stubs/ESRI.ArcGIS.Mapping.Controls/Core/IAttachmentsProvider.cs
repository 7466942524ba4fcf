// Stand-in for the mapping framework: gives the attachments of a feature behind a link address.
namespace ESRI.ArcGIS.Mapping.Core
{
    using System;

    public interface IAttachmentsProvider
    {
        MultipleAttachmentsInfo GetAttachments();

        bool HasAlreadyRetrievedAttachments();

        void LoadAttachments(string linkUrl, EventHandler<MultipleAttachmentsInfoEventArgs> onCompleted, EventHandler<ExceptionEventArgs> onFailed, object userState);
    }
}
