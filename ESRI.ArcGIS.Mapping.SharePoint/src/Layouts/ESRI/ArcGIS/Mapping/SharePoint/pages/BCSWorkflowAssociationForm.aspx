<%-- Association form of the Esri Maps Connect site workflow: the hosted JS page fills the hidden fields and clicks the buttons; the server reads database tables and fields and starts the workflow on OK. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.BCSWorkflowAssociationForm, ESRI.ArcGIS.Mapping.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="ltPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" EnablePageMethods="true" />
        <h1><asp:Literal ID="ltPageTitleInTitleArea" runat="server" /></h1>
        <asp:PlaceHolder ID="iframeDiv" runat="server" />
        <asp:HiddenField ID="hdnAssociationData" runat="server" />
        <asp:HiddenField ID="hdnLocationFieldConfiguration" runat="server" />
        <asp:HiddenField ID="hdnBdcECTMetaData" runat="server" />
        <asp:HiddenField ID="hdnSharePointListMetaData" runat="server" />
        <asp:HiddenField ID="hdnDataEnrichmentParameter" runat="server" />
        <asp:UpdatePanel ID="updatePanel" runat="server">
            <ContentTemplate>
                <asp:HiddenField ID="hdnBdcDbMetaData" runat="server" />
                <asp:HiddenField ID="hdnTableMetaData" runat="server" />
                <asp:HiddenField ID="hdnErrorMessage" runat="server" />
                <asp:Button ID="GetTablesButton" runat="server" Text="Get tables" OnClick="GetTablesButton_Click" />
                <asp:Button ID="GetFieldsButton" runat="server" Text="Get fields" OnClick="GetFieldsButton_Click" />
            </ContentTemplate>
        </asp:UpdatePanel>
        <asp:Button ID="OK" runat="server" Text="OK" OnClick="OK_Click" />
        <asp:Button ID="Cancel" runat="server" Text="Cancel" OnClick="Cancel_Click" />
    </form>
</body>
</html>
