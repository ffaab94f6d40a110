/*
 * Picture control of type "image" that shows the file named by Source.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class Image : HtmlControl
    {
        public Image(string id, int row, int column) : base(id, row, column)
        {
            Type = "image";
        }

        public string Source { get; set; }
    }
}
