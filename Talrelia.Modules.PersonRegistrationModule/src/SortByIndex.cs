/*
 * Orders person rows by their handset index text through SortHelpers.AlphanumericCompare, flipped
 * for descending order; people without a handset identity have a null Index and sort last in
 * ascending order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class SortByIndex : SortBase, IComparer, IComparer<PersonEditorViewModel>
    {
        public new int Compare(object x, object y)
        {
            var a = x as PersonEditorViewModel;
            var b = y as PersonEditorViewModel;
            return Compare(a, b);
        }

        public int Compare(PersonEditorViewModel x, PersonEditorViewModel y)
        {
            return SortHelpers.ApplySortDirection(SortHelpers.AlphanumericCompare(x.Index, y.Index), SortDirection.Value); 
        }
    }
}
