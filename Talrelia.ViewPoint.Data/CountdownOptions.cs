namespace Talrelia.ViewPoint.Data
{
    public class CountdownOptions
    {
        // Seconds the vote stays open
        public int Length { get; set; }
    }
}
