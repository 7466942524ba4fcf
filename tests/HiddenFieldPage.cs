// Test helper: puts values on the test page as the hosts render them for a client app, each in an input of the page,
// and returns the init parameters that name that input under the value's key. The page is one for the whole test run,
// so each call names its inputs apart.
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Browser;

    internal static class HiddenFieldPage
    {
        internal static Dictionary<string, string> Render(IDictionary<string, string> values)
        {
            string hostId = "ctl00_" + Guid.NewGuid().ToString("N");
            var initParams = new Dictionary<string, string>();
            foreach (var value in values)
            {
                HtmlElement input = HtmlPage.Document.CreateElement("input");
                input.Id = hostId + "_" + value.Key;
                input.SetAttribute("value", value.Value);
                HtmlPage.Document.Body.AppendChild(input);
                initParams.Add(value.Key, input.Id);
            }
            return initParams;
        }
    }
}
