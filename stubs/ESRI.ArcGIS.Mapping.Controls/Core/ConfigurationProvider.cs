// Stand-in for the mapping framework: gives the map configuration document; on the server, the default embedded in the framework.
namespace ESRI.ArcGIS.Mapping.Core
{
    public class ConfigurationProvider
    {
        public virtual string GetConfiguration()
        {
            return EmbeddedFile.Read("MapConfiguration.xaml");
        }

        /// <summary>
        /// Builds the map of the default map document and hands it to onCompleted.
        /// </summary>
        public virtual void GetConfigurationAsync(object userState, System.EventHandler<GetConfigurationCompletedEventArgs> onCompleted, System.EventHandler<ExceptionEventArgs> onFailed)
        {
            LoadConfigurationFromXmlString(GetConfiguration(), userState, onCompleted, onFailed);
        }

        /// <summary>
        /// Builds the map a map document (XAML) describes; a document that is no map goes to onFailed.
        /// </summary>
        public void LoadConfigurationFromXmlString(string configurationXml, object userState, System.EventHandler<GetConfigurationCompletedEventArgs> onCompleted, System.EventHandler<ExceptionEventArgs> onFailed)
        {
            ESRI.ArcGIS.Client.Map map;
            try
            {
                map = System.Windows.Markup.XamlReader.Parse(configurationXml) as ESRI.ArcGIS.Client.Map;
                if (map == null)
                    throw new System.InvalidOperationException("The map document holds no map.");
            }
            catch (System.Exception ex)
            {
                if (onFailed != null)
                    onFailed(this, new ExceptionEventArgs(ex, userState));
                return;
            }
            if (onCompleted != null)
                onCompleted(this, new GetConfigurationCompletedEventArgs { Map = map, UserState = userState });
        }
    }
}
