/*
 * A plain row of a category number, an item number and its text value.
 */
namespace BraneNix.Lib.Client.Data.Entity
{
    public class TblEnum
    {
        public int CategoryId { get; set; }
        public int Id { get; set; }
        public string Value { get; set; }
    }
}
