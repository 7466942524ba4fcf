// Stand-in for SharePoint's list template enumeration (in-memory farm for the parts' server code).
namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        InvalidType = -1, NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103,
        Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109,
        DataSources = 110, WebTemplateCatalog = 111, UserInformation = 112, WebPartCatalog = 113, ListTemplateCatalog = 114,
        XMLForm = 115, MasterPageCatalog = 116, WorkflowProcess = 118, WebPageLibrary = 119, CustomGrid = 120,
        WorkflowHistory = 140, GanttTasks = 150, ExternalList = 600
    }
}
