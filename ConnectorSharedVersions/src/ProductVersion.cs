/*
 * Exposes one compile-time version string constant.
 */
namespace ConnectorSharedVersions
{
    public class ProductVersion
    {
        /// <summary>
        /// Being const, this value is copied into referencing assemblies, so they must be rebuilt
        /// after it changes.
        /// </summary>
        public const string TALRELIAConnectorHubVersion = "2.1.0.3";
    }
}
