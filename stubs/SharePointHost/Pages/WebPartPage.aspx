<%-- Stand-in host: a web part page holding the web part named in the query. --%>
<%@ Page Language="C#" Inherits="SharePointHost.WebPartPage, SharePointHost" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Web part page</title>
</head>
<body>
    <form id="aspnetForm" runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <asp:PlaceHolder ID="zone" runat="server" />
    </form>
</body>
</html>
