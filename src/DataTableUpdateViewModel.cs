/*
 * Holds one cell edit as settable properties, with nullable row and column numbers that may be
 * absent.
 */
namespace MvcDataTables
{
    public class DataTableUpdateViewModel
    {
        public string id { get; set; }
        public string value { get; set; }
        public int? rowId { get; set; }
        public int? columnPosition { get; set; }
        public int? columnId { get; set; }
        public string columnName { get; set; }
    }
}
