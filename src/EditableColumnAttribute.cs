using System;

namespace MvcDataTables
{
    /// <summary>
    /// A marker with no members; marking properties limits EditableColumns to them.
    /// </summary>
    public class EditableColumnAttribute : Attribute
    {
    }
}
