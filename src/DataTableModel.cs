/*
 * Describes a table whose rows are of one type and which one controller serves, and renders the
 * HTML and JavaScript fragments a view needs to show, edit, add and nest it. The columns are the
 * row type's public properties, read once in the constructor, and collection-valued columns become
 * nested detail tables. The update, add and delete action names are found by reflection over the
 * controller's public methods, first by an exact name such as AddEpisode and then by prefix. URLs
 * are built from those names with the UrlHelper. The rendering properties recompute everything on
 * every read, so each read repeats the reflection lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Mvc;

namespace MvcDataTables
{
    public class DataTableModel
    {
        private readonly UrlHelper _urlHelper;
        private readonly Type _controllerType;
        private readonly Type _enumeratedType;
        /// <summary>
        /// A new GUID for each instance, so every model gets a distinct id.
        /// </summary>
        private readonly string _id;
        /// <summary>
        /// Public properties of the row type, in the order GetProperties returns them; every column
        /// list below is derived from this array.
        /// </summary>
        private readonly PropertyInfo[] _columns;

        private readonly string _getAction;

        public DataTableModel(UrlHelper urlHelper, Type controllerType, Type enumeratedType, string getAction)
        {
            _id = Guid.NewGuid().ToString();
            _urlHelper = urlHelper;
            _controllerType = controllerType;
            if (typeof (IDictionary<string, object>).IsAssignableFrom(enumeratedType))
            {
                _enumeratedType = enumeratedType;
                _columns = enumeratedType.GetProperties();
            }
            else
            {
                _enumeratedType = enumeratedType;
                _columns = enumeratedType.GetProperties();
            }

            _getAction = getAction;
        }

        public string Id { get { return _id; } }
        /// <summary>
        /// Cuts the type name at its last "Controller", e.g. EpisodesController gives Episodes. The
        /// name must contain it, or LastIndexOf returns -1 and Substring throws.
        /// </summary>
        public string Controller { get { return _controllerType.Name.Substring(0, _controllerType.Name.LastIndexOf("Controller", StringComparison.CurrentCultureIgnoreCase)); } }
        public string EnumeratedName { get { return _enumeratedType != null ? _enumeratedType.Name : String.Empty; } }
        /// <summary>
        /// Addable and editable only when FindAction finds a matching controller method, and each
        /// read reruns that lookup.
        /// </summary>
        public bool IsAddable { get { return !String.IsNullOrEmpty(AddAction); } }
        public bool IsEditable { get { return !String.IsNullOrEmpty(UpdateAction); } }
        public bool IsMasterDetail { get { return EnumerableColumns.Count() > 0; } }

        /// <summary>
        /// Columns whose type is a generic collection. These are the detail columns, and they are
        /// kept out of the writable columns and out of the serialized row data.
        /// </summary>
        private IEnumerable<PropertyInfo> EnumerableColumns { get { return _columns.Where(lmb => DataTableExtensions.IsEnumerable(lmb.PropertyType)); } }

        public string GetAction { get { return _getAction; } }
        public string GetSource { get { return GetSourceOrDefault(GetAction); } }

        public string UpdateAction { get { return FindAction(ActionType.Update); } }
        public string UpdateSource { get { return GetSourceOrDefault(UpdateAction); } }
        public string AddAction { get { return FindAction(ActionType.Add); } }
        public string AddSource { get { return GetSourceOrDefault(AddAction); } }
        public string DeleteAction { get { return FindAction(ActionType.Delete); } }
        public string DeleteSource { get { return GetSourceOrDefault(DeleteAction); } }

        private string GetSourceOrDefault(string action)
        {
            // An empty action name gives an empty source, so the templates leave that URL out.
            return String.IsNullOrEmpty(action) ? String.Empty : _urlHelper.Action(action, Controller);
        }
        
        private enum ActionType
        {
            Get,
            Update,
            Add,
            Delete,
        }
        /// <summary>
        /// Looks up actions for the row type itself, with no second parameter type.
        /// </summary>
        private string FindAction(ActionType actionType)
        {
            return FindAction(actionType, _enumeratedType, null);
        }
        /// <summary>
        /// Narrows the controller's public methods by signature for the action kind, then picks one
        /// by name. Update needs three parameters, two of them strings. Add and Delete share one
        /// filter, a single parameter of the row type, so only the method name tells them apart.
        /// </summary>
        private string FindAction(ActionType actionType, Type enumeratedType, Type parameterType = null)
        {
            var methods = _controllerType.GetMethods();
            
            switch (actionType)
            {
                case ActionType.Get:
                {
                    // A getter must return a generic JsonResult-derived type over the row type and
                    // take a DataTableViewModel plus a parameterType argument, which for detail
                    // tables is the parent row type.
                    methods = methods.Where(lmb => typeof (JsonResult).IsAssignableFrom(lmb.ReturnType)
                    && lmb.ReturnType.GenericTypeArguments.Length == 1
                    && lmb.ReturnType.GenericTypeArguments[0] == enumeratedType
                    && lmb.GetParameters().Count() == 2
                     && lmb.GetParameters()[0].ParameterType == typeof(DataTableViewModel)
                     && lmb.GetParameters()[1].ParameterType == parameterType).ToArray();
                    break;
                }
                case ActionType.Update:
                    methods = methods.Where(lmb => lmb.GetParameters().Count() == 3 && lmb.GetParameters().Count(par => par.ParameterType == typeof(String)) == 2).ToArray();
                    break;
                case ActionType.Add:
                //  public JsonResult DataTableAdd(Episode episode)
                    methods = methods.Where(lmb => lmb.GetParameters().Count() == 1 && lmb.GetParameters().Count(par => par.ParameterType == enumeratedType) != 0).ToArray();
                    break;
                case ActionType.Delete:
                //  public JsonResult DataTableDelete(Episode episode)
                    methods = methods.Where(lmb => lmb.GetParameters().Count() == 1 && lmb.GetParameters().Count(par => par.ParameterType == enumeratedType) != 0).ToArray();
                    break;
            }

            // The exact name is the action kind followed by EnumeratedName, the model's own row
            // type name, e.g. AddEpisode. Two methods with that exact name make SingleOrDefault
            // throw.
            var match = methods.SingleOrDefault(lmb => lmb.Name == String.Format("{0}{1}", actionType, EnumeratedName));
            // Now see if we can find prefixed methods
            if (match == null)
                match = methods.FirstOrDefault(lmb => lmb.Name.StartsWith(actionType.ToString()));

            // An empty string means that no method matched.
            return match != null ? match.Name : String.Empty;
        }

        public string EditableHtml
        {
            get
            {
                var columns = ReadableColumns;
                if (!columns.Any())
                    return String.Empty;

                var stringBuilder = new StringBuilder();

                // Adds one aoColumns entry per readable column: an options object for an editable
                // column and null for any other.
                foreach (var column in columns)
                {
                    stringBuilder.Append(EditableColumns.Contains(column) ? String.Format(
@"{{
    indicator: ""Saving {0}..."",
    tooltip: ""Click to edit this {0}"",
}}", column) : "null");
                    // No comma follows the last entry; the entries are matched by property name,
                    // which is unique.
                    if (columns.Last() != column) { stringBuilder.AppendLine(","); }
                }

                // Braces are doubled for String.Format. Each URL line appears only when its action
                // exists, and fnOnAdded reloads the table after a row is added.
                return String.Format(
@".makeEditable({{
    {0} //sUpdateURL: ""/Controller/UpdateData"",
    {1} //sAddURL: ""/Controller/AddData"",
    {2} //sDeleteURL: ""/Controller/DeleteData"",
    fnOnAdded: function (status) {{ table.fnReloadAjax(); }},
    //fnOnEdited: function (status) {{ }},
    //fnOnDeleted: function (status) {{ }},
    ""aoColumns"": [{3}]
}})", GetEditableUrl("sUpdateURL", UpdateSource)
 , GetEditableUrl("sAddURL", AddSource)
 , GetEditableUrl("sDeleteURL", DeleteSource)
 , stringBuilder);
            }
        }

        private string GetEditableUrl(string action, string source)
        {
            // E.g. ("sAddURL", "/Episodes/AddEpisode") gives sAddURL: "/Episodes/AddEpisode", with
            // the trailing comma that the template needs before the next entry.
            return String.IsNullOrEmpty(source) ? String.Empty : String.Format(@"{0}: ""{1}"",", action, source);
        }

        /// <summary>
        /// Emits one client-side if per detail column; when header equals the column name, it sets
        /// the nested table markup, the data URL, the controller and the add action.
        /// </summary>
        public string MasterDetailJavascript
        {
            get
            {
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("var tableHtml = \"\"");
                stringBuilder.AppendLine("var ajaxSource = \"\"");
                stringBuilder.AppendLine("var controller = \"\"");
                stringBuilder.AppendLine("var action = \"\"");

                foreach (var property in EnumerableColumns)
                {
                    var type = GetGenericOrDefault(property.PropertyType);
                    
                    var addAction = FindAction(ActionType.Add, type);
                    // The detail getter must take the parent row type as its second parameter.
                    var getAction = FindAction(ActionType.Get, type, _enumeratedType);
                    
                    var column = property.Name;
                    
                    var masterDetailHtml = GetMasterDetailHtml(column);
                    if (masterDetailHtml.Length == 0)
                        // Then we can't add this column
                        continue;

                    // ajaxSource and controller use this model's controller, so the detail actions
                    // are expected on the same controller.
                    stringBuilder.AppendLine(String.Format("if (header == \"{0}\") {{ tableHtml = \"{1}\"; ajaxSource = \"/{2}/{4}\"; controller = \"/{2}\"; action = \"/{3}\"; }}", column, masterDetailHtml, Controller, addAction, getAction));
                }

                return stringBuilder.ToString();
            }
        }

        private string GetMasterDetailHtml(string column)
        {
            // Returns a table skeleton with one th for each readable property of the collection's
            // first generic argument. It returns an empty string for a column that is not a detail
            // column.
            var enumeratedColumn = EnumerableColumns.SingleOrDefault(lmb => lmb.Name == column);
            if (enumeratedColumn == null)
                return String.Empty;

            var generics = enumeratedColumn.PropertyType.GetGenericArguments();
            if (generics.Length == 0)
                return string.Empty;

            var type = generics[0];

            var stringBuilder = new StringBuilder();
            foreach (var property in type.GetProperties().Where(lmb => lmb.CanRead))
            {
                stringBuilder.Append(String.Format("<th>{0}</th>", property.Name));
            }
            return String.Format("<table><thead><tr>{0}</tr></thead><tbody></tbody></table>", stringBuilder);
        }

        public string AddableHtml
        {
            get
            {
                return GetAddableHtml(WriteableColumns);
            }
        }

        private string GetAddableHtml(string[] writeableColumns, string id = "formAddNewRow")
        {
            // With no writable columns there is no form; otherwise each column gets a labelled
            // text input, with name and id set to the column name.
            if (!writeableColumns.Any()) return String.Empty;

            var stringBuilder = new StringBuilder();
            foreach (var column in writeableColumns)
            {
                stringBuilder.AppendLine(String.Format("<label for=\"{0}\">{0}</label><input type=\"text\" name=\"{0}\" id=\"{0}\"/><br />", column));
            }

            // The form id defaults to formAddNewRow, and the title uses the model's row type name.
            return String.Format(
@"<div>
    <form id=""{2}"" action=""#"" title=""Add {1}"">
        <fieldset>
            {0} 
        </fieldset>
    </form>
</div>", stringBuilder, EnumeratedName, id);
        }

        public string AddableHtmlForEnumeratedTypes
        {
            get
            {
                if (!EnumerableColumns.Any()) return String.Empty;

                var stringBuilder = new StringBuilder();
                var javascriptBuilder = new StringBuilder();
                // Each detail column gets a form whose id is the column name and whose inputs come
                // from the element type's writable properties. It also gets a script line hiding
                // that form, which is emitted even when the form is empty.
                foreach (var column in EnumerableColumns)
                {
                    stringBuilder.AppendLine(GetAddableHtml(GetWriteableColumns(column.PropertyType).Select(lmb => lmb.Name).ToArray(), column.Name));

                    javascriptBuilder.AppendLine(String.Format("$(\"#{0}\").hide();", column.Name));
                }

                stringBuilder.AppendLine(String.Format(
@"<script type=""text/javascript"">
    {0}
</script>", javascriptBuilder));

                return stringBuilder.ToString();
            }
        }

        public string GetEditableClientsideFunctions
        {
            get
            {
                // Braces are doubled for String.Format. SerializeRowToArray pushes a name/value
                // pair for each header cell not in GetEnumeratedColumns, and uses the cell's
                // revert value while that cell is being edited.
                var function =
@"function SerializeRowToArray(table, tr, data) {{
    var enumeratedColumns = GetEnumeratedColumns();
    for (var i = 0; i < table.rows[0].cells.length; i++) {{
        var header = table.rows[0].cells[i].innerHTML;
        if ($.inArray(header, enumeratedColumns) == -1) {{
            data.push({{ ""name"": header, ""value"": tr.cells[i].editing ? tr.cells[i].revert : tr.cells[i].innerHTML }});
        }}
    }}
}}

function GetEnumeratedColumns() {{
    return([{0}]);
}}";

                var stringBuilder = new StringBuilder();

                // Builds the array body, e.g. columns Episodes and Cast give "Episodes","Cast".
                foreach (var column in EnumerableColumns)
                {
                    if (stringBuilder.Length > 0)
                        stringBuilder.Append(",");

                    stringBuilder.Append(String.Format("\"{0}\"", column.Name));
                }

                return String.Format(function, stringBuilder);
            }
        }

        public string[] ReadableColumns { get { return _columns.Where(lmb => lmb.CanRead).Select(lmb => lmb.Name).ToArray(); } }
        /// <summary>
        /// Writable means settable and not a generic collection.
        /// </summary>
        public string[] WriteableColumns { get { return GetWriteableColumns(_columns).Select(lmb => lmb.Name).ToArray(); } }
        public string[] EditableColumns
        {
            get
            {
                // If any property carries EditableColumnAttribute, only the marked properties are
                // editable.
                var columns = _columns.Where(lmb => lmb.GetCustomAttributes(typeof(EditableColumnAttribute), false).Length > 0);
                if (!columns.Any())
                {
                    // Editable columns were not set manually, pull them from the writeable columns
                    columns = GetWriteableColumns(_columns);
                }
                return columns.Select(lmb => lmb.Name).ToArray();
            }
        }

        private IEnumerable<PropertyInfo> GetWriteableColumns(Type type)
        {
            type = GetGenericOrDefault(type);
            return GetWriteableColumns(type.GetProperties());
        }
        private IEnumerable<PropertyInfo> GetWriteableColumns(IEnumerable<PropertyInfo> columns)
        {
            return columns.Where(lmb => lmb.CanWrite && !DataTableExtensions.IsEnumerable(lmb.PropertyType));
        }

        private Type GetGenericOrDefault(Type type)
        {
            // A collection is replaced by its first generic argument. The callers here pass only
            // column types that pass IsEnumerable, so that argument exists.
            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                type = type.GetGenericArguments()[0];
            }
            return type;
        }
    }
}
