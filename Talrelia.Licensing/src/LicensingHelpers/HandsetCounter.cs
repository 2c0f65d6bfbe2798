using System;
using System.Collections.Generic;
using System.Linq;

namespace LicensingHelpers
{
    public class HandsetCounter
    {
        private HashSet<UInt32> _handsets = new HashSet<UInt32>();
        private UInt32 _numHandsetsLicensed;

        // Clears handset list
        public void Reset()
        {
            _handsets.Clear();
        }

        // Attempts to add a new UID to the hashset. Returns whether or not the device is allowed to be added
        public bool AddHandset( UInt32 UID )
        {
            // If the handset count has not yet been reached, then accept the device, add it if not already present
            if( _handsets.Count < _numHandsetsLicensed )
            {
                _handsets.Add( UID );
                return true;
            }
            else
            {
                // Have hit the maximum handset count - only accept the addition if this UID is already in the hash
                if( _handsets.Contains( UID ))
                {
                    return true;
                }
                return false; // we've hit the handset limit; don't allow this one
            }
        }

        public UInt32 NumLicensedHandsets { set { _numHandsetsLicensed = value; } }
    }
}
