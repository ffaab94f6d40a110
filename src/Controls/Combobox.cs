/*
 * Drop-down of type "select" listing Items; the tests show a change reporting the chosen index as
 * text.
 */
using AndroidHtmlControls.Controls;
using System.Collections.Generic;

namespace AndroidHtmlUi.Controls
{
    public class Combobox : HtmlControl
    {
        public Combobox(string id, int row, int column) : base(id, row, column)
        {
            Type = "select";
        }

        public List<string> Items { get; set; }
    }
}
