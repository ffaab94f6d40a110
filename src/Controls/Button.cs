/*
 * Clickable control of type "button" whose Text is given at construction; clicks arrive through
 * the base OnClick event.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class Button : HtmlControl
    {
        public Button(string id, int row, int column, string text) : base(id, row, column)
        {
            Type = "button";
            Text = text;
        }

        public string Text { get; set; }
    }
}
