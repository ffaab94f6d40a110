/*
 * Control of type "radio" with Text; the tests show radios sharing a RadioGroup written with that
 * group as their name.
 */
namespace AndroidHtmlUi.Controls
{
    public class RadioButton : HtmlControlCheckable
    {
        public RadioButton(string id, int row, int column, string text) : base(id, row, column)
        {
            Type = "radio";
            Text = text;
        }

        public string Text { get; set; }
        public string RadioGroup { get; set; }
    }
}
