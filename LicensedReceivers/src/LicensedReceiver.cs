/*
 * Bindable row for one licensed receiver, holding its UID, licensed keypad count, selection flag
 * and licence period. The product type is not stored but derived from the keypad count, and
 * TypeString turns that type into localized text. Setting NumKeypads therefore also raises a
 * change for Type.
 */
using System;
using Talrelia.MVVM;

namespace LicensedReceivers
{
    public class LicensedReceiver : ViewModelBase
    {
        public LicensedReceiver(String receiverUID, uint numLicensedHandsets)
        {
            ReceiverUID = receiverUID;
            // Goes through the NumKeypads setter, so the change notifications fire during
            // construction too.
            NumKeypads = numLicensedHandsets;
            IsSelected = false;
        }

        public String ReceiverUID
        {
            get 
            {
                return _receiverUID; 
            }
            set 
            { 
                _receiverUID = value;
                OnPropertyChanged("ReceiverUID");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public LicensedReceiverDetails.ProductType Type
        {
            get
            {
                // Exactly 250 handsets counts as Purchase; any other count, e.g. 5 or 100, counts
                // as Demo.
                return (_numLicensedHandsets == LicensedReceiverDetails.MaxNumPurchaseHandsets) ? LicensedReceiverDetails.ProductType.Purchase : LicensedReceiverDetails.ProductType.Demo;
            }
        }

        public string TypeString
        {
            get
            {
                // Starts as the enum name, then is replaced by resource text for each of the two
                // known types.
                string typeString = Type.ToString();
                switch (Type)
                {
                    case LicensedReceiverDetails.ProductType.Demo:
                        typeString = Properties.Resources.ProductTypeDemo;
                        break;
                    case LicensedReceiverDetails.ProductType.Purchase:
                        typeString = Properties.Resources.ProductTypePurchase;
                        break;
                }

                return typeString;
            }
        }

        // The licence file's period: with the UID it names the file to delete.
        public DateTime FromDateTime { get; set; }

        public DateTime ToDateTime { get; set; }

        /// <summary>
        /// Holds the number of licensed handsets; Type is computed from this value.
        /// </summary>
        public uint NumKeypads
        {
            get
            {
                return _numLicensedHandsets;
            }
            set
            {
                _numLicensedHandsets = value;
                OnPropertyChanged("NumKeypads");
                OnPropertyChanged("Type");
            }
        }

        #region Private Fields

        string _receiverUID;
        bool _isSelected;
        uint _numLicensedHandsets;

        #endregion
    }
}
