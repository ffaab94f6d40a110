/*
 * Text input of type "text" holding its Text, with PasswordField to make it a password entry.
 */
using AndroidHtmlControls.Controls;

namespace AndroidHtmlUi.Controls
{
    public class EditText : HtmlControl
    {
        public EditText(string id, int row, int column) : base(id, row, column)
        {
            Type = "text";
        }

        public string Text { get; set; }
        public bool PasswordField { get; set; }
    }
}
