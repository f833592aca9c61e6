namespace MvcDataTables
{
    /// <summary>
    /// Fields named as the keys the DataTables plugin sends for its rows, so model binding fills
    /// them as they are; a client-side table sends none of them.
    /// </summary>
    public class DataTableViewModel
    {
        public int? sEcho { get; set; }
        public int? iDisplayStart { get; set; }
        public int? iDisplayLength { get; set; }
    }
}
