/*
 * Converts a ranked multiple-choice question with two choices to a Talrelia.Data.ChoiceQuestion
 * and back again. It checks that text, GUID, maximum responses, ranking and choices survive both
 * directions.
 */
using System;
using System.Linq;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface.DataConverters;
using Xunit;

namespace ViewPoint.Tests
{
    public class DataConverterTests
    {
        [Fact]
        public void MultipleChoiceQuestionGoesToTheTalreliaEntityAndBackWithItsChoices()
        {
            var question = new MultipleChoiceQuestion { Text = "Which colour?", GUID = Guid.NewGuid(), MaxNumResponses = 2, Ranking = true };
            question.Choices.Add(new DiscreteChoice(2, "1", "Red"));
            question.Choices.Add(new DiscreteChoice(2, "2", "Green"));

            var entity = (Talrelia.Data.ChoiceQuestion)DataConverter.Convert(question);
            Assert.Equal("Which colour?", entity.Name);
            Assert.Equal(2, entity.MaxChoices);
            Assert.True(entity.IsRanked);
            // Choices are compared in Sequence order, so the test does not depend on the order of
            // the entity's collection.
            Assert.Equal(new[] { "Red", "Green" }, entity.Choices.OrderBy(c => c.Sequence).Select(c => c.Text));
            // The string keys "1" and "2" become the integer values 1 and 2 on the entity.
            Assert.Equal(new[] { 1, 2 }, entity.Choices.OrderBy(c => c.Sequence).Select(c => c.Value));

            // The cast to the base Question type selects the converter overload that goes back to
            // the ViewPoint type.
            var back = Assert.IsType<MultipleChoiceQuestion>(DataConverter.Convert((Talrelia.Data.Question)entity));
            Assert.Equal(question.Text, back.Text);
            Assert.Equal(question.GUID, back.GUID);
            Assert.Equal(2, back.MaxNumResponses);
            Assert.True(back.Ranking);
            // The integer values come back as the keys "1" and "2", each joined with its
            // description.
            Assert.Equal(new[] { "1:Red", "2:Green" }, back.Choices.Select(c => c.Key + ":" + c.Description));
        }
    }
}
