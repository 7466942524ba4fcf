/*
 * Reads and writes the hosting page's form inputs, finding each input through the list of field
 * names and client IDs passed to the constructor. UpdateDOMValueForProperty writes a value. For a
 * field name listed more than once, it first looks for a DropDownChoice entry whose companion
 * DropDownButton is checked. Otherwise it writes to the first listed element, using the
 * _inplacerte element when the stored ID is absent from the page. ReadAddressInputForProperty
 * resolves a field name the same way and hands off to ReadAddressInputFromFormField, which picks
 * value, innerText or iframe text according to the element kind. Every method returns quietly,
 * with null or no change, when the page, list or element is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Controls;
using ESRI.ArcGIS.Mapping.SharePoint.Client.Core;
using ESRI.ArcGIS.Mapping.SharePoint.Core;

namespace ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField
{

    public class WebFormFieldsHelper
    {
        /// <summary>
        /// May be null, in which case every lookup finds nothing. Order matters because lookups
        /// take the first match.
        /// </summary>
        private IEnumerable<FormUIElement> FormUIElements { get; set; }

        public WebFormFieldsHelper(IEnumerable<FormUIElement> formUiElements)
        {
            FormUIElements = formUiElements;
        }

        public void UpdateDOMValueForProperty(string propertyName, object value)
        {
            // A null value is never written, so a field cannot be cleared through this method.
            if (value == null)
            {
                return;
            }

            HtmlDocument doc = HtmlPage.Document;
            if (doc == null)
            {
                return; // no HTML DOM present so just skip the rest of the code
            }

            IEnumerable<FormUIElement> uiElems = FormUIElements;
            if (uiElems == null)
            {
                return;
            }
            // Count scans the whole list. A name listed twice, such as a DropDownChoice entry plus
            // a second entry, sends control through the loop below; a name listed once goes
            // straight to the single-element path.
            bool hasMultipleElementsWithSameName = uiElems.Count(f => f.FieldName == propertyName) > 1;

            bool isAlreadySet = false;
            if (hasMultipleElementsWithSameName)
            {
                // we are working with choice type columns and we need to find the right value 
                foreach (FormUIElement uiElem in uiElems)
                {
                    if (uiElem.FieldName != propertyName || uiElem == null || string.IsNullOrEmpty(uiElem.ClientID))
                    {
                        continue;
                    }

                    HtmlElement rb = doc.GetElementById(uiElem.ClientID);
                    if (rb == null)
                    {
                        continue;
                    }

                    // Only drop-down entries whose ID ends in DropDownChoice qualify. The
                    // companion ID replaces DropDownChoice with DropDownButton, so
                    // x_DropDownChoice checks x_DropDownButton.
                    if ("dropdown" == uiElem.Type && uiElem.ClientID.EndsWith("DropDownChoice", StringComparison.Ordinal))
                    {
                        // we need to find the checked attribute for the right representation of the field. SP creates a 
                        // drop down representation and a fill-in if the value is not in the pre-configured choices

                        string cbname = uiElem.ClientID.Replace("DropDownChoice", "DropDownButton");
                        HtmlElement cb = doc.GetElementById(cbname);
                        if (cb != null)
                        {
                            string checkedStr = cb.GetAttribute("checked");
                            bool checkedBool = false;
                            // The checked attribute must parse as a Boolean. Null or any text
                            // other than True or False skips the entry and leaves it to the
                            // fallback below.
                            bool parseSuccess = Boolean.TryParse(checkedStr, out checkedBool);

                            if (parseSuccess)
                            {
                                if (checkedBool) // this is the one which was checked so we need to update it
                                {
                                    setValueForHtmlElement(value, uiElem, doc, rb);


                                    isAlreadySet = true;
                                    // Stops at the first checked choice, so this loop writes at
                                    // most one element.
                                    break;
                                }
                            }
                        }
                    }
                }                
            }

            // Also reached when no choice was checked; the value then goes to the first entry
            // listed under the name, whatever its kind.
            if(!isAlreadySet)
            {
                FormUIElement uiElem = FindUIElementByPropertyName(propertyName);

                if (uiElem == null || string.IsNullOrEmpty(uiElem.ClientID))
                {
                    return;
                }
                HtmlElement elem = doc.GetElementById(uiElem.ClientID);

                if (elem == null)
                {
                    // Only IDs ending in _TextField get the _inplacerte retry; any other missing
                    // ID ends the update without writing.
                    if (uiElem.ClientID.EndsWith("_TextField", StringComparison.Ordinal))
                    {
                        // this is a rich text area but we have the backing field ID saved at the moment. Lets find the RTE's Id
                        elem = doc.GetElementById(uiElem.ClientID + "_inplacerte");
                    }

                    if (elem == null)
                    {
                        // nope, we cannot find this element
                        return;
                    }
                }


                setValueForHtmlElement(value, uiElem, doc, elem);                      
            }

           
        }

        public object ReadAddressInputForProperty(string propertyName, out bool ignoreUIElement)
        {
            // Cleared first so callers see false on every early return.
            ignoreUIElement = false;

            // Uses the first entry listed under the name, so for fields with several entries only
            // that entry's ID and type are read.
            FormUIElement uiElem = FindUIElementByPropertyName(propertyName);
            if (uiElem == null)
            {
                return null;
            }                                    
            return ReadAddressInputFromFormField(uiElem.ClientID, uiElem.Type, out ignoreUIElement);
        }

        public object ReadAddressInputFromFormField(string clientId,string elemType, out bool ignoreUIElement)
        {
            ignoreUIElement = false;
            if(string.IsNullOrEmpty(clientId))
            {
                return null;
            }

            HtmlDocument doc = HtmlPage.Document;
            if (doc == null)
            {
                return null;
            }
            HtmlElement elem = doc.GetElementById(clientId);
            bool isRTE = false;
            if (elem == null)
            {
                if (clientId.EndsWith("_TextField", StringComparison.Ordinal))
                {
                    // this is a rich text area but we have the backing field ID saved at the moment. Lets find the RTE's Id
                    elem = doc.GetElementById(clientId + "_inplacerte");
                }

                if (elem == null)
                {
                    // nope, we cannot find this element
                    return null;
                }
                // Set only when the stored ID was missing and the _inplacerte element was found.
                // The text is then taken from innerText, or from textContent when innerText is
                // null.
                isRTE = true;
            }
            // Read for every element first, then replaced below in the editor, checked drop-down
            // and textarea cases.
            object value = elem.GetProperty("value");
           
            if (isRTE)
            {
                value = elem.GetProperty("innerText");
                if (value == null)
                {
                    value = elem.GetProperty("textContent");
                }
            }

            // special handling for multi-choice column
            if (elemType == "dropdown")
            {
                // Reads the companion DropDownButton's checked attribute. True re-reads the
                // drop-down value, false sets ignoreUIElement so the caller can skip this input,
                // and a missing or unparsable attribute changes nothing.
                if (clientId.EndsWith("DropDownChoice", StringComparison.Ordinal))
                {
                    string cbname = clientId.Replace("DropDownChoice", "DropDownButton");
                    HtmlElement cb = doc.GetElementById(cbname);
                    if (cb != null)
                    {
                        string cbChecked = cb.GetAttribute("checked");
                        bool checkedBool = false;
                        bool parseSuccess = Boolean.TryParse(cbChecked, out checkedBool);

                        if (parseSuccess)
                        {
                            if (checkedBool) // this is the one which was checked so we need to update it
                            {
                                value = elem.GetProperty("value");
                            }
                            else
                            {
                                ignoreUIElement = true;
                            }
                        }
                    }
                }
            }
            else if (elemType == "textarea")
            {
                // When the _iframe element exists and really is an iframe, the innerText of its
                // document element replaces the value read above; otherwise that value stands.
                HtmlElement iframe = doc.GetElementById(clientId + "_iframe");

                if (iframe != null && "iframe".Equals(iframe.TagName, StringComparison.InvariantCultureIgnoreCase))
                {
                    HtmlWindow hw = iframe.GetProperty("contentWindow") as HtmlWindow;
                    if (hw != null)
                    {
                        HtmlDocument hdoc = hw.GetProperty("document") as HtmlDocument;
                        if (hdoc != null)
                        {
                            HtmlElement body = hdoc.DocumentElement;
                            if (body != null)
                            {
                                value = body.GetProperty("innerText");
                            }
                        }
                    }
                }
            }

            return value;
        }

        private FormUIElement findUIElementByClientId(string clientId)
        {
            if (FormUIElements == null)
            {
                return null;
            }
            return FormUIElements.FirstOrDefault(u => u.ClientID == clientId);
        }

        public FormUIElement FindUIElementByPropertyName(string propertyName)
        {
            if (FormUIElements == null)
            {
                return null;
            }
            // Returns the first match by field name, or null when the list is null or has no such
            // name.
            return FormUIElements.FirstOrDefault(u => u.FieldName == propertyName);
        }

        private void setValueForHtmlElement(object value, FormUIElement uiElem, HtmlDocument doc, HtmlElement elem)
        {
            // value is set on every element kind before the tag-specific steps, so plain inputs
            // need nothing more.
            elem.SetProperty("value", value);
        

            if ("select".Equals(elem.TagName, StringComparison.InvariantCultureIgnoreCase))
            {
                // we need to select the drop down item and unset any other selection that might be there
                elem.SetAttribute("value", value.ToString());
                
            }
            else if ("textarea".Equals(elem.TagName, StringComparison.InvariantCultureIgnoreCase))
            {
                // we need to find the RTE and set it's value since we are not showing the original text
                // field in the modal
                HtmlElement iframe = doc.GetElementById(uiElem.ClientID + "_iframe");

                // The iframe ID is the stored client ID plus _iframe. If any step along the way is
                // missing, only the value property set above remains.
                if (iframe != null && "iframe".Equals(iframe.TagName, StringComparison.InvariantCultureIgnoreCase))
                {
                    HtmlWindow hw = iframe.GetProperty("contentWindow") as HtmlWindow;
                    if (hw != null)
                    {
                        HtmlDocument hdoc = hw.GetProperty("document") as HtmlDocument;
                        if (hdoc != null)
                        {
                            // The write goes to the body's innerHTML, whereas
                            // ReadAddressInputFromFormField reads innerText of the document
                            // element.
                            HtmlElement body = hdoc.GetProperty("body") as HtmlElement;
                            if (body != null)
                            {
                                // we should update the actual body element of the iframe to reflect the new value
                                body.SetProperty("innerHTML", value);
                                return;
                            }
                        }
                    }
                }
            }
            else if ("div".Equals(elem.TagName, StringComparison.InvariantCultureIgnoreCase))
            {
                // multi-line, rich text form elements are DIVs (with display to none) and we need to update their value only
                elem.SetProperty("innerHTML", value);
                return;
            }
        }

    }

}
