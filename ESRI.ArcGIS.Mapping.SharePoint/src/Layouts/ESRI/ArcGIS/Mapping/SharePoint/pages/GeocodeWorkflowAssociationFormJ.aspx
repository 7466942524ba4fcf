<%-- Association form of the locate (geocode) workflow, JS version: the hosted JS page fills the hidden fields and clicks OK, which saves the Location field and the association. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.GeocodeWorkflowAssociationFormJ, ESRI.ArcGIS.Mapping.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="ltPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Literal ID="ltPageTitleInTitleArea" runat="server" /></h1>
        <asp:PlaceHolder ID="iframeDiv" runat="server" />
        <asp:HiddenField ID="hdnSharePointListFields" runat="server" />
        <asp:HiddenField ID="hdnAssociationData" runat="server" />
        <asp:HiddenField ID="hdnLocationFieldConfiguration" runat="server" />
        <asp:HiddenField ID="hdnDataEnrichmentParameter" runat="server" />
        <asp:Button ID="OK" runat="server" Text="OK" OnClick="Ok_Click" />
        <asp:Button ID="AssociateWorkflow" runat="server" Text="Associate" OnClick="AssociateWorkflow_Click" />
    </form>
</body>
</html>
