/*
 * Describes location providers and reads and writes their XML configuration. LocationProviderInfo
 * and its three subclasses each hold one provider, and Serialize writes a short form of it through
 * an XmlWriter. LocationProvidersConfiguration builds the list a caller receives. It first takes a
 * global file downloaded from a base URL, trying locale fallbacks and caching the text once it is
 * downloaded. It then adds providers parsed from the subclass's UserConfigXml and flags them
 * IsCustom. Both sources go through one parser that maps element names to subclasses.
 * StoreLocationProviderInfos writes custom providers back in that same shape, so they can be
 * parsed again.
 */
namespace ESRI.ArcGIS.Mapping.PlaceNameLookup
{
    using System;
    using System.Net;
    using System.Xml;
    using System.Xml.Linq;
    using System.Linq;
    using System.Collections.Generic;
    using System.Xml.XPath;
    using System.Runtime.Serialization;
    using System.Globalization;
    using System.Windows;
    using ESRI.ArcGIS.Client;

    public abstract class LocationProviderInfo
    {
        List<LocationProviderField> fields;
        string id;

        public abstract LocationType LocationType { get; }
        /// <summary>
        /// Reading Id when none is set creates and keeps a 32-hex-digit GUID. A provider loaded
        /// without an ID element therefore still gets a stable Id.
        /// </summary>
        public string Id { get => id ?? (id = System.Guid.NewGuid().ToString("N")); set => id = value; }
        public string DisplayName { get; set; }
        public string GeometryType { get; set; }
        public string Description { get; set; }
        public int SpatialReferenceWKID { get; set; }
        public string MinScale { get; set; }
        public string MaxScale { get; set; }
        /// <summary>
        /// Created empty on first read, so it can be iterated without a null check. Assigning null
        /// gives a new empty list on the next read.
        /// </summary>
        public List<LocationProviderField> Fields { get => fields ?? (fields = new List<LocationProviderField>()); set => fields = value; }

        public void Serialize(XmlWriter writer, string ns)
        {
            // The element is named after the runtime type, for example PlaceNameLookupInfo.
            // Subclasses add content only through SerializeMembers.
            writer.WriteStartElement(GetType().Name, ns);
            SerializeMembers(writer, ns);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes only attributes. Overrides must call this before writing child elements, because
        /// XmlWriter accepts attributes only before an element's content.
        /// </summary>
        protected virtual void SerializeMembers(XmlWriter writer, string ns)
        {
            writer.WriteAttributeString("Id", Id);
            // Providers that never set a WKID keep 0, and 0 is not written.
            if (SpatialReferenceWKID > 0)
                writer.WriteAttributeString("SpatialReferenceWKID", SpatialReferenceWKID.ToString());
        }

        /// <summary>
        /// Stays null when the configuration has no RequiredFields/Fields entries.
        /// </summary>
        public IEnumerable<RequiredFieldsRule> RequiredFieldsRules { get; set; }
        /// <summary>
        /// True for providers read from the user configuration. Only these are written by
        /// StoreLocationProviderInfos.
        /// </summary>
        public bool IsCustom { get; set; }
        public string GeocoderUrl { get; set; }
        public string SourceCountry { get; set; }
    }

    public class CoordinatesInfo : LocationProviderInfo
    {
        /// <summary>
        /// 4326 is the WGS 84 latitude/longitude system; the constructor applies it.
        /// </summary>
        const int DEFAULT_SPATIAL_REFERENCE_WKID = 4326;

        public const string FieldX = "X";
        public const string FieldY = "Y";

        public CoordinatesInfo()
        {
            SpatialReferenceWKID = DEFAULT_SPATIAL_REFERENCE_WKID;
        }

        public override LocationType LocationType => LocationType.Coordinates;
    }

    /// <summary>
    /// The data contract names differ from the property names: Alias maps to "label" and FormatType
    /// maps to "_formatType".
    /// </summary>
    [DataContract()]
    public class CustomLocationTypeField
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "label")]
        public string Alias { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "_formatType")]
        public string FormatType { get; set; }
    }

    public class GenerateAddressesInfo : LocationProviderInfo
    {
        public override LocationType LocationType => LocationType.Address;
    }

    public class LocationProviderField
    {
        /// <summary>
        /// Gets or sets the esri field type such as "esriFieldTypeInteger" ...
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the name such a "Street", "Municipality"
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the user friendly name such as "Address/Street". If no user friendly name is set
        /// UI element will just display the name defined in the output Graphic of the location provider.
        /// </summary>
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string[] CommonNames { get; set; }

        /// <summary>
        /// Writes Type and Name as attributes only when they are non-empty. DisplayName,
        /// Description and CommonNames are not written.
        /// </summary>
        public void Serialize(XmlWriter writer, string ns)
        {
            writer.WriteStartElement(GetType().Name, ns);
            if (!string.IsNullOrEmpty(Type))
                writer.WriteAttributeString("Type", Type);
            if (!string.IsNullOrEmpty(Name))
                writer.WriteAttributeString("Name", Name);
            writer.WriteEndElement();
        }
    }

    public abstract class LocationProvidersConfiguration
    {
        const string LOCATION_PROVIDERS_CONFIG_XML = "LocationProviders";

        /// <summary>
        /// Raw text of the downloaded global file, kept so later calls parse it again instead of
        /// downloading.
        /// </summary>
        string globalConfigXml;

        /// <summary>
        /// XML text of the user-defined providers. Null means there are none.
        /// </summary>
        protected abstract string UserConfigXml { get; }

        /// <summary>
        /// callback can run synchronously when the global text is cached, or later from the
        /// download's completion event. The global list comes first, or an empty list if it failed,
        /// followed by the user-defined providers.
        /// </summary>
        public void GetLocationProviderInfos(string baseUrl, Action<IList<LocationProviderInfo>> callback)
        {
            GetGlobalConfig(baseUrl, providers =>
            {
                var pl = providers ?? new List<LocationProviderInfo>();
                callback(pl.Concat(GetUserConfig(UserConfigXml)).ToList());
            },
            CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// A null string yields no providers. Every provider read here is flagged IsCustom.
        /// </summary>
        IEnumerable<LocationProviderInfo> GetUserConfig(string xml)
        {
            XElement root = null;
            if(xml != null)
                root = XElement.Parse(xml);
            return GetLocationProviderInfos(root, userDefined: true);
        }

        /// <summary>
        /// Tries up to three files, each only after a 404 for the one before. For culture fr-CA
        /// these are LocationProviders.fr-CA.xml, then LocationProviders.fr.xml, then
        /// LocationProviders.xml. Any other error, or a 404 on the last file, ends in
        /// callback(null). The two optional parameters record which step is running.
        /// </summary>
        void GetGlobalConfig(string baseUrl, Action<IEnumerable<LocationProviderInfo>> callback,
            CultureInfo culture = null, string twoLetterIsoLanguageName = null)
        {
            // first check if the configuration was already downloaded
            if (globalConfigXml != null)
            {
                GetLocationProviderInfos(globalConfigXml, callback);
                return;
            }
            try
            {
                var webClient = new WebClient();
                webClient.DownloadStringCompleted += (s, e) =>
                {
                    if (e.Error == null)
                    {
                        try
                        {
                            globalConfigXml = e.Result;
                            GetLocationProviderInfos(globalConfigXml, callback);
                        }
                        catch
                        {
                            callback(null);
                        }
                    }
                    else
                    {
                        // the file with locale specific configuration was not found
                        // so go and search for the file with only language specific configuration
                        if (e.Error is WebException we && we.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (culture != null)
                            {
                                // The second request passes the two-letter language name. The
                                // third passes no culture, so a 404 on it falls through to
                                // callback(null).
                                if (twoLetterIsoLanguageName == null)
                                    GetGlobalConfig(baseUrl, callback, culture, culture.TwoLetterISOLanguageName);
                                else
                                    GetGlobalConfig(baseUrl, callback);
                                return;
                            }
                        }
                        callback(null);
                    }
                };
                // baseUrl is joined with a single slash, so a trailing slash on it gives a double
                // slash.
                string configUrl = baseUrl + "/" + LOCATION_PROVIDERS_CONFIG_XML;
                if (culture != null)
                {
                    if (twoLetterIsoLanguageName == null)
                        configUrl += "." + culture.Name;
                    else if (twoLetterIsoLanguageName != null)
                        configUrl += "." + twoLetterIsoLanguageName;
                }
                configUrl += ".xml";
                // An exception before the download starts, such as from an invalid URI, is
                // reported through the catch as callback(null).
                webClient.DownloadStringAsync(new Uri(configUrl));
            }
            catch
            {
                callback(null);
            }
        }

        /// <summary>
        /// Passes on a sequence that is evaluated lazily. A parse error gives callback(null).
        /// </summary>
        void GetLocationProviderInfos(string xml, Action<IEnumerable<LocationProviderInfo>> callback)
        {
            try
            {
                var root = XElement.Parse(xml);
                callback(GetLocationProviderInfos(root));
            }
            catch
            {
                callback(null);
            }
        }

        /// <summary>
        /// An iterator: providers are built only as the result is enumerated, and each enumeration
        /// builds new objects. Child elements named Coordinates, GenerateAddresses or
        /// PlaceNameLookup become the matching subclass, and any other element is skipped. A null
        /// root yields nothing.
        /// </summary>
        IEnumerable<LocationProviderInfo> GetLocationProviderInfos(XElement root, bool userDefined = false)
        {
            if (root != null)
                foreach (var provider in root.Elements())
                {
                    LocationProviderInfo info = null;
                    if (provider.Name == "Coordinates")
                        info = new CoordinatesInfo();
                    else if (provider.Name == "GenerateAddresses")
                        info = new GenerateAddressesInfo();
                    else if (provider.Name == "PlaceNameLookup")
                        info = new PlaceNameLookupInfo { Source = GetElementValue(provider, "Source") };

                    if (info != null)
                    {
                        // A missing ID element sets Id to null, so the Id getter generates one
                        // later.
                        info.Id = GetElementValue(provider, "ID");
                        info.MinScale = GetElementValue(provider, "MinimumScale");
                        info.MaxScale = GetElementValue(provider, "MaximumScale");
                        info.DisplayName = GetElementValue(provider, "DisplayName");
                        info.GeometryType = GetElementValue(provider, "GeometryType");
                        info.Description = GetElementValue(provider, "Description");
                        // Descendants finds Field elements at any depth. It reads both the
                        // Fields/Field layout that StoreLocationProviderInfos writes and Field
                        // elements placed directly under the provider.
                        info.Fields = provider.Descendants("Field").Select(p => new LocationProviderField
                        {
                            DisplayName = GetElementValue(p, "DisplayName"),
                            Name = GetElementValue(p, "Name"),
                            Type = GetElementValue(p, "Type"),
                            CommonNames = GetElementValueAsArray(p, "CommonNames"),
                        }).ToList();
                        // Each RequiredFields/Fields element becomes one rule. The text "Street,
                        // City" gives the names Street and City, and empty entries such as in
                        // "a,,b" are dropped.
                        var requiredFieldsElement = provider.XPathSelectElements("RequiredFields/Fields").Where(p => p.Value != null).ToList();
                        if (requiredFieldsElement.Count > 0)
                            info.RequiredFieldsRules = requiredFieldsElement.Select(p =>
                                                                   {
                                                                       var rule = new RequiredFieldsRule();
                                                                       rule.Fields = p.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList();
                                                                       return rule;
                                                                   }).ToList();
                        info.IsCustom = userDefined;
                        yield return info;
                    }
                }
        }

        /// <summary>
        /// Builds the shape GetLocationProviderInfos reads back, under a LocationProviders root,
        /// for custom providers only. Values that are null get no element, and scales also get none
        /// when they are empty.
        /// </summary>
        protected XElement StoreLocationProviderInfos(IEnumerable<LocationProviderInfo> locationProviderInfos)
        {
            var root = new XElement(LOCATION_PROVIDERS_CONFIG_XML);
            foreach (var info in locationProviderInfos.Where(p => p.IsCustom))
            {
                XElement providerElement = null;
                if (info is CoordinatesInfo)
                    providerElement = new XElement("Coordinates");
                else if (info is GenerateAddressesInfo)
                    providerElement = new XElement("GenerateAddresses");
                else if (info is PlaceNameLookupInfo)
                {
                    providerElement = new XElement("PlaceNameLookup");
                    providerElement.Add(new XElement("Source", ((PlaceNameLookupInfo)info).Source));
                }
                if (providerElement != null)
                {
                    root.Add(providerElement);
                    // Id is never null here because its getter generates one, so an ID element is
                    // always written.
                    AddElement(providerElement, info.Id, "ID");
                    AddElement(providerElement, info.DisplayName, "DisplayName");
                    AddElement(providerElement, info.GeometryType, "GeometryType");
                    if (!string.IsNullOrEmpty(info.MinScale))
                        providerElement.Add(new XElement("MinimumScale", info.MinScale));
                    if (!string.IsNullOrEmpty(info.MaxScale))
                        providerElement.Add(new XElement("MaximumScale", info.MaxScale));
                    var elementFields = new XElement("Fields");
                    providerElement.Add(elementFields);
                    foreach (var f in info.Fields)
                    {
                        var fieldElement = new XElement("Field");
                        elementFields.Add(fieldElement);
                        AddElement(fieldElement, f.DisplayName, "DisplayName");
                        AddElement(fieldElement, f.Type, "Type");
                        AddElement(fieldElement, f.Name, "Name");
                        // CommonNames are joined with commas, matching the split
                        // GetElementValueAsArray does when reading them back.
                        AddElement(fieldElement, f.CommonNames != null ? string.Join(",", f.CommonNames) : null, "CommonNames");
                    }
                    if (info.RequiredFieldsRules != null && info.RequiredFieldsRules.Count() > 0)
                    {
                        var elementRequiredFields = new XElement("RequiredFields");
                        providerElement.Add(elementRequiredFields);
                        foreach (var requiredFieldsRule in info.RequiredFieldsRules)
                            elementRequiredFields.Add(new XElement("Fields", requiredFieldsRule.Fields.Aggregate((s1, s2) => s1 + "," + s2)));
                    }
                }
            }
            return root;
        }

        void AddElement(XElement element, object value, string name)
        {
            if (value != null)
                element.Add(new XElement(name, value));
        }

        /// <summary>
        /// A missing element gives an empty array, and "Road, Street," gives Road and Street.
        /// </summary>
        string[] GetElementValueAsArray(XElement root, string name)
        {
            var commonNames = GetElementValue(root, name);
            if (commonNames == null)
                return new string[] { };
            string[] names = commonNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return names.Select(p => p.Trim()).ToArray();
        }

        /// <summary>
        /// Looks only at direct children, takes the first one with the name, and returns its
        /// trimmed text, or null when there is none.
        /// </summary>
        string GetElementValue(XElement root, string name)
        {
            XElement elementName = root.Element(name);
            if (elementName == null || elementName.Value == null)
                return null;
            return elementName.Value.Trim();
        }

        public abstract void StoreCustomLocationProviderInfos(IEnumerable<LocationProviderInfo> locationProviderInfos);
    }

    public class PlaceNameLookupInfo : LocationProviderInfo
    {
        List<CustomLocationTypeField> _outFields;
        public string Source { get; set; }

        /// <summary>
        /// Source is added as an attribute after the base attributes and before the
        /// LocationProviderInfo.Fields child, which holds each field's own element.
        /// </summary>
        protected override void SerializeMembers(XmlWriter writer, string ns)
        {
            base.SerializeMembers(writer, ns);
            if (!string.IsNullOrEmpty(Source))
                writer.WriteAttributeString("Source", Source);
            writer.WriteStartElement("LocationProviderInfo.Fields", ns);
            foreach (var field in Fields)
                field.Serialize(writer, ns);
            writer.WriteEndElement();
        }

        public override LocationType LocationType => LocationType.Lookup;

        /// <summary>
        /// Created empty on first read, as Fields is.
        /// </summary>
        public List<CustomLocationTypeField> OutFields { get => _outFields ?? (_outFields = new List<CustomLocationTypeField>()); set => _outFields = value; }
    }

    public class RequiredFieldsRule
    {
        /// <summary>
        /// Field names parsed from one RequiredFields/Fields element.
        /// </summary>
        public IEnumerable<string> Fields { get; set; }
    }
}
