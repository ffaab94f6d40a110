/*
 * Keeps a control's checked state in a local field until its form is registered in
 * TableLayout.Forms, after which every read and write becomes a text request sent through
 * TableLayout. A read subscribes to OnReceiveRequest, sends a "{GetChecked}" request, polls for
 * the matching reply and parses it as a bool; a write sends "{SetChecked}" and does not wait.
 */
using AndroidHtmlControls.Controls;
using System;
using System.Threading.Tasks;

namespace AndroidHtmlUi.Controls
{
    public class HtmlControlCheckable : HtmlControl
    {
        /// <summary>
        /// Used only while formId is not a key of TableLayout.Forms.
        /// </summary>
        private bool _checked = false;

        public delegate void OnCheckedChangeEventHandler(object source, CheckedEvent e);
        public event OnCheckedChangeEventHandler OnCheckedChange;

        public HtmlControlCheckable(string id, int row, int column) : base(id, row, column)
        {
        }

        public void RaiseCheckedChangeEvent(CheckedEvent e)
        {
            // The null check skips raising when nobody has subscribed.
            if (OnCheckedChange != null)
                OnCheckedChange(this, e);
        }

        public bool Checked
        {
            get
            {
                if (!TableLayout.Forms.ContainsKey(formId))
                    return _checked;

                return GetChecked();
            }
            set
            {
                if (!TableLayout.Forms.ContainsKey(formId))
                    _checked = value;
                else
                {
                    SetChecked(value);
                }
            }
        }

        private bool GetChecked()
        {
            bool finished = false;
            string result = string.Empty;

            // For Id "c1" this gives "{GetChecked}c1".
            string request = "{GetChecked}" + Id;

            // The handler is added before the request is raised, so a reply given while the
            // request is sent is read, and it is removed when the read ends.
            TableLayout.OnReceiveRequestEventHandler handler = (formId, controlId, res) =>
            {
                // Every reply for every control reaches this handler, so only one matching both
                // form and control is kept.
                if (this.formId == formId && controlId == Id)
                {
                    result = res;
                    finished = true;
                }
            };
            TableLayout.OnReceiveRequest += handler;
            TableLayout.RaiseOnSendRequest(this.formId, Id, request);

            //Wait for response
            for (int i = 0; finished == false && i <= 2000; i += 25)
                Task.Delay(25).Wait();
            // The loop runs at most 81 times (i = 0 to 2000 in steps of 25), about two seconds,
            // and stops early once finished is set.
            TableLayout.OnReceiveRequest -= handler;

            // If no reply came, result is still empty and bool.Parse throws a FormatException.
            return bool.Parse(result);
        }

        private void SetChecked(bool value)
        {
            // bool.ToString gives "True", so ToLower makes Id "c1" with true into
            // "{SetChecked}c1\ntrue".
            string request = "{SetChecked}" + Id + "\n" + value.ToString().ToLower();
            TableLayout.RaiseOnSendRequest(formId, Id, request);
        }
    }
}
