/*
 * Property bags carry event data: form, control, type and text value; element id with a text
 * value; or a bool checked state that HtmlControlCheckable passes to its subscribers.
 */
namespace AndroidHtmlUi
{
    public class HtmlEventArgs
    {
        public string FormId { get; set; }
        public string ControlId { get; set; }
        public string EventType { get; set; }
        public string Value { get; set; }
    }

    public class Event
    {
        public string Value { get; set; }
        public string EventType { get; set; }
        public string ElementId { get; set; }
    }

    public class CheckedEvent
    {
        public bool Checked { get; set; }
        public string EventType { get; set; }
        public string ElementId { get; set; }
    }
}
