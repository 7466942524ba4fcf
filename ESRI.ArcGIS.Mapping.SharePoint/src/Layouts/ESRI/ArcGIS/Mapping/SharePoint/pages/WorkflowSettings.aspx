<%-- Application page for the app and workflow credentials: the page's script fills the hidden fields and clicks Update, which stores or deletes them. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.WorkflowSettings, ESRI.ArcGIS.Mapping.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="ltPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <h1><asp:Literal ID="ltPageTitleInTitleArea" runat="server" /></h1>
        <div id="workflowConfigDiv" runat="server"></div>
        <asp:HiddenField ID="hdnConfiguration" runat="server" />
        <asp:HiddenField ID="hdnAllowSignInOverHttpProxy" runat="server" />
        <asp:UpdatePanel ID="updatePanel" runat="server">
            <ContentTemplate>
                <asp:HiddenField ID="hdnAutoSignGuest" runat="server" />
                <asp:HiddenField ID="hdnAppLoginClientId" runat="server" />
                <asp:HiddenField ID="hdnDeleteCredentials" runat="server" />
                <asp:HiddenField ID="hdnWorkflowCredentials" runat="server" />
                <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="Update_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
