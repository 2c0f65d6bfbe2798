/*
 * Plain data about one participant: names, notes, a weight, a deleted flag, and the handset index
 * and smartcard UID linked to them.
 */
namespace Talrelia.ViewPoint.Data
{
    public class Person
    {
        public int PersonId { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public bool IsDeleted { get; set; }
        public string Notes { get; set; }
        public int Weight { get; set; }
        public int HandsetIndex { get; set; }
        public int SmartcardUID { get; set; }
    }
}
