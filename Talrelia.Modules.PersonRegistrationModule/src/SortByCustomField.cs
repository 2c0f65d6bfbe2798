/*
 * Comparers that order PersonEditorViewModel rows by one field each: a custom attribute named at
 * construction, first name, last name, password, smartcard text or user name. Each non-generic
 * Compare casts both arguments with as and forwards them to the typed Compare. The typed Compare
 * compares the two field texts with SortHelpers.AlphanumericCompare and flips the sign for
 * descending order. SortDirection must be set first, because reading Value of a null direction
 * throws InvalidOperationException.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class SortByCustomField : SortBase, IComparer, IComparer<PersonEditorViewModel>
    {
        /// <summary>
        /// Name of the registration action whose response text is compared.
        /// </summary>
        private string _fieldName;

        public SortByCustomField(string fieldName)
        {
            _fieldName = fieldName;
        }

        /// <summary>
        /// Serves callers that accept only a non-generic IComparer; arguments that are not
        /// PersonEditorViewModel become null.
        /// </summary>
        public new int Compare(object x, object y)
        {
            var a = x as PersonEditorViewModel;
            var b = y as PersonEditorViewModel;
            return Compare(a, b);
        }

        public int Compare(PersonEditorViewModel x, PersonEditorViewModel y)
        {
            // Each comparison looks both responses up again, so the data service is asked for the
            // action list twice per call.
            var a = x.GetAttributeValue(_fieldName);
            var b = y.GetAttributeValue(_fieldName);
            // Example: values "" and "x" give 1, so ascending order puts the empty value last;
            // descending turns this into -1 and puts it first.
            return SortHelpers.ApplySortDirection(SortHelpers.AlphanumericCompare(a, b), SortDirection.Value);
        }
    }
    
    public class SortByFirstName : SortBase, IComparer, IComparer<PersonEditorViewModel>
    {
        public new int Compare(object x, object y)
        {
            var a = x as PersonEditorViewModel;
            var b = y as PersonEditorViewModel;
            return Compare(a, b);
        }

        public int Compare(PersonEditorViewModel x, PersonEditorViewModel y)
        {
            return SortHelpers.ApplySortDirection(SortHelpers.AlphanumericCompare(x.FirstName, y.FirstName), SortDirection.Value);
        }
    }

    public class SortByLastName : SortBase, IComparer, IComparer<PersonEditorViewModel>
    {
        public new int Compare(object x, object y)
        {
            var a = x as PersonEditorViewModel;
            var b = y as PersonEditorViewModel;
            return Compare(a, b);
        }

        public int Compare(PersonEditorViewModel x, PersonEditorViewModel y)
        {
            return SortHelpers.ApplySortDirection(SortHelpers.AlphanumericCompare(x.LastName, y.LastName), SortDirection.Value);
        }
    }

    public class SortByPassword : SortBase, IComparer, IComparer<PersonEditorViewModel>
    {
        public new int Compare(object x, object y)
        {
            var a = x as PersonEditorViewModel;
            var b = y as PersonEditorViewModel;
            return Compare(a, b);
        }

        public int Compare(PersonEditorViewModel x, PersonEditorViewModel y)
        {
            return SortHelpers.ApplySortDirection(SortHelpers.AlphanumericCompare(x.Password, y.Password), SortDirection.Value);
        }
    }

    public class SortBySmartCardId : SortBase, IComparer, IComparer<PersonEditorViewModel>
    {
        public new int Compare(object x, object y)
        {
            var a = x as PersonEditorViewModel;
            var b = y as PersonEditorViewModel;
            return Compare(a, b);
        }

        public int Compare(PersonEditorViewModel x, PersonEditorViewModel y)
        {
            // Compares the cached smartcard text rather than the stored identity, so typed
            // non-numeric input sorts as text.
            return SortHelpers.ApplySortDirection(SortHelpers.AlphanumericCompare(x.SmartCardId, y.SmartCardId), SortDirection.Value);
        }
    }

    public class SortByUsername : SortBase, IComparer, IComparer<PersonEditorViewModel>
    {
        public new int Compare(object x, object y)
        {
            var a = x as PersonEditorViewModel;
            var b = y as PersonEditorViewModel;
            return Compare(a, b);
        }

        public int Compare(PersonEditorViewModel x, PersonEditorViewModel y)
        {
            return SortHelpers.ApplySortDirection(SortHelpers.AlphanumericCompare(x.UserName, y.UserName), SortDirection.Value);
        }
    }
}
