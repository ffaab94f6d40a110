using AndroidHtmlControls.Controls;
using System;

namespace AndroidHtmlUi.Controls
{
    public class EditTime : HtmlControl
    {
        public EditTime(string id, int row, int column) : base(id, row, column)
        {
            Type = "time";
        }

        public DateTime Time { get; set; } = DateTime.Now;
        /// <summary>
        /// How Time is written into the page's time input, which takes hours and minutes.
        /// </summary>
        public string Format { get; set; } = "HH:mm";
    }
}
