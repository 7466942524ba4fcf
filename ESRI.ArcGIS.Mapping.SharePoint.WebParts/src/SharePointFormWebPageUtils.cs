/*
 * These helpers find the input controls of the fields on a list form relative to a given control
 * and describe each one as a FormUIElement holding a field name, client ID, type label and control
 * reference. GetFormUIElements2010 collects every FormField under the nearest ListFieldIterator
 * ancestor. It then searches inside each one for a textbox, dropdown or checkbox and reads its
 * real ClientID. GetFormUIElements2013 walks two levels of the iterator's children and builds each
 * client ID from a naming pattern instead of locating the input control. Both rely on the tree
 * searches in WebControlUtils.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using ESRI.ArcGIS.Mapping.SharePoint.Core;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;

namespace ESRI.ArcGIS.Mapping.SharePoint.WebParts
{
    internal  class SharePointFormWebPageUtils
    {
        /// <summary>
        /// The ancestor iterator may be null, in which case GetFormUIElements searches the whole
        /// page for one.
        /// </summary>
        public static List<FormUIElement> GetFormUIElements2013(Page page, Control control)
        {
            ListFieldIterator iterator = WebControlUtils.RecurseFindParentControlByType(control, typeof(ListFieldIterator)) as ListFieldIterator;

            return GetFormUIElements(page, iterator);
        }


        /// <summary>
        /// With no ListFieldIterator ancestor, GetFormFields receives null and the list comes back
        /// empty.
        /// </summary>
        public static List<FormField> GetFormFieldsRelativeTo(Page page, Control control)
        {

            ListFieldIterator iterator = WebControlUtils.RecurseFindParentControlByType(control, typeof(ListFieldIterator)) as ListFieldIterator;

            List<FormField> formFields = new List<FormField>();

            GetFormFields(iterator, formFields);

            return formFields;
        }

        public static List<FormUIElement> GetFormUIElements2010(Page page, Control control)
        {
            List<FormField> fields = SharePointFormWebPageUtils.GetFormFieldsRelativeTo(page,control);

            List<FormUIElement> ret = new List<FormUIElement>();

            Control container;
            Control innerControl;
            TextBox textCtl;
            DropDownList ddlCtl;
            FormUIElement el;
            CheckBox cbCtl;
            SPFieldChoice choiceField;

            foreach (FormField item in fields)
            {
                // Fields with no SPField or marked hidden produce no element.
                if (item.Field == null || item.Field.Hidden)
                    continue;

                // Looks for a TemplateContainer first. If none is found, the field's first child
                // control is used as the container, and fields without children are skipped.
                container = WebControlUtils.RecurseFindChildControlByType(item, typeof(TemplateContainer));

                if (container == null) //2010 vs 2013
                {
                    if (item.Controls != null && item.Controls.Count > 0)
                        container = item.Controls[0];

                    if (container == null)
                        continue;
                }

                // Input types are tried in order: textbox, then dropdown, then checkbox. Each
                // search returns the first depth-first match of that exact type.
                innerControl = WebControlUtils.RecurseFindChildControlByType(container, typeof(TextBox));
                textCtl = innerControl as TextBox;
                ddlCtl = null;

                if (textCtl == null)
                {
                    innerControl = WebControlUtils.RecurseFindChildControlByType(container, typeof(DropDownList));
                    ddlCtl = innerControl as DropDownList;
                }

                // ControlRef starts as whatever the last search returned. In the checkbox branch
                // it is replaced with the checkbox.
                el = new FormUIElement()
                {
                    FieldName = item.Field.InternalName,
                    ControlRef = innerControl,
                };

                if (ddlCtl != null)
                {
                    el.Type = "dropdown";
                    el.ClientID = ddlCtl.ClientID;
                }
                else if (textCtl == null) //then checkbox
                {
                    cbCtl = WebControlUtils.RecurseFindChildControlByType(container, typeof(CheckBox)) as CheckBox;

                    // A field with none of the three input types is dropped.
                    if (cbCtl == null)
                        continue;

                    el.ControlRef = cbCtl;
                    el.Type = "checkbox";
                    el.ClientID = cbCtl.ClientID;
                }
                else
                {
                    // A multi-line textbox is reported as "textarea", and a single-line one as
                    // "textbox".
                    el.Type = (textCtl.TextMode == TextBoxMode.MultiLine ? 
                        "textarea" : "textbox");

                    el.ClientID = textCtl.ClientID;
                }

                

                ret.Add(el);

                // A fill-in choice field also gets a dropdown entry with the same field name. When
                // the textbox was found first, the list then holds both a textbox and a dropdown
                // element for that field.
                choiceField = item.Field as SPFieldChoice;

                if (choiceField != null && choiceField.FillInChoice)
                {
                    innerControl = WebControlUtils.RecurseFindChildControlByType(container, typeof(DropDownList));
                    ddlCtl = innerControl as DropDownList;

                    if (ddlCtl != null)
                    {
                        ret.Add(new FormUIElement()
                        {
                            FieldName = item.Field.InternalName,
                            ControlRef = innerControl,
                            Type = "dropdown",
                            ClientID = ddlCtl.ClientID
                        });

                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Pre-order depth-first walk. Every FormField in the subtree is collected, including
        /// FormFields nested inside another FormField.
        /// </summary>
        private static void GetFormFields(Control parent, List<FormField> list)
        {
            if (parent == null)
                return;

            FormField f = parent as FormField;

            if (f != null)
            {
                list.Add(f);
            }

            if (parent.HasControls())
            {
                foreach (Control c in parent.Controls)
                {
                    GetFormFields(c, list);
                }
            }
        }


        private static List<FormUIElement> GetFormUIElements(Page page, ListFieldIterator listIterator)
        {
            // With no iterator given, the whole page is searched for the first ListFieldIterator.
            if(listIterator == null)
                listIterator = WebControlUtils.RecurseFindChildControlByType(page, typeof(ListFieldIterator)) as ListFieldIterator;

            if(listIterator == null )
                return null;

            List<FormUIElement> uiElements = new List<FormUIElement>();

            FormField fField;

            // Exactly two levels are scanned: the iterator's children and their children. Each
            // item contributes at most its first FormField found depth-first.
            foreach (Control container in listIterator.Controls)
            {
                foreach (Control item in container.Controls)
                {
                    fField = WebControlUtils.RecurseFindChildControlByType(item, typeof(FormField)) as FormField;

                    // Skips the location column by comparing against the display name with spaces
                    // encoded as "_x0020_", for example "A B" becomes "A_x0020_B".
                    if (fField != null && fField.FieldName != ListConstants.LocationOnMapDisplayName.Replace(" ", "_x0020_"))
                    {
                        // The ClientID is composed as "{FieldName}_{FieldId}_${rendering control
                        // type name}" with "NoteField" replaced by "TextField". Type is the
                        // FormField's runtime type name, not an input kind.
                        uiElements.Add(new FormUIElement()
                        {

                            FieldName = fField.FieldName,
                            ClientID = string.Format("{0}_{1}_${2}", fField.FieldName, fField.Field.Id, fField.Field.FieldRenderingControl.GetType().Name).Replace("NoteField","TextField"),
                            Type = fField.GetType().Name,
                            ControlRef = item

                        });
                    }
                }
            }

            return uiElements;
        }
    }
}
