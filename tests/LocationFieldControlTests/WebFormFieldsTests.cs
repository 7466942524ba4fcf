// Tests of how the Location field control reads and writes the item form's inputs (the address fields it geocodes
// and the fields it fills in from a reverse geocode), on the hosting page's document.
namespace LocationFieldControlTests
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Browser;
    using ESRI.ArcGIS.Mapping.SharePoint.Client.LocationOnMapCustomField;
    using ESRI.ArcGIS.Mapping.SharePoint.Core;
    using Xunit;

    /// <summary>
    /// Checks how WebFormFieldsHelper finds the form input for a field name when SharePoint renders
    /// a field as more than one element: a choice field's two alternatives, and a rich-text editor
    /// beside its backing input.
    /// </summary>
    public class WebFormFieldsTests
    {
        /// <summary>
        /// Creates an element with the given tag and id and appends it to the page body. The value
        /// attribute is set only when a value is given. The elements stay on the page, which is
        /// shared by all tests, so callers build ids from a fresh prefix.
        /// </summary>
        static HtmlElement AddInput(string tag, string id, string value)
        {
            HtmlElement element = HtmlPage.Document.CreateElement(tag);
            element.Id = id;
            if (value != null)
                element.SetAttribute("value", value);
            HtmlPage.Document.Body.AppendChild(element);
            return element;
        }

        [Fact]
        public void ChoiceField_IsWrittenToTheCheckedChoice_AndAnUncheckedChoiceIsNotRead()
        {
            // A GUID prefix keeps this test's element ids apart from those of other tests on the
            // shared page.
            string form = "f" + Guid.NewGuid().ToString("N");
            // A choice column renders a drop-down (with its radio button) and a fill-in box (with its own).
            HtmlElement dropDown = AddInput("select", form + "_State_DropDownChoice", "MD");
            // The checked radio button next to the drop-down marks the drop-down as the selected
            // alternative of the choice.
            AddInput("input", form + "_State_DropDownButton", null).SetAttribute("checked", "True");
            HtmlElement fillIn = AddInput("input", form + "_State_FillInChoice", "");
            var helper = new WebFormFieldsHelper(new List<FormUIElement>
            {
                new FormUIElement { ClientID = form + "_State_FillInChoice", FieldName = "State", Type = "text" },
                new FormUIElement { ClientID = form + "_State_DropDownChoice", FieldName = "State", Type = "dropdown" },
            });

            // The fill-in entry is listed first, but the helper is expected to write the drop-down
            // because its button is checked, and to leave the fill-in box unchanged.
            helper.UpdateDOMValueForProperty("State", "VA");

            Assert.Equal("VA", dropDown.GetAttribute("value"));
            Assert.NotEqual("VA", fillIn.GetProperty("value"));

            // After the button is unchecked, a helper that knows only the drop-down is expected to
            // set ignore to true rather than read an alternative that is not selected.
            HtmlPage.Document.GetElementById(form + "_State_DropDownButton").SetAttribute("checked", "False");
            bool ignore;
            new WebFormFieldsHelper(new List<FormUIElement> { new FormUIElement { ClientID = form + "_State_DropDownChoice", FieldName = "State", Type = "dropdown" } })
                .ReadAddressInputForProperty("State", out ignore);
            Assert.True(ignore);
        }

        [Fact]
        public void RichTextField_IsReadFromItsEditorWhenTheBackingFieldIsNotOnThePage()
        {
            string form = "f" + Guid.NewGuid().ToString("N");
            // The editor div's id is the backing field's ClientID plus "_inplacerte". The backing
            // input itself is never added to the page.
            HtmlElement editor = AddInput("div", form + "_Street_TextField_inplacerte", null);
            editor.SetProperty("innerText", "1 Main St");
            var helper = new WebFormFieldsHelper(new List<FormUIElement>
            {
                new FormUIElement { ClientID = form + "_Street_TextField", FieldName = "Street", Type = "text" },
            });

            bool ignore;
            // The backing input is missing, so the helper is expected to fall back to the editor's
            // innerText and report the value as usable.
            Assert.Equal("1 Main St", helper.ReadAddressInputForProperty("Street", out ignore));
            Assert.False(ignore);
        }
    }
}
