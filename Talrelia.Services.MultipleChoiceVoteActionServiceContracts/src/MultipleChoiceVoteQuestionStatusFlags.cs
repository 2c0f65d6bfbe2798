/*
 * Serializable status flags for a multiple-choice vote question, where each member is its own bit
 * so statuses can combine.
 */
using System;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
	[Flags]
	[DataContract]
	public enum MultipleChoiceVoteQuestionStatusFlags
	{
		/// <summary>
		/// No member equals zero, so a value with no flags set has no name.
		/// </summary>
		[EnumMember]
		Stopped = 0x01,
		[EnumMember]
		Ready = 0x02,
		[EnumMember]
		Started = 0x04,
		[EnumMember]
		Cancelled = 0x08,
		[EnumMember]
		Failed = 0x10,
		[EnumMember]
		New = 0x20,
		[EnumMember]
		Voting = 0x40,
		[EnumMember]
		Reuse = 0x80
	}
}
