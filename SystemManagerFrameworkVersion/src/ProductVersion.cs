/*
 * Exposes the product version as a compile-time string constant.
 */
namespace SystemManagerFrameworkVersion
{
    public class ProductVersion
    {
        public ProductVersion()
        {
        }

        /// <summary>
        /// Being const, this value is baked into referencing assemblies when they compile.
        /// </summary>
        public const string SystemManagerFramework = "1.12.0.*";
    }
}
