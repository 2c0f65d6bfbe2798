/*
 * Shared nullable sort direction read by the person comparers; set it before comparing.
 */
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Forms;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public abstract class SortBase
    {
        public ListSortDirection? SortDirection { get; set; }
    }
}
