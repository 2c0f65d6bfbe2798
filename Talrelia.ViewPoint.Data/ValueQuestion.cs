/*
 * A numeric question with float bounds, descriptions for both ends and optional value bands.
 */
using System.Collections.Generic;

namespace Talrelia.ViewPoint.Data
{
    public class ValueQuestion : Question
    {
        public override Types QuestionType
        {
            get { return Types.Value; }
        }

        public float Lowest { get; set; }
        public float Highest { get; set; }
        public string LowestValueDescription { get; set; }
        public string HighestValueDescription { get; set; }
        public IEnumerable<BandChoice> Choices { get; set; }

        // The whole numbers a handset may enter
        public int DataRangeMinValue
        {
            // Rounds the lower bound up, so 2.3 gives 3 and -2.3 gives -2.
            get { return (int)System.Math.Ceiling(Lowest); }
        }

        public int DataRangeMaxValue
        {
            // Rounds the upper bound down, so 7.8 gives 7. Lowest 2.3 with Highest 2.7 gives the
            // empty range 3 to 2.
            get { return (int)System.Math.Floor(Highest); }
        }
    }
}
