/*
 * Exposes the release version as a single compile-time string constant.
 */
namespace ClickController
{
    /// <summary>
    /// Version
    /// </summary>
    public class ClickHubVersion
    {
        /// <summary>
        /// Other assemblies copy a const value when they build, so rebuild them after changing it.
        /// </summary>
        public const string Version = "4.2.0.1";
    }
}
