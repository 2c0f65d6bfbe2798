// Stand-in for Talrelia.SmartCard, the smart-card reader library (a device): this machine has no card reader.
using System;

namespace Talrelia.SmartCard
{
    public interface ICard
    {
        UInt32 CardUid { get; }
        bool IsFormatted { get; }
        void Format();
        string Name { set; }
        string Text1 { set; }
        string Text2 { set; }
    }

    public class SmartCardEventArgs : EventArgs
    {
        public SmartCardEventArgs(ICard card)
        {
            Card = card;
        }

        public ICard Card { get; private set; }
    }

    public interface IReaders
    {
        event EventHandler<SmartCardEventArgs> OnCardInsertDetected;
        event EventHandler<SmartCardEventArgs> OnCardInserted;
        event EventHandler<SmartCardEventArgs> OnCardRemoved;
        void StartCardDetection();
        void StopCardDetection();
    }

    // Watches the attached card readers. No reader is ever found here, so no card event is raised.
    public class Readers : IReaders
    {
        public event EventHandler<SmartCardEventArgs> OnCardInsertDetected;
        public event EventHandler<SmartCardEventArgs> OnCardInserted;
        public event EventHandler<SmartCardEventArgs> OnCardRemoved;

        public bool IsDetecting { get; private set; }

        public void StartCardDetection()
        {
            IsDetecting = true;
        }

        public void StopCardDetection()
        {
            IsDetecting = false;
        }
    }
}
