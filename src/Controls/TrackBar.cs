/*
 * Slider of type "range" with integer Min, Max and Value, all zero until set, as AddTrackBar does
 * in the tests.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class TrackBar : HtmlControl
    {
        public TrackBar(string id, int row, int column) : base(id, row, column)
        {
            Type = "range";
        }

        public int Min { get; set; }
        public int Max { get; set; }
        public int Value { get; set; }
    }
}
