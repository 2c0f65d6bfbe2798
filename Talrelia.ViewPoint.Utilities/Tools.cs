using System;
using Talrelia.Diagnostics;
using Talrelia.ViewPoint.Data;

namespace Talrelia.ViewPoint.Utilities
{
    public static class Tools
    {
        public static void LogException(Exception ex, string context)
        {
            Log.Error("{0}: {1}", context, ex);
        }

        /// <summary>
        /// A slide can be run when it has a question, and a numeric entry slide only with a value question
        /// </summary>
        public static bool IsSlideTypeSupported(ViewPointAddInConstants.SlideType slideType, Question question)
        {
            if (question == null)
            {
                return false;
            }
            return slideType != ViewPointAddInConstants.SlideType.NumericEntry || question.QuestionType == Question.Types.Value;
        }
    }
}
