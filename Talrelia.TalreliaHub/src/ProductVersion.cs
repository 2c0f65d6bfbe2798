/*
 * Holds the hub release number as one compile-time constant.
 */
namespace Talrelia.TalreliaHub
{
    /// <summary>
    /// Represents product version for TALRELIA systems.
    /// </summary>
    public class ProductVersion
    {
        /// <summary>
        /// Callers compile this value in, so rebuild them after changing it.
        /// </summary>
        public const string TalreliaHub = "2.0.0.1";
    }
}
