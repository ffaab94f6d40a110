/*
 * Audio control of type "audio" at a grid cell, holding its source, media type, and whether
 * controls and autoplay are on.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class AudioView : HtmlControl
    {
        public AudioView(string id, int row, int column) : base(id, row, column)
        {
            Type = "audio";
        }

        public string Source { get; set; }
        public string AudioType { get; set; }
        public bool Controls { get; set; }
        public bool Autoplay { get; set; }
    }
}
