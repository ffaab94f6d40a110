/*
 * Date input of type "date" starting at today; the tests expect it written into the page as
 * yyyy-MM-dd.
 */
using AndroidHtmlControls.Controls;
using System;

namespace AndroidHtmlUi.Controls
{
    public class EditDate : HtmlControl
    {
        public EditDate(string id, int row, int column) : base(id, row, column)
        {
            Type = "date";
        }

        public DateTime Date { get; set; } = DateTime.Today;
    }
}
