// Stand-in for SharePoint's field control base: the control that shows one field of the current list item
// on a form. It finds its field and item through the request's SPContext.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI;

    public class BaseFieldControl : Control
    {
        private SPControlMode controlMode = SPControlMode.Invalid;
        private object value;
        private bool valueSet;

        public string FieldName { get; set; }

        public SPControlMode ControlMode
        {
            get
            {
                if (controlMode == SPControlMode.Invalid)
                {
                    return ListItem == null ? SPControlMode.New : SPControlMode.Display;
                }
                return controlMode;
            }
            set { controlMode = value; }
        }

        public virtual SPList List
        {
            get { return SPContext.Current != null ? SPContext.Current.List : null; }
        }

        public virtual SPListItem ListItem
        {
            get { return SPContext.Current != null ? SPContext.Current.ListItem : null; }
        }

        public SPField Field
        {
            get
            {
                SPList list = List;
                if (list == null || string.IsNullOrEmpty(FieldName) || !list.Fields.ContainsField(FieldName))
                {
                    return null;
                }
                return list.Fields.GetFieldByInternalName(FieldName);
            }
        }

        /// <summary>
        /// The field's value as the item stores it.
        /// </summary>
        public object ItemFieldValue
        {
            get
            {
                SPListItem item = ListItem;
                return item != null && !string.IsNullOrEmpty(FieldName) ? item[FieldName] : null;
            }
        }

        /// <summary>
        /// The value the form holds for the field; the item's value until the control sets one.
        /// </summary>
        public virtual object Value
        {
            get { return valueSet ? value : ItemFieldValue; }
            set
            {
                this.value = value;
                valueSet = true;
            }
        }

        /// <summary>
        /// Writes the form's value into the item, as the form does when it is saved.
        /// </summary>
        public virtual void UpdateFieldValueInItem()
        {
            SPListItem item = ListItem;
            if (item != null && !string.IsNullOrEmpty(FieldName))
            {
                item[FieldName] = Value;
            }
        }
    }
}
