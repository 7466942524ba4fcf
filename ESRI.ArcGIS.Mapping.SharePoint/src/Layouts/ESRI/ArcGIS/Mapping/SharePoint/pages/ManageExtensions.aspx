<%-- Application page that uploads an extension package (a file, or one fetched from an address) into the extensions library and shows the current extensions configuration. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.ManageExtensions, ESRI.ArcGIS.Mapping.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="ltPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <SharePoint:FormDigest ID="SharePointDigestForm" runat="server" />
        <h1><asp:Literal ID="ltPageTitleInTitleArea" runat="server" /></h1>
        <asp:HiddenField ID="hdnConfigurationSettings" runat="server" />
        <asp:HiddenField ID="hdnExtensionFromAddress" runat="server" />
        <asp:HiddenField ID="hdnErrorMsg" runat="server" />
        <div id="divHtml" runat="server">
            <asp:FileUpload ID="fileUpload" runat="server" />
            <asp:Button ID="fromAddress" runat="server" Text="Upload" />
        </div>
    </form>
</body>
</html>
