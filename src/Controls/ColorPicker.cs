/*
 * Colour input of type "color" that keeps its value as an HTML colour string, "#000000" until set.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class ColorPicker : HtmlControl
    {
        public ColorPicker(string id, int row, int column) : base(id, row, column)
        {
            Type = "color";
        }

        public string ColorHTML { get; set; } = "#000000";
    }
}
