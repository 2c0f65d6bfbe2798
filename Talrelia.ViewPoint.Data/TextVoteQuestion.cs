namespace Talrelia.ViewPoint.Data
{
    public class TextVoteQuestion : Question
    {
        public override Types QuestionType
        {
            get { return Types.Text; }
        }
    }
}
