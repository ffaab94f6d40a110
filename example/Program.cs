/*
 * Builds a form with a text box, a button, a checkbox, a two-radio group, a combobox and a grid
 * over a two-row DataTable, and prints from its handlers. After Show it raises page events and
 * grid edits directly, sends the close reply, waits for Show's task and prints the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using AndroidHtmlUi;

// Plays the host shell's part: shows a form, then does what its page would.
var table = new DataTable();
table.Columns.Add("Name", typeof(string));
table.Columns.Add("Qty", typeof(int));
table.Rows.Add("Apples", 3);
table.Rows.Add("Pears", 5);

var form = new TableLayout("Demo");
var name = form.AddEditText("name", 1, 1, "Ada");
var ok = form.AddButton("ok", 1, 2, "OK");
var agree = form.AddCheckbox("agree", 2, 1, "I agree");
var small = form.AddRadioButton("small", 3, 1, "Small", "size");
form.AddRadioButton("large", 3, 2, "Large", "size");
var fruit = form.AddCombobox("fruit", 4, 1, new List<string> { "Apple", "Pear" });
form.AddDataGridView("grid", 5, 1, table);

name.OnChange += (s, e) => Console.WriteLine("name changed: " + e.Value);
ok.OnClick += (s, e) => Console.WriteLine("ok clicked");
fruit.OnChange += (s, e) => Console.WriteLine("fruit index: " + e.Value);
agree.OnCheckedChange += (s, e) => Console.WriteLine("agree checked: " + e.Checked);
small.OnCheckedChange += (s, e) => Console.WriteLine("small checked: " + e.Checked);

// The host answers a {GetChecked} request from its own task, as the page replies.
TableLayout.OnSendRequest += (formId, controlId, request) =>
{
    Console.WriteLine("host got request: " + request);
    if (request.StartsWith("{GetChecked}"))
        Task.Run(() => TableLayout.RaiseOnReceiveRequest(formId, controlId, "true"));
};

var shown = form.Show();
void Page(string id, string type, string value)
{
    TableLayout.RaiseHtmlEvent("Demo", id, type, value);
    // Pause so each handler can print before the next event is raised; the tests also wait for
    // handlers rather than expect them to have run when the call returns.
    Thread.Sleep(100);
}
Page("ok", "click", "");
Page("name", "change", "Grace");
// "1" is the selected index as text, here Pear.
Page("fruit", "change", "1");
Page("small", "checkedchange", "true");
// Read after Show, so Checked asks the host, and the handler above answers "true".
Console.WriteLine("agree.Checked on the page: " + agree.Checked);
TableLayout.MakeDgvDataChange("Demo", "grid", 0, 1, 3, "7");
// "abc" does not parse as an int, so Pears keeps 5, while the edit above turns Apples' 3 into 7.
TableLayout.MakeDgvDataChange("Demo", "grid", 1, 1, 5, "abc");
TableLayout.RaiseOnReceiveRequest("Demo", "", "close");
shown.Wait();
foreach (DataRow row in table.Rows)
    Console.WriteLine(row["Name"] + ": " + row["Qty"]);
