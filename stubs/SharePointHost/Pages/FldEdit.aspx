<%-- Stand-in host: the create/edit column page of a list, showing the field type's editor control. --%>
<%@ Page Language="C#" Inherits="SharePointHost.FieldEditPage, SharePointHost" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Column</title>
</head>
<body>
    <form id="aspnetForm" runat="server">
        <asp:PlaceHolder ID="editor" runat="server" />
        <asp:Button ID="OK" runat="server" Text="OK" OnClick="OK_Click" />
        <asp:Literal ID="result" runat="server" />
    </form>
</body>
</html>
