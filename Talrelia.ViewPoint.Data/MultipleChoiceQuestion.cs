/*
 * A choice question. Its kind is always Choice, and its choice list is created once, so callers
 * fill the returned list rather than replace it.
 */
using System.Collections.Generic;

namespace Talrelia.ViewPoint.Data
{
    public class MultipleChoiceQuestion : Question
    {
        private readonly List<DiscreteChoice> _choices = new List<DiscreteChoice>();

        public override Types QuestionType
        {
            get { return Types.Choice; }
        }

        public int MaxNumResponses { get; set; }
        public bool Ranking { get; set; }

        public List<DiscreteChoice> Choices
        {
            get { return _choices; }
        }
    }
}
