// Stand-in host: the create/edit column page of a list (List=<id>, and Field=<internal name> to edit one, else
// FieldType=<type name> and DisplayName=<title> for a new one). It shows the field type's editor control and on OK
// lets the editor save into the field, then adds the new field to the list or updates the existing one.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace SharePointHost
{
    public class FieldEditPage : Page
    {
        protected PlaceHolder editor;
        protected Literal result;

        private IFieldEditor fieldEditor;
        private SPField field;
        private string typeName;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPList list = SPContext.Current.List;
            string fieldName = Request.QueryString["Field"];
            field = fieldName != null ? list.Fields.GetFieldByInternalName(fieldName) : null;
            typeName = field != null ? field.TypeAsString : Request.QueryString["FieldType"];
            Control control = LoadControl(FarmHost.FieldEditors[typeName]);
            editor.Controls.Add(control);
            fieldEditor = (IFieldEditor)control;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            fieldEditor.InitializeWithField(field);
        }

        protected void OK_Click(object sender, EventArgs e)
        {
            SPList list = SPContext.Current.List;
            bool isNew = field == null;
            SPField target = field ?? list.Fields.CreateNewField(typeName, Request.QueryString["DisplayName"] ?? typeName);
            // An editor that rejects the column sends the request to the error page, which ends it.
            fieldEditor.OnSaveChange(target, isNew);
            if (isNew)
                list.Fields.Add(target);
            else
                target.Update();
            result.Text = "Saved column " + target.InternalName;
        }
    }
}
