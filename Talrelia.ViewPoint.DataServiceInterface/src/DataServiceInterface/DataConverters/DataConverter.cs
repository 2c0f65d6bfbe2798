/*
 * Translates between the ViewPoint data model and the Talrelia core model in both directions:
 * people, questions and vote responses. Every method is static and stateless, so calls can come in
 * any order. Person conversions need the registration action list, because notes and weighting
 * travel as core registration responses linked to the actions named "Notes" and "Weighting".
 * Question conversions pick a builder from the question type, and the list overloads just call the
 * single-item overloads for each element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelia.Data;
using Talrelia.ViewPoint.Data;
using APIInterfaces;
using APIInterfaces.Display;
using SmartcardIdentity = Talrelia.Data.SmartcardIdentity;

namespace Talrelia.ViewPoint.DataServiceInterface.DataConverters
{
    public class DataConverter
    {
        #region Conversion methods

        /// <summary>
        /// Convert a list of ViewPoint People to Votelink People
        /// </summary>
        /// <param name="fromPeople"></param>
        /// <returns></returns>
        public static List<Talrelia.Data.Person> Convert(List<ViewPoint.Data.Person> fromPeople, List<RegistrationAction> regActions)
        {
            // A null element in the input list becomes a null entry here, because the
            // single-person overload returns null for null input.
            List<Talrelia.Data.Person> ret = new List<Talrelia.Data.Person>();
            foreach (ViewPoint.Data.Person p in fromPeople)
            {
                ret.Add(Convert(p, regActions));
            }
            return ret;
        }


        /// <summary>
        /// Convert a ViewPoint Person to a Votelink Person
        /// </summary>
        /// <param name="fromPerson">A ViewPoint Person</param>
        /// <returns>A Votelink Person</returns>
        public static Talrelia.Data.Person Convert(ViewPoint.Data.Person fromPerson, List<RegistrationAction> regActions)
        {
            // Stays null when the input is null, so callers get null back rather than an
            // exception.
            Talrelia.Data.Person ret = null;
            if (fromPerson != null)
            {
                ret = new Talrelia.Data.Person();

                ret.LastName = fromPerson.LastName;
                ret.FirstName = fromPerson.FirstName;
                ret.IsDeleted = fromPerson.IsDeleted;
                ret.PersonId = fromPerson.PersonId;
                ret.Title = fromPerson.Title;
                ret.DisplayName = fromPerson.DisplayName;

                //Add notes if relevant
                if (!string.IsNullOrEmpty(fromPerson.Notes))
                {
                    // The notes action id comes from the registration action named "Notes"; if no
                    // such action exists, FirstOrDefault yields 0 and the response is stored under
                    // action id 0.
                    int notesActionId = regActions.Where((RegistrationAction r) => r.Name == "Notes").Select((RegistrationAction r) => r.ActionId).FirstOrDefault();
                    ret.Responses.Add(new RegistrationResponse() { ActionId = notesActionId, Value = fromPerson.Notes });
                }

                // A zero handset index means the person has none, so no identity is added; any
                // nonzero index becomes an active handset identity.
                if (fromPerson.HandsetIndex != 0)
                {
                    ret.Identities.Add(new HandsetIndexIdentity { HandsetIndex = fromPerson.HandsetIndex, IsActive = true});
                }

                // As with the handset, zero means no smartcard; a nonzero UID is added as a second
                // active identity alongside any handset identity.
                if (fromPerson.SmartcardUID != 0)
                {
                    ret.Identities.Add(new SmartcardIdentity { SmartcardUid = fromPerson.SmartcardUID, IsActive = true});
                }
            }
            return ret;
        }

        /// <summary>
        /// Convert a list of Votelink Core People to ViewPoint People
        /// </summary>
        /// <param name="fromPeople">A collection of Core People</param>
        /// <returns>A collection of ViewPoint People</returns>
        public static List<ViewPoint.Data.Person> Convert(List<Talrelia.Data.Person> fromPeople, List<RegistrationAction> regActions) 
        {
            List<ViewPoint.Data.Person> ret = new List<ViewPoint.Data.Person>();
            foreach (Talrelia.Data.Person p in fromPeople)
            {
                ret.Add(Convert(p, regActions));
            }
            return ret;
        }

        /// <summary>
        /// Convert a Votelink Core Person to a ViewPoint Person
        /// </summary>
        /// <param name="fromPerson">a Core Person</param>
        /// <returns>A ViewPoint person</returns>
        public static ViewPoint.Data.Person Convert(Talrelia.Data.Person fromPerson, List<RegistrationAction> regActions) 
        {
            ViewPoint.Data.Person ret = null;
            if (fromPerson != null)
            {
                ret = new ViewPoint.Data.Person();

                ret.LastName = fromPerson.LastName;
                ret.FirstName = fromPerson.FirstName;
                ret.IsDeleted = fromPerson.IsDeleted;
                ret.PersonId = fromPerson.PersonId;
                ret.Title = fromPerson.Title;
                ret.DisplayName = fromPerson.DisplayName;

                // Joins the actions named "Notes" with the person's responses on ActionId and
                // takes the first match, so the notes value comes from whichever matching response
                // appears first.
                Talrelia.Data.Response notes =
                    (from r in regActions
                     from resp in fromPerson.Responses
                     where r.Name == "Notes" && resp.ActionId == r.ActionId
                     select resp)
                     .FirstOrDefault();
                if (notes != null)
                {
                    ret.Notes = notes.Value;
                }

                // The weighting comes from the same kind of join, using the action named
                // "Weighting".
                Talrelia.Data.Response weight =
                    (from r in regActions
                     from resp in fromPerson.Responses
                     where r.Name == "Weighting" && resp.ActionId == r.ActionId
                     select resp)
                     .FirstOrDefault();
                if (weight != null)
                {
                    int i;
                    // A non-numeric weighting such as "heavy" fails TryParse and leaves Weight at
                    // its default; "3" gives a weight of 3.
                    if(int.TryParse(weight.Value, out i))
                      ret.Weight = i;
                }

                // GetActiveIdentity is looked up by type; the cast assumes it returns an object of
                // that type or null.
                var handsetIndex = (HandsetIndexIdentity)fromPerson.GetActiveIdentity(typeof(HandsetIndexIdentity));
                if (handsetIndex != null)
                {
                    ret.HandsetIndex = handsetIndex.HandsetIndex;
                }

                var smartcard = (SmartcardIdentity)fromPerson.GetActiveIdentity(typeof(SmartcardIdentity));
                if (smartcard != null)
                {
                    ret.SmartcardUID = smartcard.SmartcardUid;
                }
            }
            return ret;
        }

        /// <summary>
        /// Convert a Core Question object to a ViewPoint Question object
        /// </summary>
        /// <param name="q">Input question</param>
        /// <returns>Converted question</returns>
        public static ViewPoint.Data.Question Convert(Talrelia.Data.Question q) 
        {
            ViewPoint.Data.Question ret = null;
            // Core type id 0 maps to a multiple-choice question and 1 to a value question; any
            // other id returns null.
            switch (q.QuestionTypeId) {
                case 0: // choice
                    ret = CreateMultipleChoiceQuestion(q);
                    break;
                case 1:
                    ret = CreateValueQuestion(q);
                    break;
                default:
                    //Not supported by this application, ignore
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Convert a ViewPoint Question into a Core question object
        /// </summary>
        /// <param name="q">Input question</param>
        /// <returns>Converted question</returns>
        public static Talrelia.Data.Question Convert(ViewPoint.Data.Question q) 
        {
            Talrelia.Data.Question ret = null;
            // Choice, Value and Text are mapped; any other ViewPoint type falls through and
            // returns null.
            switch (q.QuestionType)
            {
                case ViewPoint.Data.Question.Types.Choice:
                    ret = CreateChoiceQuestion(q); break;
                case ViewPoint.Data.Question.Types.Value:
                    ret = CreateValueQuestion(q); break;
                case ViewPoint.Data.Question.Types.Text:
                    ret = CreateTextQuestion(q); break;
            }
            return ret;
        }

        /// <summary>
        /// Create VL choice question
        /// </summary>
        /// <param name="q">incoming question</param>
        /// <returns>converted question</returns>
        private static ChoiceQuestion CreateChoiceQuestion(ViewPoint.Data.Question q)
        {
            // This cast throws InvalidCastException if a Choice-typed question is not a
            // MultipleChoiceQuestion.
            ViewPoint.Data.MultipleChoiceQuestion multiplechoice = (ViewPoint.Data.MultipleChoiceQuestion)q;
            Talrelia.Data.ChoiceQuestion ret = new ChoiceQuestion();
            ret.QuestionId = 0;
            ret.QuestionGuid = q.GUID;
            ret.Name = multiplechoice.Text;
            ret.QuestionTypeId = 0;
            ret.IsDisplayable = true;
            ret.IsSearchable = true;
            ret.MaxChoices = 1;
            ret.IsRanked = multiplechoice.Ranking;
            ret.MaxChoices = multiplechoice.MaxNumResponses;
            // Starts with a fresh choice collection, so the result holds only the choices
            // converted below.
            ret.Choices = new TrackableCollection<ChoiceSet>();

            // Choice ids are numbered 1, 2, 3 in input order, whatever the keys are; each choice
            // set also carries the question id of 0 set above.
            int choiceSetId = 1;
            foreach(DiscreteChoice dc in multiplechoice.Choices)
            {
                ChoiceSet choiceSet = new ChoiceSet();
                choiceSet.ChoiceId = choiceSetId++;
                choiceSet.QuestionId = ret.QuestionId;
                // The key is used as both Sequence and Value, so keys "1","2","3" give sequence
                // and value 1, 2 and 3; a non-numeric key makes int.Parse throw FormatException.
                choiceSet.Sequence = int.Parse(dc.Key);
                choiceSet.Text = dc.Description;
                choiceSet.Value = int.Parse(dc.Key);
                choiceSet.IsPartOfPercentageCalc = true;
                ret.Choices.Add(choiceSet);
            }
            return ret;
        }

        /// <summary>
        /// Create a ViewPoint Multiple choice question from a Votelink Question
        /// </summary>
        /// <param name="q">incoming question</param>
        /// <returns>converted question</returns>
        private static ViewPoint.Data.MultipleChoiceQuestion CreateMultipleChoiceQuestion(Talrelia.Data.Question q)
        {
            ViewPoint.Data.MultipleChoiceQuestion ret = new ViewPoint.Data.MultipleChoiceQuestion();
            ChoiceQuestion cq = (ChoiceQuestion)q;
            ret.Text = cq.Name;
            // The core GUID is nullable; when it is absent, the ViewPoint question keeps its own
            // default GUID.
            if (q.QuestionGuid.HasValue)
            {
                ret.GUID = q.QuestionGuid.Value;
            }
            ret.MaxNumResponses = cq.MaxChoices;
            ret.Ranking = cq.IsRanked;
            // Clears any choices the new question starts with, so the list matches the core
            // choices one for one.
            ret.Choices.Clear();
            foreach (ChoiceSet cs in cq.Choices)
            {
                // The core Sequence is written back as the choice key, so sequence 2 becomes key
                // "2", which the reverse conversion parses back to 2.
                ret.Choices.Add(new DiscreteChoice(cq.MaxChoices, cs.Sequence.ToString(), cs.Text));
            }
            return ret;
        }

        /// <summary>
        /// Create a VL Value question
        /// </summary>
        /// <param name="q">incoming question</param>
        /// <returns>converted question</returns>
        private static Talrelia.Data.ValueQuestion CreateValueQuestion(Talrelia.ViewPoint.Data.Question q)
        {
            Talrelia.Data.ValueQuestion ret = new Talrelia.Data.ValueQuestion();
            ViewPoint.Data.ValueQuestion vq = (ViewPoint.Data.ValueQuestion)q;
            ret.Name = vq.Text;
            ret.QuestionGuid = q.GUID;
            ret.QuestionTypeId = 1;
            ret.MinValue = vq.DataRangeMinValue;
            ret.MinLabel = vq.LowestValueDescription;
            ret.MaxValue = vq.DataRangeMaxValue;
            ret.MaxLabel = vq.HighestValueDescription;
            // Decimal places are fixed at 0, so the core question holds whole numbers only.
            ret.DecimalPlaces = 0;

            // Band numbers and ranges are filled in from the ViewPoint band choices.
            UpdateValueBandsFromChoices(ref ret, vq);
            return ret;
        }

        /// <summary>
        /// Create a VL Text question
        /// </summary>
        /// <param name="q">incoming question</param>
        /// <returns>converted question</returns>
        private static TextQuestion CreateTextQuestion(Talrelia.ViewPoint.Data.Question q)
        {
            Talrelia.Data.TextQuestion ret = new Talrelia.Data.TextQuestion();
            ViewPoint.Data.TextVoteQuestion tq = (ViewPoint.Data.TextVoteQuestion)q;
            ret.Name = tq.Text;
            ret.QuestionGuid = q.GUID;
            return ret;
        }

        /// <summary>
        /// Replaces the question's value bands with one band per ViewPoint band choice, carrying
        /// over each choice's lower and upper bound.
        /// </summary>
        private static void UpdateValueBandsFromChoices(ref Talrelia.Data.ValueQuestion ret, ViewPoint.Data.ValueQuestion vq)
        {
            //Clear Value Bands
            if (ret.ValueBands == null)
            {
                ret.ValueBands = new TrackableCollection<ValueBand>();
            }

            foreach (ValueBand vb in ret.ValueBands)
            {
                ret.ValueBands.Remove(vb);
            }

            // With no choices, or a null list, the question keeps no value bands.
            if (vq.Choices == null || !vq.Choices.Any())
            {
                return;
            }

            foreach (BandChoice choice in vq.Choices)
            {
                //Add ValueBands
                ValueBand qb = new ValueBand();
                qb.QuestionId = ret.QuestionId;
                int bandNo = 0;
                // A numeric key gives the band number directly: key "4" makes band 4.
                if (int.TryParse(choice.Key, out bandNo))
                {
                    qb.BandNo = bandNo;
                }
                else
                {
                    // A non-numeric key gets the number of bands added so far, so keys "A" then
                    // "B" become bands 0 and 1.
                    qb.BandNo = ret.ValueBands.Count();
                }

                qb.MinValue = choice.LowerBound;
                qb.MaxValue = choice.UpperBound;

                ret.ValueBands.Add(qb);
            }
        }


        /// <summary>
        /// Create a VP Value question
        /// </summary>
        /// <param name="q">incoming question</param>
        /// <returns>converted question</returns>
        private static ViewPoint.Data.ValueQuestion CreateValueQuestion(Talrelia.Data.Question q)
        {
            ViewPoint.Data.ValueQuestion ret = new ViewPoint.Data.ValueQuestion();
            Talrelia.Data.ValueQuestion vq = (Talrelia.Data.ValueQuestion)q;
            ret.Text = vq.Name;
            if (q.QuestionGuid.HasValue)
            {
                ret.GUID = q.QuestionGuid.Value;
            }
            // The core min and max are cast to float for the ViewPoint Lowest and Highest
            // properties.
            ret.Lowest = (float)vq.MinValue;
            ret.LowestValueDescription = vq.MinLabel;
            ret.Highest = (float)vq.MaxValue;
            ret.HighestValueDescription = vq.MaxLabel;
            return ret;
        }


        /// <summary>
        /// Convert a Votelink voteresponse object into a ViewPoint response object
        /// </summary>
        /// <param name="r">incoming Votelink response</param>
        /// <returns>outgoing ViewPoint response</returns>
        public static ViewPoint.Data.Response Convert(Talrelia.Data.VoteResponse r) 
        {
            ViewPoint.Data.Response ret = new ViewPoint.Data.Response();
            // A response with no person id gets PersonId 0.
            ret.PersonId = r.PersonId.HasValue ? r.PersonId.Value : 0;
            if (r.Identity != null)
            {
                // Only smartcard and handset identities are carried over; any other identity type
                // leaves both fields at their defaults.
                if (r.Identity is SmartcardIdentity)
                {
                    // The int UID is cast to uint, so the ViewPoint fields hold the value
                    // unsigned.
                    ret.SmartcardUID = (uint)((SmartcardIdentity)r.Identity).SmartcardUid;
                }
                else if (r.Identity is HandsetIndexIdentity)
                {
                    ret.Index = (uint)((HandsetIndexIdentity)r.Identity).HandsetIndex;
                }
            }
            ret.TimeStamp = r.TimeCreated;
            ret.UID = r.DeviceId;
            ret.Valid = r.IsValidResponse;
            ret.Value = r.Value;
            // A missing response delay becomes 0.
            ret.ResponseDelay = r.ResponseDelay.HasValue ? r.ResponseDelay.Value : 0;
            return ret;
        }

        /// <summary>
        /// Convert a ViewPoint Response object into a Votelink VoteResponse
        /// </summary>
        /// <param name="r">incoming ViewPoint Response</param>
        /// <returns>converted Votelink Vote Response</returns>
        public static Talrelia.Data.VoteResponse Convert(ViewPoint.Data.Response r)
        {
            Talrelia.Data.VoteResponse ret = new VoteResponse();
            ret.PersonId = r.PersonId;
            ret.DeviceId = r.UID;
            ret.IsValidResponse = r.Valid;
            ret.PollId = 0;
            ret.TimeCreated = r.TimeStamp;
            ret.PersonId = r.PersonId;
            // Only a positive delay is copied, so 0 or less leaves the core value at its default.
            if(r.ResponseDelay > 0)
                ret.ResponseDelay = r.ResponseDelay;

            // Zero means absent; if both fields are set, the smartcard takes precedence over the
            // handset index.
            if (r.SmartcardUID != 0)
            {
                // The uint UID is cast back to int to fit the core identity.
                ret.Identity = new SmartcardIdentity() { SmartcardUid = (int)r.SmartcardUID };
            }
            else if (r.Index != 0)
            {
                ret.Identity = new HandsetIndexIdentity() { HandsetIndex = (int)r.Index };
            }
            ret.Value = r.Value;
            return ret;
        }

        /// <summary>
        /// Convert from a VL response to a VP response
        /// </summary>
        /// <param name="voteResponses">collection of VL responses</param>
        /// <returns>collection of VP responses</returns>
        public static List<ViewPoint.Data.Response> Convert(List<Talrelia.Data.VoteResponse> voteResponses)
        {
            List<ViewPoint.Data.Response> responses = new List<ViewPoint.Data.Response>();
            foreach (Talrelia.Data.VoteResponse response in voteResponses)
            {
                ViewPoint.Data.Response r = Convert(response);
                // Null results are skipped, so the output can be shorter than the input.
                if (r != null)
                {
                    responses.Add(r);
                }
            }
            return responses;
        }

        #endregion
    }
}
