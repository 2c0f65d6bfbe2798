/*
 * Connects the application's question model to the live voting services for multiple choice,
 * numeric and text votes. PrepareVote converts a question and submits it to the matching service,
 * keeping the returned question id. RequestOpenVote then starts the vote on a background task. The
 * services report back through event-aggregator events, which this class filters by action id and
 * raises again as its own events. The current action is captured only when a started action's
 * question id matches the last prepared one. Responses build up in a dictionary keyed per voter,
 * and poll-round and service-status fields are updated by their own callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.ViewPoint.Utilities;
using Talrelia.Services;
using APIInterfaces;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface.DataConverters;
using Talrelia.Diagnostics;
using Talrelia.Modules;
using Question = Talrelia.ViewPoint.Data.Question;
using ValueQuestion = Talrelia.ViewPoint.Data.ValueQuestion;

namespace Talrelia.ViewPoint.DataServiceInterface
{
	public class LiveServiceDataAdapter : IServiceDataAdapter
	{	

		#region Delegates
		public delegate void VoteOpenedHandler();
		public delegate void VoteClosedHandler(List<Response> resp);
		public delegate void VoteCancelledHandler();
		public delegate void VoteFailedHandler(string failedString);
		public delegate void VoteResponseReceivedHandler(List<Response> resp);
        public delegate void ServiceStatusChangedHandler();
		#endregion Delegates

		#region Local variables
		IAgendaService _agendaService;
		IAudienceDisplayService _audienceDisplayService;

		IMultipleChoiceVoteActionService _multiChoiceVotingService;
		INumericVoteActionService		 _numericVotingService;
        ITextVoteActionService           _textVoteService;
		
		IEventAggregator _eventAggregator;
		/// <summary>
		/// Keyed by the smartcard UID as a string when it is above zero, otherwise by the response
		/// UID, so a later response from the same key replaces the earlier one. It is cleared on
		/// each open request and on a matching cancel.
		/// </summary>
		Dictionary<string, Response>			_responses = new Dictionary<string, Response>();
		MultipleChoiceQuestion					_viewpointMultipleChoiceQuestion;
		ValueQuestion							_viewpointValueQuestion;
        TextVoteQuestion                        _viewpointTextVoteQuestion;

		/// <summary>
		/// Converted copies of the prepared questions. Their QuestionId comes from the service's
		/// SubmitQuestion, and the matching RequestOpen method reads it. If nothing of that type
		/// was prepared, the field is null, and the resulting NullReferenceException is caught and
		/// logged by RequestOpenVote.
		/// </summary>
		Talrelia.Data.ChoiceQuestion					_entityFwkChoiceQuestion;
		Talrelia.Data.ValueQuestion					_entityFwkValueQuestion;
		Talrelia.Data.TextQuestion					_entityFwkTextQuestion;

		/// <summary>
		/// Assigned only in QuestionVoteStarted and not reset on stop or cancel, so a late callback
		/// that carries the same action id is still accepted.
		/// </summary>
		Talrelia.Data.VoteAction						_currentAction;
		/// <summary>
		/// Shared by all three vote types: it holds the id of whichever question was prepared last,
		/// whatever its type.
		/// </summary>
		int _currentQuestionId;
		ServiceStatusMonitor _serviceStatusMonitor;
        ServiceStatus.ServiceStatusEnum _currentOverallServiceStatus = ServiceStatus.ServiceStatusEnum.OK;
        //if known, the current poll round.  only used when starting a MC vote
        int? _currentPollRoundId;
        Talrelia.Data.People _people = new Talrelia.Data.People();
        private ISessionManagerService _sessionManagerService;
		
	#endregion Local variables

		#region Events and properties
		/// <summary>
		/// Builds a new list from the dictionary values on each get. The list is a copy, but the
		/// Response objects in it are the stored ones.
		/// </summary>
		public List<Response> Responses
		{
			get
			{
				return _responses.Select(r => r.Value).ToList();
			}
		}

		/// <summary>
		/// This property and the two after it are overwritten whenever the status monitor reports a
		/// change.
		/// </summary>
		public uint NumKnownHandsets
		{
			get;
			set;

		}
		public uint NumAccessPoints
		{
			get;
			set;
		}

		public ServiceStatus.ServiceStatusEnum CurrentOverallServiceStatus
        {
            get { return _currentOverallServiceStatus; }
            set { _currentOverallServiceStatus = value; }
        }

		
		#region IServiceDataAdapter
		public event VoteOpenedHandler VoteOpened;
		public event VoteClosedHandler VoteClosed;
		public event VoteCancelledHandler VoteCancelled;
		public event VoteFailedHandler VoteFailed;
		public event VoteResponseReceivedHandler VoteResponseReceived;

        public event ServiceStatusChangedHandler ServiceStatusChanged;
		#endregion
		#endregion Events and properties

        /// <summary>
        /// Stores the services and subscribes to the event-aggregator events. The cancelled,
        /// started and stopped events of all three vote types go to the same three handlers, which
        /// tell votes apart only by action id or question id.
        /// </summary>
        public LiveServiceDataAdapter(IUnityContainer container,
			IEventAggregator eventAggregator,
			IAudienceDisplayService audienceDisplayService,
			IMultipleChoiceVoteActionService multiChoiceVotingService,
			INumericVoteActionService			numericVotingService,
			IAgendaService agendaService,
            ISessionManagerService sessionManagerService,
            ITextVoteActionService textVoteActionService)
		{
			_eventAggregator = eventAggregator;

			_audienceDisplayService = audienceDisplayService;

			_multiChoiceVotingService = multiChoiceVotingService;
			_numericVotingService =	 numericVotingService;
            _textVoteService = textVoteActionService;

			_agendaService = agendaService;
            _sessionManagerService = sessionManagerService;

			//subscribe to events for Localized numeric voting
			_eventAggregator.GetEvent<Talrelia.Modules.NumericVoteCancelledEvent>().Subscribe(QuestionVoteCancelled);
			_eventAggregator.GetEvent<Talrelia.Modules.NumericVoteStartedEvent>().Subscribe(QuestionVoteStarted);
			_eventAggregator.GetEvent<Talrelia.Modules.NumericVoteStoppedEvent>().Subscribe(QuestionVoteStopped);
			_eventAggregator.GetEvent<Talrelia.Modules.NumericVoteFailedEvent>().Subscribe(NumericVoteFailed);
			_eventAggregator.GetEvent<Talrelia.Modules.NumericVoteResponseReceivedEvent>().Subscribe(NumericVoteResponsesReceived);

			//subscribe to events for Localized multiple choice voting
			_eventAggregator.GetEvent<Talrelia.Modules.MultipleChoiceVoteCancelledEvent>().Subscribe(QuestionVoteCancelled);
			_eventAggregator.GetEvent<Talrelia.Modules.MultipleChoiceVoteStartedEvent>().Subscribe(QuestionVoteStarted);
			_eventAggregator.GetEvent<Talrelia.Modules.MultipleChoiceVoteStoppedEvent>().Subscribe(QuestionVoteStopped);
			_eventAggregator.GetEvent<Talrelia.Modules.MultipleChoiceVoteFailedEvent>().Subscribe(MultipleChoiceVoteFailed);
			_eventAggregator.GetEvent<Talrelia.Modules.MultipleChoiceVoteResponseReceivedEvent>().Subscribe(MultipleChoiceVoteResponsesReceived);

            _eventAggregator.GetEvent<Talrelia.Modules.TextVoteCancelledEvent>().Subscribe(QuestionVoteCancelled);
            _eventAggregator.GetEvent<Talrelia.Modules.TextVoteStartedEvent>().Subscribe(QuestionVoteStarted);
            _eventAggregator.GetEvent<Talrelia.Modules.TextVoteStoppedEvent>().Subscribe(QuestionVoteStopped);
            _eventAggregator.GetEvent<Talrelia.Modules.TextVoteFailedEvent>().Subscribe(TextVoteFailed);
            _eventAggregator.GetEvent<Talrelia.Modules.TextVoteResponseReceivedEvent>().Subscribe(TextVoteResponseReceived);

            //subscribe to events for poll rounds
			_eventAggregator.GetEvent<Talrelia.Modules.PollRoundStartedEvent>().Subscribe(PollRoundStarted);
			
            //subscribe to event for service status
			_serviceStatusMonitor = container.Resolve<ServiceStatusMonitor>();
			// The monitor is resolved from the container rather than injected; its change event
			// updates the status properties below.
			_serviceStatusMonitor.ServiceStatusChangedEvent += ServiceStatusMonitor_ServiceStatusChanged;
		}



		#region Question handling (questions are prepared, then voting is opened for a question, then closed for the same question)
		/// <summary>
		/// Casts to the concrete question type. A question whose QuestionType does not match its
		/// runtime type throws InvalidCastException, which is logged here and not rethrown. Unknown
		/// types leave the previously prepared state untouched.
		/// </summary>
		public void PrepareVote(Question question)
		{
			try
			{
				//cache the question in the voting service 
				switch (question.QuestionType)
				{
					case Question.Types.Choice:
						PrepareMultipleChoiceVote((MultipleChoiceQuestion)question);
						break;

					case Question.Types.Value:
						PrepareNumericVote((Data.ValueQuestion) question);
						break;

					case Question.Types.Text:
						PrepareTextVote((TextVoteQuestion) question);
						break;


					default:
						//never mind
						break;
				}

			}
			catch (Exception ex)
			{
				Tools.LogException(ex, "LiveServiceAdaptor.PrepareVote");
			}
		}

		
		/// <summary>
		/// Marks the question as live before dispatching, even for types with no case below.
		/// Exceptions in the synchronous part are only logged; failures inside the background start
		/// are reported through VoteFailed instead.
		/// </summary>
		public void RequestOpenVote(Question question, OptionalIdentityType authentication)
		{
			try
			{
				question.Source = ViewPointObject.DataSource.Live;

				switch (question.QuestionType)
				{
					case Question.Types.Choice:
						RequestOpenMultipleChoiceVote(authentication);
						break;

					case Question.Types.Value:
						RequestOpenNumericVote(authentication);
						break;

					case Question.Types.Text:
						RequestOpenTextVote(authentication);
						break;

				}
			}
			catch (Exception ex)
			{
				Tools.LogException(ex, "LiveServiceAdaptor.RequestOpenVote");
			}
		}

		/// <summary>
		/// Only asks the service to stop. VoteClosed is raised later, by QuestionVoteStopped, when
		/// the service's stopped event arrives with the current action id.
		/// </summary>
		public void RequestStopVote(Data.Question question)
		{
			try
			{
				//close the vote
				switch (question.QuestionType)
				{
					case Question.Types.Choice:
						_multiChoiceVotingService.StopMultipleChoiceVote();
						break;

					case Question.Types.Value:
						_numericVotingService.StopNumericVote();
						break;
                    case Question.Types.Text:
                        _textVoteService.StopTextVote();
                        break;
				}
			}
			catch (Exception ex)
			{
				Tools.LogException(ex, "LiveServiceAdaptor.RequestStopVote");
			}
		}

		/// <summary>
		/// Like stopping, this only sends the request; responses are cleared and VoteCancelled
		/// raised when the matching cancelled event comes back.
		/// </summary>
		public void RequestCancelVote(Question question)
		{

			try
			{
				switch (question.QuestionType)
				{
					case Question.Types.Choice:
						_multiChoiceVotingService.CancelMultipleChoiceVote();
						break;

					case Question.Types.Value:
						_numericVotingService.CancelNumericVote();
						break;

					case Question.Types.Text:
						_textVoteService.CancelTextVote();
						break;


					default:
						//never mind
						break;

				}
			}
			catch (Exception ex)
			{
				Tools.LogException(ex, "LiveServiceAdaptor.RequestCancelVote");
			}
		}
		#endregion Question handling


		#region MC voting
		void PrepareMultipleChoiceVote(MultipleChoiceQuestion question)
		{
			_viewpointMultipleChoiceQuestion = question;
            // The converted question receives the service-assigned id, and _currentQuestionId
            // records it so QuestionVoteStarted can recognise the action the service starts for
            // it.
            _entityFwkChoiceQuestion = (Talrelia.Data.ChoiceQuestion)DataConverter.Convert(_viewpointMultipleChoiceQuestion);
			_entityFwkChoiceQuestion.QuestionId = _multiChoiceVotingService.SubmitQuestion(_entityFwkChoiceQuestion);
			_currentQuestionId = _entityFwkChoiceQuestion.QuestionId;
		}

		void RequestOpenMultipleChoiceVote(OptionalIdentityType authentication)
		{
			// Responses are cleared before the id check, so a question with a non-positive id ends
			// with an empty set, no vote started and no event raised.
			_responses.Clear();
			if (_entityFwkChoiceQuestion.QuestionId > 0)
			{
                Dictionary<string, MultiChoiceDeviceOptionFlags> deviceSpecificOverrides = new Dictionary<string, MultiChoiceDeviceOptionFlags>();
                // For example, with both preferences off the flags become SuppressChoiceText |
                // SuppressCaptionText; with both on they stay 0. Either way they are stored under
                // the "Connectors" key.
                MultiChoiceDeviceOptionFlags flags = 0;
                if (!PreferenceOptions.Instance.AllowChoiceTextOnConnectors)
                {
                    flags |= MultiChoiceDeviceOptionFlags.SuppressChoiceText;
                }
                if (!PreferenceOptions.Instance.AllowQuestionTextOnConnectors)
                {
                    flags |= MultiChoiceDeviceOptionFlags.SuppressCaptionText;
                }
                deviceSpecificOverrides.Add("Connectors", flags);

                //Call to the underlying service may take a while, do it asynchronously
				Task openMcVoteTask = Task.Factory.StartNew(delegate
				{
					try
					{
						// Caps the text at 200 characters: a 250-character name is cut to its
						// first 200, and a shorter one is passed whole. The field is read when the
						// task runs, so a PrepareVote in between would change which question is
						// started.
						string questionString = _entityFwkChoiceQuestion.Name.Substring(0, Math.Min(_entityFwkChoiceQuestion.Name.Length, 200));
						_multiChoiceVotingService.StartMultipleChoiceVote(questionString, _entityFwkChoiceQuestion.QuestionId, _currentPollRoundId, authentication, deviceSpecificOverrides);
					}
					catch (Exception ex)
					{
						Tools.LogException(ex, "LiveServiceAdaptor.RequestOpenMultipleChoiceVote");
						VoteFailedHandler handler = VoteFailed;
						if (handler != null)
						{
							handler(Properties.Resources.FailedToOpenVote);
						}
					}
				}
				);
			}
		}

		/// <summary>
		/// Exceptions from the display service are logged and swallowed; this method and
		/// CloseModalDisplay both do this.
		/// </summary>
		public void DisplayScores(List<APIInterfaces.Display.ScoreInformation> scores)
		{
			try
			{
				_audienceDisplayService.DisplayScores(scores);
			}
			catch (Exception ex)
			{
				Tools.LogException(ex, "DisplayScores - no audience display service");
			}
		}

		public void CloseModalDisplay()
		{
			try
			{
				_audienceDisplayService.CloseModalDisplay();
			}
			catch (Exception ex)
			{
				Tools.LogException(ex, "CloseModalDisplay- no audience display service");
			}
		}

		private void ServiceStatusMonitor_ServiceStatusChanged(ServiceStatus overallStatus)
		{
			// A missing device count is reported as 0 before the cast to uint.
			NumKnownHandsets = (uint)(overallStatus.NumInUseDevices.HasValue ? overallStatus.NumInUseDevices.Value : 0);
			NumAccessPoints = overallStatus.NumAPs;
			CurrentOverallServiceStatus = overallStatus.OverallStatus;

            // All three properties are updated before subscribers are told, so handlers read the
            // new values.
            if (ServiceStatusChanged != null)
            {
                ServiceStatusChanged();
            }
		}
		#endregion MC voting



		#region numeric voting

		void PrepareNumericVote(ValueQuestion question)
		{
			_viewpointValueQuestion = question;
            _entityFwkValueQuestion = (Talrelia.Data.ValueQuestion)DataConverter.Convert(_viewpointValueQuestion);
			_entityFwkValueQuestion.QuestionId = _numericVotingService.SubmitQuestion(_entityFwkValueQuestion);
			_currentQuestionId = _entityFwkValueQuestion.QuestionId;
		}

		void RequestOpenNumericVote(OptionalIdentityType authentication)
		{
			_responses.Clear();
			// Same order as the multiple choice path: responses are cleared first, and nothing
			// starts unless the submitted id is positive.
			if (_entityFwkValueQuestion.QuestionId > 0)
			{
                Dictionary<string, NumericVoteDeviceOptionFlags> deviceSpecificOverrides = new Dictionary<string, NumericVoteDeviceOptionFlags>();
                // Numeric votes have no choice-text flag, so only the caption preference applies
                // here.
                NumericVoteDeviceOptionFlags flags = 0;
                if (!PreferenceOptions.Instance.AllowQuestionTextOnConnectors)
                {
                    flags |= NumericVoteDeviceOptionFlags.SuppressCaptionText;
                }
                deviceSpecificOverrides.Add("Connectors", flags);

                //Call to the underlying service may take a while, do it asynchronously
				Task openNvTask = Task.Factory.StartNew(delegate
				{
					try
					{
						// Same 200-character cap and worker-thread failure reporting as the
						// multiple choice start.
						string questionString = _entityFwkValueQuestion.Name.Substring(0, Math.Min(_entityFwkValueQuestion.Name.Length, 200));
						_numericVotingService.StartNumericVote(questionString, _entityFwkValueQuestion.QuestionId, _currentPollRoundId, authentication, deviceSpecificOverrides);
					}
					catch (Exception ex)
					{
						Tools.LogException(ex, "LiveServiceAdaptor.RequestOpenNumericVote");
						VoteFailedHandler handler = VoteFailed;
						if (handler != null)
						{
							handler(Properties.Resources.FailedToOpenVote);
						}
					}
				}
				);
			}
		}

		#endregion


		#region Text voting
        void PrepareTextVote(TextVoteQuestion question)
        {
            _viewpointTextVoteQuestion = question;
            _entityFwkTextQuestion = (Talrelia.Data.TextQuestion)DataConverter.Convert(_viewpointTextVoteQuestion);
            _entityFwkTextQuestion.QuestionId = _textVoteService.SubmitQuestion(_entityFwkTextQuestion);
            _currentQuestionId = _entityFwkTextQuestion.QuestionId;
        }

        void RequestOpenTextVote(OptionalIdentityType authentication)
        {
            _responses.Clear();
            // Same guard as the other types: responses are cleared, then the start happens only
            // for a positive question id.
            if (_entityFwkTextQuestion.QuestionId > 0)
            {
                Dictionary<string, TextVoteDeviceOptionFlags> deviceSpecificOverrides = new Dictionary<string, TextVoteDeviceOptionFlags>();
                TextVoteDeviceOptionFlags flags = 0;
                if (!PreferenceOptions.Instance.AllowQuestionTextOnConnectors)
                {
                    flags |= TextVoteDeviceOptionFlags.SuppressCaptionText;
                }
                deviceSpecificOverrides.Add("Connectors", flags);

                //Call to the underlying service may take a while, do it asynchronously
                Task openTextVote = Task.Factory.StartNew(delegate
                {
                    try
                    {
                        string questionString = _entityFwkTextQuestion.Name.Substring(0, Math.Min(_entityFwkTextQuestion.Name.Length, 200));
                        // The truncated name is passed as both text arguments, and no question id
                        // or poll round is given.
                        _textVoteService.StartTextVote(questionString, questionString, authentication, deviceSpecificOverrides);
                    }
                    catch (Exception ex)
                    {
                        Tools.LogException(ex, "LiveServiceAdaptor.RequestOpenTextVote");
                        VoteFailedHandler handler = VoteFailed;
                        if (handler != null)
                        {
                            handler(Properties.Resources.FailedToOpenVote);
                        }
                    }
                }
                );
            }
        }

		#endregion




		#region Handle events from subscriptions




		#region MC Event Handlers
		/// <summary>
		/// Empty handler; nothing is done with the name.
		/// </summary>
		public void MultipleChoiceVoteActionNameUpdated(string voteActionName)
		{ }


		//multi choice responses
		public void MultipleChoiceVoteResponsesReceived(MultipleChoiceVoteResponseReceivedPayload p)
		{
			if (p != null)
			{
				// Batches for any other action, or when no action has started, are dropped.
				if (_currentAction != null && _currentAction.ActionId == p.ActionID)
				{
					List<Response> responses = DataConverter.Convert(p.Responses);

                    foreach (Response r in responses)
                    {
                        // An empty or null value is marked invalid but is still stored and
                        // reported.
                        r.Valid = !string.IsNullOrEmpty(r.Value);
                    }

                    // Stored first so Responses already includes the batch. Subscribers then
                    // receive only this batch, while VoteClosed later receives the full set.
                    AddResponses(responses);
					if (VoteResponseReceived != null)
					{
						VoteResponseReceived(responses);
					}
				}
			}
		}

		public void MultipleChoiceVoteFailed(MultipleChoiceVoteFailedEventPayload p)
		{
			// A failure with action id 0 is reported whatever the current action is. Any other id
			// must match the current action.
			if (p.ActionId == 0 || IsOneOfMine(p.ActionId))
			{
				if (VoteFailed != null)
				{
					// Only an unlicensed failure gets its own message; every other reason is
					// reported as a failure to open.
					if (p.Reason == MultipleChoiceVoteFailedReason.Unlicensed) //licence issue
					{
						VoteFailed(Properties.Resources.NotLicensed);
					}
					else //any other reason
					{
						VoteFailed(Properties.Resources.FailedToOpenVote);
					}
				}
			}

		}
		#endregion MC handlers
		#region Text-vote handlers
        /// <summary>
        /// The text failure carries only an id, so it always reports the generic failure message.
        /// </summary>
        public void TextVoteFailed(int actionId)
        {
            if (actionId == 0 || IsOneOfMine(actionId))
            {
                if (VoteFailed != null)
                {
                    VoteFailed(Properties.Resources.FailedToOpenVote);
                }
            }
        }

        private void TextVoteResponseReceived(TextVoteResponseReceivedPayload p)
        {
            // Same filtering, validity rule and storage as the multiple choice response handler.
            if (p != null)
            {
                if (_currentAction != null && _currentAction.ActionId == p.ActionID)
                {
                    List<Response> responses = DataConverter.Convert(p.Responses);

                    foreach (Response r in responses)
                    {
                        r.Valid = !string.IsNullOrEmpty(r.Value);
                    }

                    AddResponses(responses);

                    if (VoteResponseReceived != null)
                    {
                        VoteResponseReceived(responses);
                    }
                }
            }
        }

        #endregion Text-vote handlers


		#region NV handlers
		public void NumericVoteActionNameUpdated(string voteActionName)
		{ }

		//numeric responses
		public void NumericVoteResponsesReceived(NumericVoteResponseReceivedPayload p)
		{
			if (p != null)
			{
				if (IsOneOfMine(p.ActionID))
				{
					List<Response> responses = DataConverter.Convert(p.Responses);

                    foreach (Response r in responses)
                    {
                        // Only the value "-1" is invalid here; any other value, empty included,
                        // counts as valid.
                        r.Valid = r.Value != "-1";
                    }

					AddResponses(responses);

					if (VoteResponseReceived != null)
					{
						VoteResponseReceived(responses);
					}
				}
			}
		}

		public void NumericVoteFailed(NumericVoteFailedEventPayload p)
		{
			if (p.ActionId == 0 || IsOneOfMine(p.ActionId))
			{
				if (VoteFailed != null)
				{
					if (p.Reason == NumericVoteFailedReason.Unlicensed) //licence issue
					{
						VoteFailed(Properties.Resources.NotLicensed);
					}
					else //any other reason
					{
						VoteFailed(Properties.Resources.FailedToOpenVote);
					}
				}
			}
		}
		#endregion NV handlers

		//common handlers - for MC, NV and text
		public void QuestionVoteCancelled(int actionId)
		{
			// Responses are dropped only for the current action's cancel; a cancel for another
			// action changes nothing.
			if (IsOneOfMine(actionId))
			{
				_responses.Clear();
				if (VoteCancelled != null)
				{
					VoteCancelled();
				}
			}
		}
        /// <summary>
        /// If the payload vote action question ID
        ///  matches the local question ID, the vote is opened; otherwise, ignored.
        /// </summary>
        /// <param name="action"></param>
		public void QuestionVoteStarted(Talrelia.Data.VoteAction action)
		{
			//if the incoming payload has the same question ID as the local, then we can force open

			if (action != null && action.Question != null)
			{
                // The match uses the question id because the action id is unknown until the
                // service starts the action. This is the only place _currentAction is set, so
                // every later callback depends on this match.
                if (_currentQuestionId == action.Question.QuestionId)
                {
                    _currentAction = action; //need to test from later callbacks

                    if (VoteOpened != null)
                    {
                        Log.Info("LiveServiceDataAdapter.QuestionVoteStarted VoteOpened != null");
                        VoteOpened();
                    }
                }
			}
		}

		/// <summary>
		/// VoteClosed receives a fresh list of all responses gathered for the action; the
		/// dictionary itself is not cleared here.
		/// </summary>
		public void QuestionVoteStopped(int actionId)
		{
			if (IsOneOfMine(actionId))
			{
				if (VoteClosed != null)
				{
					VoteClosed(Responses);
				}
			}
		}
		#endregion Handle events from subscriptions


		#region Internal (private) methods
        private void AddResponses(List<Response> voteResponses)
        {
            foreach (Response r in voteResponses)
            {
                // For example, SmartcardUID 42 stores under "42", while SmartcardUID 0 falls back
                // to the UID. A null UID at that point makes the dictionary indexer throw
                // ArgumentNullException.
                if (r.SmartcardUID > 0)
                {
                    _responses[r.SmartcardUID.ToString()] = r;
                }
                else
                {
                    _responses[r.UID] = r;
                }
            }
        }
		/// <summary>
		/// Checks id and see if it is the action that is started by this service.
		/// </summary>
		/// <param name="actionId"></param>
		/// <returns></returns>
		bool IsOneOfMine(int actionId)
		{
			// False whenever no vote has been started, so all id-filtered handlers ignore events
			// until QuestionVoteStarted has matched an action.
			return (_currentAction != null && _currentAction.ActionId == actionId);
		}
		#endregion Internal methods
		#region Poll rounds
		public void OpenPollRound()
		{
			// The round id is not known here; it arrives later through PollRoundStarted.
			_agendaService.StartPollRound();
		}
		public void ClosePollRound()
		{
			// The service is asked to stop the round only if its id was received; the id is
			// cleared either way, so later vote starts pass no round.
			if (_currentPollRoundId.HasValue)
			{
				_agendaService.StopPollRound(_currentPollRoundId.Value);
			}
            _currentPollRoundId = null;
		}

        public void PollRoundStarted(int pollRoundId)
		{
			_currentPollRoundId = pollRoundId;
		}

        public List<Talrelia.Data.VoteResponse> GetPersonVoteResponses()
        {
            // Passes straight through to the session manager, with no filtering by the current
            // action.
            return _sessionManagerService.GetPersonVoteResponses();
        }
		#endregion Poll rounds

	}
}
