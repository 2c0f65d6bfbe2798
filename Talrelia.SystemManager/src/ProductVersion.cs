/*
 * Holds one compile-time constant version string.
 */
namespace Talrelia.SystemManager {

    public class ProductVersion {

        /// <summary>
        /// As a const, other assemblies copy this value in when they are compiled.
        /// </summary>
        public const string SystemManager = "2.30.0.1";
    }

}
