<%-- Application page that wraps the hosted JS page in an iframe, passing on its own query, and hands it tokens through the GetToken page method. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.TokenHostedPage, ESRI.ArcGIS.Mapping.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="ltPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Literal ID="ltPageTitleInTitleArea" runat="server" /></h1>
        <asp:PlaceHolder ID="iframeDiv" runat="server" />
    </form>
</body>
</html>
