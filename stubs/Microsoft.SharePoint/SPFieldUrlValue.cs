// Stand-in for a hyperlink field value (in-memory farm): "url, description", with ", " in either part doubled.
namespace Microsoft.SharePoint
{
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue()
        {
        }

        public SPFieldUrlValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            int split = -1;
            for (int i = 0; i + 1 < fieldValue.Length; i++)
            {
                if (fieldValue[i] == ',')
                {
                    if (fieldValue[i + 1] == ',') { i++; continue; }
                    if (fieldValue[i + 1] == ' ') { split = i; break; }
                }
            }
            if (split < 0)
            {
                Url = fieldValue.Replace(",,", ",");
                Description = Url;
            }
            else
            {
                Url = fieldValue.Substring(0, split).Replace(",,", ",");
                Description = fieldValue.Substring(split + 2).Replace(",,", ",");
            }
        }

        public string Url { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            string url = (Url ?? string.Empty).Replace(",", ",,");
            string description = (Description ?? Url ?? string.Empty).Replace(",", ",,");
            return url + ", " + description;
        }
    }
}
