namespace Talrelia.ViewPoint.Data
{
    // A band of values of a value question, counted as one answer
    public class BandChoice
    {
        public string Key { get; set; }
        public int LowerBound { get; set; }
        public int UpperBound { get; set; }
    }
}
