<%-- Editor control of the Location field type, shown on the create/edit column page: the hosted JS page edits the field configuration in the hidden field, which is saved into the field. --%>
<%@ Control Language="C#" Inherits="ESRI.ArcGIS.Mapping.SharePoint.WebParts.LocationOnMapCustomFieldEditorControl, ESRI.ArcGIS.Mapping.SharePoint.WebParts" %>
<iframe id="locationOnMapWidgetEditHost" runat="server" scrolling="no" frameborder="0" style="width: 100%; height: 500px; border: 0"></iframe>
<asp:HiddenField ID="hdnLocationFieldConfiguration" runat="server" />
<asp:HiddenField ID="hdnListFieldsHiddenField" runat="server" />
