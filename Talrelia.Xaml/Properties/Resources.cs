namespace Talrelia.Xaml.Properties
{
    // The modules hold a field of this type so that their build references this assembly (and its XAML).
    public class Resources
    {
    }
}
