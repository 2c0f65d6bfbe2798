/*
 * Counts distinct handset UIDs, admitting new ones only while the number stored is below the
 * licensed limit.
 */
using System.Collections.Generic;

namespace LicensingHelpers
{
    public class HandsetCounter
    {
        public uint NumLicensedHandsets { private get; set; }

        public void Reset()
        {
            _handsets.Clear();
        }

        /// <summary>
        /// With a limit of 2, A and B are added, then C returns false while A still returns true.
        /// </summary>
        public bool AddHandset(string UID)
        {
            if (_handsets.Count < NumLicensedHandsets)
            {
                _handsets.Add(UID);
                return true;
            }

            return _handsets.Contains(UID);
        }

        private HashSet<string> _handsets = new HashSet<string>();       
    }
}
