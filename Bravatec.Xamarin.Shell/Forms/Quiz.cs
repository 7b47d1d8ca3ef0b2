using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user's assignment to a survey; his answers are kept under it.
    /// </summary>
    public class Generic_SurveyAssign
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// A section of a survey (a quiz round) with its questions, and the user's assign of that survey.
    /// </summary>
    public class Generic_SurveySection
    {
        public int Id { get; set; }
        public int SurveyId { get; set; }
        public string Title { get; set; }
        public Generic_SurveyAssign SurveyAssign { get; set; }
        public List<Generic_SurveyQuestion> Questions { get; set; } = new List<Generic_SurveyQuestion>();
    }

    /// <summary>
    /// A question of a survey; QuestionParameters holds its answers.
    /// </summary>
    public class Generic_SurveyQuestion
    {
        public int Id { get; set; }
        public int SurveyId { get; set; }
        public int QuestionOrder { get; set; }
        public int QuestionTypeId { get; set; }
        public string QuestionDescription { get; set; }
        public string QuestionParameters { get; set; }
    }

    /// <summary>
    /// A league point: its value.
    /// </summary>
    public class GenericLeaguePointTable
    {
        public int Value { get; set; }
    }
}
