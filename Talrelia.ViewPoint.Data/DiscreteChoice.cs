/*
 * One answer option of a multiple-choice question: a key and its description, both fixed at
 * construction.
 */
namespace Talrelia.ViewPoint.Data
{
    public class DiscreteChoice
    {
        public DiscreteChoice(int maxChoices, string key, string description)
        {
            Key = key;
            Description = description;
        }

        public string Key { get; private set; }
        public string Description { get; private set; }
    }
}
