using System;
using System.Collections.Generic;

namespace HandsetState
{
    public interface IBasestationMonitor
    {
        event EventHandler<UpdateData> HubStatusUpdatedEvent;
    }

    /// <summary>The basestations that came and went; either list may be null.</summary>
    public class UpdateData : EventArgs
    {
        public IEnumerable<BaseStation> Added { get; set; }
        public IEnumerable<BaseStation> Removed { get; set; }
    }

    public class BaseStation
    {
        public uint UID { get; set; }
    }
}
