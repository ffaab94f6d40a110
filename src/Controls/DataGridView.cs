using AndroidHtmlControls.Controls;
using Newtonsoft.Json;
using System.Data;
using System.Linq;

namespace AndroidHtmlControlsLib.Controls
{
    /// <summary>
    /// Shows DataSource as an EditableGrid in the div "tablecontent_" plus the Id. Each edit on
    /// the page is handed to the host as Native.makeDgvDataChange, and the host passes it to
    /// TableLayout.MakeDgvDataChange, which writes it into DataSource.
    /// </summary>
    public class DataGridView : HtmlControl
    {
        public DataGridView(string id, int row, int column) : base(id, row, column)
        {
            Type = "datagridview";
        }

        public DataTable DataSource { get; set; }
        public int PageSize { get; set; }
        public bool CellBorder { get; set; } = true;
        /// <summary>
        /// True while TableLayout.MakeDgvDataChange writes an edit from the page.
        /// </summary>
        public bool UserEditing { get; set; }

        public string GetJavascriptDataFromDt()
        {
            var columns = DataSource.Columns.Cast<DataColumn>().ToList();
            var grid = new
            {
                metadata = columns.Select(c => new { name = c.ColumnName, label = c.Caption, datatype = GetDatatype(c.DataType), editable = true }),
                data = DataSource.Rows.Cast<DataRow>().Select((r, i) => new { id = i, values = columns.ToDictionary(c => c.ColumnName, c => r[c]) })
            };
            var script = new System.Text.StringBuilder();
            script.AppendLine("(function () {");
            script.AppendFormat("var grid = new EditableGrid('{0}', {{ pageSize: {1}, modelChanged: function (rowIndex, columnIndex, oldValue, newValue, row) {{ Native.makeDgvDataChange('{2}', '{0}', rowIndex, columnIndex, oldValue, newValue); }} }});\n", Id, PageSize, formId);
            script.AppendLine("grid.load(" + JsonConvert.SerializeObject(grid) + ");");
            script.AppendFormat("grid.renderGrid('tablecontent_{0}', '{0}');\n", Id);
            script.AppendLine("})();");
            return script.ToString();
        }

        private static string GetDatatype(System.Type type)
        {
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
                return "integer";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "double";
            if (type == typeof(bool))
                return "boolean";
            return "string";
        }
    }
}
