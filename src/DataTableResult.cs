using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace MvcDataTables
{
    /// <summary>
    /// The reply the DataTables plugin reads: the echo, the totals and one array of cell texts per
    /// row of the requested page. GET is allowed, since the plugin fetches its source with GET.
    /// </summary>
    public class DataTableResult<T> : JsonResult
    {
        public DataTableResult(IEnumerable<T> rows, DataTableViewModel request)
        {
            request = request ?? new DataTableViewModel();
            var allRows = rows.ToList();

            IEnumerable<T> page = allRows.Skip(request.iDisplayStart ?? 0);
            if (request.iDisplayLength > 0)
                page = page.Take(request.iDisplayLength.Value);

            // The same readable properties, in the same order, as DataTableModel.ReadableColumns.
            var columns = typeof(T).GetProperties().Where(lmb => lmb.CanRead).ToArray();

            JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            Data = new
            {
                sEcho = request.sEcho,
                iTotalRecords = allRows.Count,
                iTotalDisplayRecords = allRows.Count,
                aaData = page.Select(row => columns.Select(column => column.GetValue(row, null).ToStringOrDefault()).ToArray()).ToArray()
            };
        }
    }
}
