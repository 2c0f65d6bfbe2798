/*
 * Declares the parameterless delegate that supplies one background message payload.
 */
namespace BasestationRouterInterface
{
    public delegate byte[] BackgroundMessageSupplierCallback();
}
