/*
 * Video control of type "video" at a grid cell, holding its source, media type, and whether
 * controls and autoplay are on.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class VideoView : HtmlControl
    {
        public VideoView(string id, int row, int column) : base(id, row, column)
        {
            Type = "video";
        }

        public string Source { get; set; }
        public string VideoType { get; set; }
        public bool Controls { get; set; }
        public bool Autoplay { get; set; }
    }
}
