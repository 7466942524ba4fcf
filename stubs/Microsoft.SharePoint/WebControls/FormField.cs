// Stand-in for SharePoint's form field: the field control a list form places for one field.
namespace Microsoft.SharePoint.WebControls
{
    public class FormField : BaseFieldControl
    {
    }
}
