/*
 * Exposes localized UI text by key from the assembly's embedded Strings resource.
 * LocalizableStrings holds one StringResourcesManager, made in its static constructor, and each
 * property looks up the key named after itself on every read. StringResourcesManager tells its
 * base class which assembly and resource base name to load from. The properties are internal, so
 * only code in this assembly reads them.
 */
namespace ESRI.ArcGIS.Mapping.SharePoint.Client.Core
{
    using System.Reflection;
    using ESRI.ArcGIS.Mapping.Core;

    
    public class LocalizableStrings
    {
        
        /// <summary>
        /// Shared by every property and created once, before the first property read, by the static
        /// constructor.
        /// </summary>
        private static StringResourcesManager StringResources;
        
        static LocalizableStrings()
        {
            LocalizableStrings.StringResources = new StringResourcesManager();
        }
        
        /// <summary>
        /// Each getter asks the manager again on every read; no value is cached in this class.
        /// </summary>
        internal static string NoExactMatch
        {
            get
            {
                return LocalizableStrings.StringResources.Get("NoExactMatch");
            }
        }
        
        internal static string NoExactMatchCaption
        {
            get
            {
                return LocalizableStrings.StringResources.Get("NoExactMatchCaption");
            }
        }
        
        internal static string PeoplePickerTitle
        {
            get
            {
                return LocalizableStrings.StringResources.Get("PeoplePickerTitle");
            }
        }
        
        internal static string PleaseEnterSearchTerm
        {
            get
            {
                return LocalizableStrings.StringResources.Get("PleaseEnterSearchTerm");
            }
        }
        
        internal static string InvalidEntryCaption
        {
            get
            {
                return LocalizableStrings.StringResources.Get("InvalidEntryCaption");
            }
        }
        
        /// <summary>
        /// Keys here are literal strings that must match entries in the Strings resource exactly,
        /// including case as the lookup requires.
        /// </summary>
        internal static string BingMapsDescription
        {
            get
            {
                return LocalizableStrings.StringResources.Get("BingMapsDescription");
            }
        }
        
        internal static string AddressPrompt
        {
            get
            {
                return LocalizableStrings.StringResources.Get("AddressPrompt");
            }
        }
        
        internal static string CityPrompt
        {
            get
            {
                return LocalizableStrings.StringResources.Get("CityPrompt");
            }
        }
        
        internal static string StatePrompt
        {
            get
            {
                return LocalizableStrings.StringResources.Get("StatePrompt");
            }
        }
        
        internal static string ZipPrompt
        {
            get
            {
                return LocalizableStrings.StringResources.Get("ZipPrompt");
            }
        }
        
        internal static string Zip4Prompt
        {
            get
            {
                return LocalizableStrings.StringResources.Get("Zip4Prompt");
            }
        }
        
        internal static string CountryPrompt
        {
            get
            {
                return LocalizableStrings.StringResources.Get("CountryPrompt");
            }
        }
        
        internal static string UserVerifiedSuccessfully
        {
            get
            {
                return LocalizableStrings.StringResources.Get("UserVerifiedSuccessfully");
            }
        }
    }

    /// <summary>
    /// Supplies its base class with where the strings live: this assembly plus a
    /// namespace-qualified resource base name.
    /// </summary>
    public class StringResourcesManager : StringResourcesManagerBase
    {
        public override Assembly Assembly
        {
            // Using typeof on this class ties lookups to the assembly containing it, whichever
            // assembly calls the properties.
            get { return typeof(StringResourcesManager).Assembly; }
        }

        public override string ResourceFileName
        {
            // Must match the base name under which the Strings resource is embedded in this
            // assembly for any key to be found.
            get { return "ESRI.ArcGIS.Mapping.SharePoint.Client.Core.Resources.Strings"; }
        }
    }
}
