// Stand-in for SharePoint's field editor contract: the control a custom field type shows on the column settings page.
namespace Microsoft.SharePoint.WebControls
{
    public interface IFieldEditor
    {
        bool DisplayAsNewSection { get; }

        void InitializeWithField(SPField field);

        void OnSaveChange(SPField field, bool isNewField);
    }
}
