/*
 * Builds the 9-byte payload for command 21 and returns the TClick.FormatSend result. Byte 0 is the
 * session group, and bytes 1 to 8 carry the session string.
 */
using System;

namespace VelleRa.Packets.MTC15
{
    class TMTC15 : IDisposable
    {
        public string Session;
        public byte SessionGroup;

        public TMTC15()
        {
            SessionGroup = 0;
            Session = "";
        }

        public byte[] GetSendBytes()
        {
            using (TClick fTClick = new TClick())
            {
                int fIndex;
                int fLength;
                byte[] fMTC15 = new byte[9];

                for (int i = 0; i < 9; i++)
                {
                    fMTC15[i] = 0;
                }

                fMTC15[0] = SessionGroup;
                fLength = Session.Length;
                // Longer session strings are cut to 8 characters; for example, "ABC" fills bytes 1
                // to 3 and leaves bytes 4 to 8 zero.
                if (fLength > 8)
                {
                    fLength = 8;
                }

                for (int index = 0; index < fLength; index++)
                {
                    fIndex = index + 1;
                    // Characters are copied as their low 8 bits, with no '@' substitution as in
                    // the message packets.
                    fMTC15[fIndex] = (byte)Session[index];
                }

                return fTClick.FormatSend(21, fMTC15, 9);
            } //end using
        }
        #region IDisposable Members

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
                DisposePriv();
        }

        private void DisposePriv()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
