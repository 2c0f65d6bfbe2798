/*
 * Defines numeric vote question states as distinct bits (1, 2, 4, 8, 16), so they can be combined
 * with bitwise OR.
 */
namespace Talrelia.Services {
	using System;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[DataContract]
	[Flags]
	public enum NumericVoteQuestionStatusFlags {
		[EnumMember]
		Stopped = 0x1,
		[EnumMember]
		Ready = 0x2,
		[EnumMember]
		Started = 0x4,
		[EnumMember]
		Cancelled = 0x8,
		[EnumMember]
		Failed = 0x10,
	}

}
