<%-- Application page that shows an uploaded extension; its content is drawn by the page's script from the error field and the query. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.ViewExtension, ESRI.ArcGIS.Mapping.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="ltPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Literal ID="ltPageTitleInTitleArea" runat="server" /></h1>
        <asp:HiddenField ID="hdnErrorMsg" runat="server" />
        <div id="divHtml" runat="server"></div>
    </form>
</body>
</html>
