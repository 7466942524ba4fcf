<%-- Association form of the locate (geocode) workflow: hosts the geocode workflow wizard (Silverlight), which writes the association data and the Location field configuration into the hidden fields and clicks OK or Cancel. --%>
<%@ Page Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.Layouts.ESRI.ArcGIS.Mapping.SharePoint.pages.GeocodeWorkflowAssociationForm, ESRI.ArcGIS.Mapping.SharePoint" %>
<%@ Register TagPrefix="esri" Namespace="ESRI.ArcGIS.Mapping.SharePoint.ServerControls" Assembly="ESRI.ArcGIS.Mapping.SharePoint.WebParts" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Locate workflow</title>
</head>
<body>
    <form id="form1" runat="server">
        <esri:SilverlightControlHost ID="SilverlightControlHost" runat="server" Width="100%" Height="600px" />
        <asp:HiddenField ID="hdnAssociationData" runat="server" />
        <asp:HiddenField ID="hdnLocationFieldConfiguration" runat="server" />
        <asp:Button ID="btnOk" runat="server" Text="OK" OnClick="Ok_Click" />
        <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="Cancel_Click" />
    </form>
</body>
</html>
