/*
 * Fixed text of type "label", set at construction and changeable afterwards through Text.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class Label : HtmlControl
    {
        public Label(string id, int row, int column, string text) : base(id, row, column)
        {
            Type = "label";
            Text = text;
        }

        public string Text { get; set; }
    }
}
