using AndroidHtmlUi;
using System;

namespace AndroidHtmlControls.Controls
{
    /// <summary>
    /// Base of every control: its cell in the TableLayout grid, how that cell is drawn, and the
    /// click and change events that TableLayout.RaiseHtmlEvent raises for the page.
    /// </summary>
    public class HtmlControl
    {
        /// <summary>
        /// Id of the owning form, stamped by TableLayout.Add.
        /// </summary>
        public string formId;

        public delegate void OnClickEventHandler(object source, EventArgs e);
        public event OnClickEventHandler OnClick;
        public delegate void OnChangeEventHandler(object source, Event e);
        public event OnChangeEventHandler OnChange;

        public HtmlControl(string id, int row, int column)
        {
            Id = id;
            Row = row;
            Column = column;
        }

        public string Id { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        /// <summary>
        /// The kind of control, as TableLayout.GetControlHtml switches on it.
        /// </summary>
        public string Type { get; protected set; }
        public string Align { get; set; } = string.Empty;
        public int RowSpan { get; set; } = 1;
        public int ColSpan { get; set; } = 1;
        public bool Enabled { get; set; } = true;
        public string Width { get; set; } = string.Empty;
        public string Height { get; set; } = string.Empty;

        public void RaiseClickEvent()
        {
            if (OnClick != null)
                OnClick(this, EventArgs.Empty);
        }

        public void RaiseChangeEvent(Event e)
        {
            if (OnChange != null)
                OnChange(this, e);
        }
    }
}
