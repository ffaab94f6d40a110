/*
 * Control of type "checkbox" with an optional Text; its checked state comes from the checkable
 * base.
 */
namespace AndroidHtmlUi.Controls
{
    public class Checkbox : HtmlControlCheckable
    {
        public Checkbox(string id, int row, int column) : base(id, row, column)
        {
            Type = "checkbox";
        }

        public string Text { get; set; }
    }
}
