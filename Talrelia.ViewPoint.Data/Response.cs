/*
 * Plain data: who answered (UID, person, smartcard), with what value and index, when, after what
 * delay, and whether the answer was valid.
 */
using System;

namespace Talrelia.ViewPoint.Data
{
    // One handset's answer to the open question
    public class Response
    {
        public string UID { get; set; }
        public bool Valid { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Value { get; set; }
        public uint Index { get; set; }
        public int ResponseDelay { get; set; }
        public uint SmartcardUID { get; set; }
        public int PersonId { get; set; }
    }
}
