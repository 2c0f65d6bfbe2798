/*
 * Simulates a response service without hardware by generating random responses for each access
 * point and handset. Opening a vote raises VoteOpened, then a background task waits briefly and
 * raises VoteResponseReceived at even intervals with a snapshot of every response so far. Stopping
 * raises VoteClosed with the final snapshot, and cancelling clears the responses and raises
 * VoteCancelled. A lock on the response dictionary guards all access from both threads, and a
 * generation counter stops a task left over from an earlier vote from adding responses to a newer
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelia.ViewPoint.Data;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;

namespace Talrelia.ViewPoint.DataServiceInterface
{
    public class SimulatedServiceDataAdapter : IServiceDataAdapter
    {
        int _pauseTimeBeforeVoteMS = 100;
        int _votingPeriodMS = 5000;

        bool _runningVote;
        /// <summary>
        /// Bumped under the lock each time a vote opens; each background task keeps the value it
        /// started with and stops once the two differ.
        /// </summary>
        volatile int _voteGeneration;
        /// <summary>
        /// Keyed by simulated keypad number, so a second response from the same keypad replaces
        /// that entry's value.
        /// </summary>
        Dictionary<int, Response> _responses = new Dictionary<int,Response>();

        int _timeBetweenResponsesMS = 100;
        uint _numberKnownHandsets = (uint)PreferenceOptions.Instance.NumberSimulatedHandsets;
        uint _numberAccessPoints = 1;
        ServiceStatus.ServiceStatusEnum _currentOverallServiceStatus = ServiceStatus.ServiceStatusEnum.OK;

        DateTime _startTime = DateTime.Now;

        #region IServiceDataAdapter Members

        public List<Response> Responses
        {
            // Copies the values inside the lock, so the caller gets a list that later responses do
            // not change.
            get { lock (_responses) { return _responses.Values.ToList(); } }
        }

        public uint NumKnownHandsets
        {
            get
            {
                return _numberKnownHandsets;
            }
            set
            {
                _numberKnownHandsets = value;
            }
        }

        public uint NumAccessPoints
        {
            get
            {
                return _numberAccessPoints;
            }
            set
            {
                _numberAccessPoints = value;
            }
        }

        public ServiceStatus.ServiceStatusEnum CurrentOverallServiceStatus
        {
            get
            {
                return _currentOverallServiceStatus;
            }
            set
            {
                _currentOverallServiceStatus = value;
            }
        }

        Question _question;

        public void RequestCancelVote(Question question)
        {
            // Clearing this flag ends the generator loop at its next check, before it raises any
            // further responses.
            _runningVote = false;
            lock (_responses)
            {
                _responses.Clear();
            }
            if (VoteCancelled != null)
            {
                VoteCancelled();
            }
        }
        public void PrepareVote(Question question)
        {
        }

        public void RequestOpenVote(Question question, APIInterfaces.OptionalIdentityType authentication)
        {
            // The question is marked as a local source before the generator reads it to build
            // responses.
            question.Source = Talrelia.ViewPoint.Data.ViewPointObject.DataSource.Local;
            _question = question;
            StartResponseGenerator();
        }

        public void RequestStopVote(Question question)
        {
            // Stops the generator the same way as cancelling, but keeps the responses and reports
            // them through VoteClosed.
            _runningVote = false;
            RaiseVoteStopped();
        }

        public void DisplayScores(List<APIInterfaces.Display.ScoreInformation> scores)
        {

        }

        public void CloseModalDisplay()
        {
        }

        public event LiveServiceDataAdapter.VoteCancelledHandler VoteCancelled;

        public event LiveServiceDataAdapter.VoteClosedHandler VoteClosed;

        public event LiveServiceDataAdapter.VoteOpenedHandler VoteOpened;

        public event LiveServiceDataAdapter.VoteFailedHandler VoteFailed;

        public event LiveServiceDataAdapter.VoteResponseReceivedHandler VoteResponseReceived;

        public event LiveServiceDataAdapter.ServiceStatusChangedHandler ServiceStatusChanged;

        #endregion

        void StartResponseGenerator()
        {
            // Spreads the responses over the voting period after the opening pause: with 49
            // simulated handsets, (5000 - 100) / 49 = 100 ms between responses.
            _timeBetweenResponsesMS = (_votingPeriodMS - _pauseTimeBeforeVoteMS) / PreferenceOptions.Instance.NumberSimulatedHandsets;
            int generation;
            lock (_responses)
            {
                // Taking the new generation and clearing the old responses under one lock means
                // the old task's next check sees the change and stops.
                generation = ++_voteGeneration;
                _responses.Clear();
            }
            _runningVote = true;

            _startTime = DateTime.Now;
            
            //Notify start
            RaiseVoteStarted();

            // Responses are produced on a thread pool task, so VoteResponseReceived is raised off
            // the caller's thread.
            Task.Factory.StartNew(() =>
            {

                //wait to begin voting.
                Thread.Sleep(_pauseTimeBeforeVoteMS);

                //emulate responses arriving from each access point
                Random rand = new Random();
                // The counter runs across all access points, so with 2 access points and 3
                // handsets the keypads are numbered 0 to 5.
                int keypadCounter = 0;
                for (int access_point = 0; access_point < _numberAccessPoints; access_point++)
                {
                    for (int handset_index = 0; handset_index < _numberKnownHandsets && _runningVote && generation == _voteGeneration; handset_index++)
                    {
                        Thread.Sleep(_timeBetweenResponsesMS);
                        // Checked again after the sleep, because a stop, cancel or new vote may
                        // have happened while the task was waiting.
                        if (!_runningVote || generation != _voteGeneration)
                        {
                            break;
                        }
                        RaiseVoteResponseReceived(keypadCounter++, CreateResponse(rand));
                    }
                }
            });
        }

        void RaiseVoteStarted()
        {
            if (VoteOpened != null)
            {
                VoteOpened();
            }
        }

        void RaiseVoteResponseReceived(int keypad, string text)
        {
            List<Response> snapshot;
            lock (_responses)
            {
                if (_responses.ContainsKey(keypad))
                {
                    _responses[keypad].Value = text;
                }
                else
                {
                    // The delay is the time since the vote opened, in milliseconds: 250 ms gives
                    // 2,500,000 ticks / 10,000 = 250.
                    _responses.Add(keypad, new Response { UID = keypad.ToString(), Valid = true, TimeStamp = DateTime.Now, Value = text, Index = (uint)keypad, ResponseDelay = (int)((DateTime.Now.Subtract(_startTime)).Ticks / TimeSpan.TicksPerMillisecond) });
                }
                // The snapshot is taken inside the lock, but handlers run outside it, so a handler
                // can read Responses without waiting.
                snapshot = _responses.Values.ToList();
            }

            if (VoteResponseReceived != null)
            {
                VoteResponseReceived(snapshot);
            }
        }

        void RaiseVoteStopped()
        {
            if (VoteClosed != null)
            {
                List<Response> snapshot;
                lock (_responses)
                {
                    snapshot = _responses.Values.ToList();
                }
                VoteClosed(snapshot);
            }
        }

        string CreateResponse(Random rand)
        {
            string response = string.Empty;

            switch (_question.QuestionType)
            {
                case Question.Types.Choice:
                    MultipleChoiceQuestion multiplechoice = (MultipleChoiceQuestion)_question;
                    // Picks 1 to MaxNumResponses choices, each a random choice number from 1 to
                    // the choice count, joined with commas, e.g. "2,4"; the same choice can be
                    // picked twice.
                    int numResp = rand.Next(1, multiplechoice.MaxNumResponses + 1);
                    string[] resps = new string[numResp];
                    for (int responseCount = 0; responseCount < numResp; responseCount++)
                    {
                        resps[responseCount] = (rand.Next(1, multiplechoice.Choices.Count + 1)).ToString();
                    }
                    response = string.Join<string>(",", resps);break;

                case Question.Types.Value:
                    ValueQuestion valuequestion = (ValueQuestion)_question;                    
                    // The upper bound of Next is exclusive, so adding 1 makes the range's maximum
                    // value a possible response.
                    response = (rand.Next(valuequestion.DataRangeMinValue, valuequestion.DataRangeMaxValue + 1)).ToString(); break;
                case Question.Types.Text:
                    // Text responses are the resource text followed by a number from 1 to 10.
                    response = Properties.Resources.TextVoteResponse + " " + rand.Next(1, 11).ToString();break;
            }
            return response;
        }

        public void OpenPollRound()
        {
        }

        public void ClosePollRound()
        {
        }
    }
}
