/*
 * Base of every question: each subclass fixes its kind, while the text and GUID are shared.
 */
using System;

namespace Talrelia.ViewPoint.Data
{
    public abstract class Question : ViewPointObject
    {
        public enum Types { Choice, Value, Text }

        public abstract Types QuestionType { get; }
        public string Text { get; set; }
        public Guid GUID { get; set; }
    }
}
