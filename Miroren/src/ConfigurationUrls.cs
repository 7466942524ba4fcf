// The URLs of the services the client apps use besides the portal.
namespace Miroren
{
    public class ConfigurationUrls
    {
        /// <summary>
        /// The proxy page requests to the portal go through (taken from Five20Environment.ProxyUrl by LoadConfig).
        /// </summary>
        public string ProxyServer { get; set; }

        /// <summary>
        /// The geometry service of the current map.
        /// </summary>
        public string GeometryServer { get; set; }
    }
}
