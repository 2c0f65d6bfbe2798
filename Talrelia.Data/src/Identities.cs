/*
 * The concrete identity kinds. Each one compares itself with another identity of its own kind by
 * its value and gives that value as text.
 */
namespace Talrelia.Data
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Logs on with a username and password. Usernames match whatever their case, since hub
    /// usernames arrive lowercased.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class UsernamePasswordIdentity : Identity
    {
        [DataMember()]
        public string Username
        {
            get { return _username; }
            set
            {
                if (_username != value)
                {
                    _username = value;
                    OnPropertyChanged("Username");
                }
            }
        }
        private string _username;

        [DataMember()]
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                }
            }
        }
        private string _password;

        public override string IdentityValue
        {
            get { return Username; }
        }

        public override bool IsSameAs(Identity other)
        {
            var identity = other as UsernamePasswordIdentity;
            return identity != null && string.Equals(Username, identity.Username, StringComparison.OrdinalIgnoreCase);
        }

        #region Validation

        [NonSerialized]
        private bool _isValidationActive;

        public void ActivateValidation()
        {
            _isValidationActive = true;
        }

        /// <summary>
        /// Both a username and a password are needed; false until ActivateValidation has run.
        /// </summary>
        public bool Validate()
        {
            ErrorList.Clear();
            if (!_isValidationActive) return false;
            if (string.IsNullOrEmpty(Username))
            {
                AddError("Username", new EntityError { ResourceName = "EntityRequired", Parameters = { "Username" } });
            }
            if (string.IsNullOrEmpty(Password))
            {
                AddError("Password", new EntityError { ResourceName = "EntityRequired", Parameters = { "Password" } });
            }
            return IsValid;
        }

        #endregion
    }

    /// <summary>
    /// Identifies a person by the UID of their smartcard.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class SmartcardIdentity : Identity
    {
        [DataMember()]
        public int SmartcardUid
        {
            get { return _smartcardUid; }
            set
            {
                if (_smartcardUid != value)
                {
                    _smartcardUid = value;
                    OnPropertyChanged("SmartcardUid");
                }
            }
        }
        private int _smartcardUid;

        /// <summary>
        /// The UID as the unsigned number a card reader reports.
        /// </summary>
        public override string IdentityValue
        {
            get { return ((uint)SmartcardUid).ToString(); }
        }

        public override bool IsSameAs(Identity other)
        {
            var identity = other as SmartcardIdentity;
            return identity != null && identity.SmartcardUid == SmartcardUid;
        }

        #region Validation

        [NonSerialized]
        private bool _isValidationActive;

        public void ActivateValidation()
        {
            _isValidationActive = true;
        }

        /// <summary>
        /// A card UID must be above 0; false until ActivateValidation has run.
        /// </summary>
        public bool Validate()
        {
            ErrorList.Clear();
            if (!_isValidationActive) return false;
            if (SmartcardUid <= 0)
            {
                AddError("SmartcardUid", new EntityError { ResourceName = "SmartcardUidInvalid" });
            }
            return IsValid;
        }

        #endregion
    }

    /// <summary>
    /// Identifies a person by the index of the handset they hold.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class HandsetIndexIdentity : Identity
    {
        [DataMember()]
        public int HandsetIndex
        {
            get { return _handsetIndex; }
            set
            {
                if (_handsetIndex != value)
                {
                    _handsetIndex = value;
                    OnPropertyChanged("HandsetIndex");
                }
            }
        }
        private int _handsetIndex;

        public override string IdentityValue
        {
            get { return HandsetIndex.ToString(); }
        }

        public override bool IsSameAs(Identity other)
        {
            var identity = other as HandsetIndexIdentity;
            return identity != null && identity.HandsetIndex == HandsetIndex;
        }
    }
}
