<%-- Application page that names the lists and libraries holding the legacy settings. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.LegacySettings, ESRI.ArcGIS.Mapping.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="ltPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Literal ID="ltPageTitleInTitleArea" runat="server" /></h1>
        <p><asp:Literal ID="ltPageDescription" runat="server" /></p>
        <ul>
            <li><asp:Literal ID="ltBasemaps" runat="server" /></li>
            <li><asp:Literal ID="ltConnections" runat="server" /></li>
            <li><asp:Literal ID="ltLocators" runat="server" /></li>
            <li><asp:Literal ID="ltSymbolFiles" runat="server" /></li>
            <li><asp:Literal ID="ltArcGISMappingExtensions" runat="server" /></li>
            <li><asp:Literal ID="ltPrintingFiles" runat="server" /></li>
        </ul>
    </form>
</body>
</html>
