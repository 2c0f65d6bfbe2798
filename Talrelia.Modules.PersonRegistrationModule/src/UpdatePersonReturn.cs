/*
 * Carries the result of a person update: a transaction id, plus per-person errors that each hold a
 * result code and parameters.
 */
using System.Collections.Generic;
using Talrelia.Data;

namespace Talrelia.Modules.PersonRegistrationModule
{
	public class UpdatePersonReturn
	{
		public int TransactionId { get; set; }

		public List<UpdatePersonError> Errors { get; set; }
	}

	public class UpdatePersonError
	{
		public enum ResultCode
		{
			IdentityInvalid,
			IdentityAlreadyIssued,
			FieldValidationError
		}

		public Person PersonInError { get; set; }
		public ResultCode Result { get; set; }
		public List<object> ResultParams { get; set; }
	}
}
