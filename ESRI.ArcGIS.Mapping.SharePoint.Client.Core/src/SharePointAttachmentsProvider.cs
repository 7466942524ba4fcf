/*
 * Lists the files in a SharePoint folder as attachment links through the client object model and
 * keeps the latest result. LoadAttachments queries the folder asynchronously, builds a
 * MultipleAttachmentsInfo from the file names, stores it and then reports through the callbacks.
 * GetAttachments and HasAlreadyRetrievedAttachments only read that stored value, so they give null
 * and false until a load has succeeded.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Microsoft.SharePoint.Client;
    using ESRI.ArcGIS.Mapping.Core;

    public class SharePointAttachmentsProvider : IAttachmentsProvider
    {
        #region Properties
        private string SiteUrl
        {
            get;set;
        }

        /// <summary>
        /// Latest successful load result, set inside the success callback of LoadAttachments and
        /// replaced by each later success.
        /// </summary>
        private MultipleAttachmentsInfo m_MultipleAttachmentsInfo
        {
            get; set;
        }
        #endregion

        #region Constructors
        public SharePointAttachmentsProvider(
            string siteUrl)
        {
            // A null or empty site URL is rejected here, so every later load has a URL to build
            // its context from.
            if (string.IsNullOrEmpty(siteUrl))
                throw new ArgumentNullException(Resources.Strings.ExceptionSiteUrlMustNotBeNull);

            SiteUrl = siteUrl;
        }
        #endregion

        #region IAttachmentsProvider Members

        public MultipleAttachmentsInfo GetAttachments()
        {
            return m_MultipleAttachmentsInfo;
        }

        public bool HasAlreadyRetrievedAttachments()
        {
            return m_MultipleAttachmentsInfo != null;
        }

        public void LoadAttachments(string linkUrl, EventHandler<MultipleAttachmentsInfoEventArgs> onCompleted, EventHandler<ExceptionEventArgs> onFailed, object userState)
        {
            // For an empty link URL no query runs and neither callback fires.
            if (string.IsNullOrEmpty(linkUrl))
                return;

            // Create a new context using the site URL
            var clientContext = new ClientContext(SiteUrl);

            // Load the item that represents the attachments folder 
            var attachments = clientContext.Web.GetFolderByServerRelativeUrl(linkUrl);
            // Both the folder and its Files collection are loaded before the query so the success
            // callback can enumerate the files.
            clientContext.Load(attachments);
            clientContext.Load(attachments.Files);

            // Run the query
            clientContext.ExecuteQueryAsync(
                (o, e) => 
                {
                    // The two lists stay paired by index: a file a.pdf in folder F gives link
                    // F/a.pdf and display text a.pdf.
                    var linkUrls = new List<string>(); 
                    var displayTextValues = new List<string>();
                    // Iterate through the files in the Attachments folder
                    foreach (var file in attachments.Files)
                    {
                        // copy file name only
                        linkUrls.Add(string.Format("{0}/{1}",linkUrl, file.Name));
                        displayTextValues.Add(file.Name);
                    }
                    // The stored result is set before onCompleted runs, so a handler calling
                    // GetAttachments already sees it.
                    m_MultipleAttachmentsInfo = new MultipleAttachmentsInfo() 
                    {
                        LinkUrls = linkUrls,
                        DisplayTextValues = displayTextValues
                    };
                    if (onCompleted != null)
                        onCompleted(this, new MultipleAttachmentsInfoEventArgs()
                            {
                                AttachmentInfo = m_MultipleAttachmentsInfo,
                                UserState = userState
                            });
                },
                (o, e) => 
                {
                    // A failure leaves any earlier stored result in place and only forwards the
                    // exception with the caller's state.
                    if (onFailed != null)
                        onFailed(this, new ExceptionEventArgs(e.Exception, userState));
                });
        }

        #endregion
    }
}
