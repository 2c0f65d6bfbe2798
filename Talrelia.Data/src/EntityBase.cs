namespace Talrelia.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of every entity: the validation errors behind IDataErrorInfo, the validator that
    /// ActivateValidation installs, and the field helpers the entities share.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    public abstract class EntityBase
    {
        #region Validation

        [NonSerialized]
        private Dictionary<string, EntityError> _errorList;
        [NonSerialized]
        private object _entityValidator;

        /// <summary>
        /// Errors by column (property) name.
        /// </summary>
        public Dictionary<string, EntityError> ErrorList
        {
            get
            {
                if (_errorList == null)
                {
                    _errorList = new Dictionary<string, EntityError>();
                }
                return _errorList;
            }
        }

        public object EntityValidator
        {
            get { return _entityValidator; }
            set { _entityValidator = value; }
        }

        public bool IsValid
        {
            get { return ErrorList.Count == 0; }
        }

        /// <summary>
        /// The first error given for a column is kept.
        /// </summary>
        public void AddError(string columnName, EntityError error)
        {
            if (!ErrorList.ContainsKey(columnName))
            {
                error.ObjectInError = this;
                ErrorList.Add(columnName, error);
            }
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error
        {
            get { return string.Join(Environment.NewLine, ErrorList.Values.Select(e => e.Message).ToArray()); }
        }

        public string this[string columnName]
        {
            get
            {
                EntityError error;
                return ErrorList.TryGetValue(columnName, out error) ? error.Message : null;
            }
        }

        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
        {
        }

        /// <summary>
        /// Cuts a string to maxLength; null stays null.
        /// </summary>
        protected static string TruncateStringField(string value, int maxLength)
        {
            return value != null && value.Length > maxLength ? value.Substring(0, maxLength) : value;
        }

        /// <summary>
        /// A new, untracked object of the same type with this object's scalar values and no links.
        /// </summary>
        public object ShallowClone()
        {
            var clone = Activator.CreateInstance(GetType());
            foreach (var property in GetType().GetProperties())
            {
                var type = property.PropertyType;
                if (property.CanWrite && property.GetIndexParameters().Length == 0
                    && (type.IsValueType || type == typeof(string)))
                {
                    property.SetValue(clone, property.GetValue(this, null), null);
                }
            }
            return clone;
        }
    }
}
