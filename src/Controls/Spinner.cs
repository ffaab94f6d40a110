/*
 * Number input of type "number" with a Min, Max and current Value, all doubles that stay zero
 * until set.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class Spinner : HtmlControl
    {
        public Spinner(string id, int row, int column) : base(id, row, column)
        {
            Type = "number";
        }

        public double Min { get; set; }
        public double Max { get; set; }
        public double Value { get; set; }
    }
}
