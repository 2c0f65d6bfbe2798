/*
 * Backs one editable row of the person editor grid: a labelled field whose value is read and
 * written through delegates supplied by the caller. The indexer validates the row, choosing its
 * rule by comparing the row's Name with resource strings. Smartcard, username and password rows
 * ask the person's active identity object to validate itself. Name rows check each other, and any
 * other row is checked against the registration action of the same name. Setting Value raises
 * change notices for this row and every linked row, so bindings on those rows re-read Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Talrelia.MVVM;
using Talrelia.Data;
using Talrelia.Modules.PersonRegistrationModule.Properties;

namespace Talrelia.Modules.PersonRegistrationModule
{
	public class PersonEditorRowViewModel : MVVM.ViewModelBase, IDataErrorInfo
	{
		/// <summary>
		/// The row holds no copy of the value. getFunc and setFunc read and write the underlying
		/// field directly, so several rows built over the same person share that person's state.
		/// </summary>
		public PersonEditorRowViewModel(string name, int maxLength, Func<string> getFunc, Action<string> setFunc, IPersonRegistration dataService, Person person)
		{
			this.MaxLength = maxLength;
			this.Name = name;
			this.getValue = getFunc;
			this.setValue = setFunc;
			_dataService = dataService;
			_person = person;
		}
		Func<string> getValue;
		Action<string> setValue;
		IPersonRegistration _dataService;
		Person _person;

		public string Name { get; private set; }

		public string Value
		{
			get
			{
				return getValue();
			}
			set
			{
				// Writes through the caller's delegate first, then notifies. By then the getter
				// already returns the new value to anything that re-reads it.
				this.setValue(value);
				this.DoPropertyChanged();
			}
		}

		public int MaxLength { get; private set; }

		public bool IsSelected { get; set; }

		public string Watermark { get; set; }

		public bool NumericOnly { get; set; }


		List<PersonEditorRowViewModel> _linkedViewModels = new List<PersonEditorRowViewModel>();
		public List<PersonEditorRowViewModel> LinkedViewModels { get { return _linkedViewModels; } }

		#region IDataErrorInfo Members

		public string Error { get; set; }

		/// <summary>
		/// columnName is ignored. The rule is picked by this row's Name, and the first matching
		/// branch returns, so a null result means the row is valid.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				// The smartcard check runs only when the row has text and a person is attached.
				// The message comes from the identity's own validation of SmartcardUid, not from
				// the row's text.
				if (this.Name == Properties.Resources.SmartCard)
				{
					//Validate the SmartcardUid using the referenced person's active SmartcardIdentity object
					if ((!string.IsNullOrEmpty(this.Value)) && (_person != null))
					{
						SmartcardIdentity smartcard = (SmartcardIdentity)_person.GetActiveIdentity(typeof(SmartcardIdentity));
						if (smartcard != null)
						{
							smartcard.ActivateValidation();
							if (!smartcard.Validate())
							{
								return smartcard.ErrorList["SmartcardUid"].Message;
							}
						}
					}
					return null;
				}
				else if (this.Name == Properties.Resources.Handset)
				{
					// Blank is allowed. "abc" or a number too large for int fails TryParse and
					// gives HandsetIndexInvalid, "-1" gives HandsetIndexOutOfRange, and "3" is
					// valid.
					if (!string.IsNullOrEmpty(this.Value))
					{
						int handsetIndex = 0;
						if (int.TryParse(this.Value, out handsetIndex))
						{
							if (handsetIndex<0)
							{
								return String.Format(Resources.HandsetIndexOutOfRange, this.Value);
							}
						}
						else
						{
							return String.Format(Resources.HandsetIndexInvalid, this.Value);
						}
					}
					return null;
				}
				else if (this.Name == Properties.Resources.UserName)
				{
					//Validate the username using the referenced person's active UsernamePasswordIdentity object
					if (_person != null)
					{
						UsernamePasswordIdentity u = (UsernamePasswordIdentity)_person.GetActiveIdentity(typeof(UsernamePasswordIdentity));
						if (u != null)
						{
							u.ActivateValidation();
							if (!u.Validate())
							{
								//Only return validation failure on Username as a priority
								if (u.ErrorList.ContainsKey("Username"))
								{
									return u.ErrorList["Username"].Message;
								}
							}
						}
					}
					return null;
				}
				else if (this.Name == Properties.Resources.Password)
				{
					//Validate the password using the referenced person's active UsernamePasswordIdentity object
					if (_person != null)
					{
						UsernamePasswordIdentity u = (UsernamePasswordIdentity)_person.GetActiveIdentity(typeof(UsernamePasswordIdentity));
						if (u != null)
						{
							u.ActivateValidation();
							if (!u.Validate())
							{
								//Only return validation failure on Password
								if (u.ErrorList.ContainsKey("Password"))
								{
									return u.ErrorList["Password"].Message;
								}
							}
						}
					}
					return null;
				}
				else if (this.Name == Properties.Resources.FirstName)
				{
					// Fails only when both names are blank. For example, an empty first name with
					// last name "Smith" passes. A name row with no person attached never fails.
					if (string.IsNullOrEmpty(Value) && _person != null && string.IsNullOrEmpty(_person.LastName))
					{
						return Properties.Resources.FirstNameAndLastNameCannotBeBlank;
					}
					return null;
				}
				else if (this.Name == Properties.Resources.LastName)
				{
					if (string.IsNullOrEmpty(Value) && _person != null && string.IsNullOrEmpty(_person.FirstName))
					{
						return Properties.Resources.FirstNameAndLastNameCannotBeBlank;
					}
					return null;
				}
				else
				{
					//Get the attribute with the name matching this row, if there is one
					RegistrationAction attribute = _dataService.GetRegistrationActions().Where(a => a.Name == this.Name).FirstOrDefault();
					if (attribute != null)
					{
						if (attribute.IsRequired && string.IsNullOrEmpty(Value))
						{
							return String.Format(Resources.FieldCannotBeBlank, this.Name);
						}
						else
						{
							// Optional fields that are left blank skip the question check.
							// Non-blank text is run through the question, and the action's Error
							// text is returned when the question is invalid.
							if (!string.IsNullOrEmpty(this.Value))
							{
								//Validate against any associated question
								attribute.Question.ActivateValidation();
								attribute.Question.Validate(this.Value);
								if (!attribute.Question.IsValid)
								{
									return attribute.Error;
								}
							}
						}
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Raises Value on this row and then on each linked row, so rows whose validation depends
		/// on this one, such as first and last name, can be refreshed together.
		/// </summary>
		public void DoPropertyChanged()
		{
			//Notify for property changed for other rows in this grid that have a linked viewmodel
			OnPropertyChanged("Value"); // base property changed.
			if (this.LinkedViewModels != null)
			{
				foreach (PersonEditorRowViewModel linkedViewModel in this.LinkedViewModels)
				{
					linkedViewModel.OnPropertyChanged("Value"); // linked property changed.
				}
			}
		}
		#endregion
	}
}
