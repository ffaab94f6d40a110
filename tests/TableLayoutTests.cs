/*
 * Xunit tests that drive TableLayout through five jobs: laying controls out as HTML, handing a
 * shown form to the host, delivering page events, reading and setting a checkbox through host
 * requests, and binding a DataTable to an editable grid. Each test uses its own form id, because
 * shown forms sit in the static Forms keyed by id and showing a second form with a live id throws.
 * Every test that calls Show ends with Close, which sends the close reply and waits for Show's
 * task so the id is free again. Handlers added to the static OnSendRequest are removed in finally
 * blocks so they cannot answer another test's requests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidHtmlUi;
using Newtonsoft.Json;
using Xunit;

// The tests share TableLayout's static Forms and events.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidHtmlUi.Tests
{
    public class TableLayoutTests
    {
        /// <summary>
        /// Sends the close reply with an empty control id and fails the test if Show's task has not
        /// finished within five seconds.
        /// </summary>
        static void Close(string formId, Task shown)
        {
            TableLayout.RaiseOnReceiveRequest(formId, "", "close");
            Assert.True(shown.Wait(5000));
        }

        /// <summary>
        /// Waits up to five seconds for a handler to set its result, so the test does not assume
        /// the event is handled by the time RaiseHtmlEvent returns; a timeout fails instead of
        /// blocking.
        /// </summary>
        static T Result<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(5000));
            return source.Task.Result;
        }

        // Job 1: laying out a form.
        [Fact]
        public void GenerateHtml_PutsEachControlInItsCellWithThePageHandlers()
        {
            var form = new TableLayout("layout");
            form.AddEditText("text", 1, 1, "Ada");
            form.AddButton("button", 1, 2, "OK");
            form.AddLabel("label", 1, 3, "Hello");
            form.AddImageView("image", 2, 1, "a.png");
            form.AddTrackBar("range", 2, 2, 0, 10, 5);
            form.AddRadioButton("radio", 2, 3, "One", "group");
            form.AddCheckbox("checkbox", 3, 1, "Agree");
            form.AddEditDate("date", 3, 2, new DateTime(2021, 3, 3));
            form.AddEditTime("time", 3, 3, new DateTime(2021, 3, 3, 14, 5, 0));
            form.AddSpinner("number", 4, 1);
            form.AddColorPicker("color", 4, 2);
            form.AddVideoView("video", 4, 3, "a.mp4");
            form.AddAudioView("audio", 5, 1, "a.mp3");
            form.AddCombobox("select", 5, 3, new List<string> { "Apple", "Pear" });

            var html = form.GenerateHtml();
            // Singleline lets the lazy .*? run across lines inside a cell while still stopping at
            // that cell's own </td>.
            var cells = Regex.Matches(html, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline);
            // Cells in row-major order; row 5 has nothing at column 2, so that cell, marked null
            // here, must be an empty <td></td>.
            var expected = new[] { "text", "button", "label", "image", "range", "radio", "checkbox", "date", "time", "number", "color", "video", "audio", null, "select" };
            Assert.Equal(expected.Length, cells.Count);
            // One <tr> per grid row, the highest row used being 5.
            Assert.Equal(5, Regex.Matches(html, "<tr>").Count);
            for (int i = 0; i < expected.Length; i++)
            {
                if (expected[i] == null)
                    Assert.Equal("<td></td>", cells[i].Value);
                else
                    Assert.Contains("id='" + expected[i] + "'", cells[i].Value);
            }
            // The date 2021-03-03 is written as yyyy-MM-dd, and 14:05:00 through EditTime's
            // default HH:mm format as 14:05.
            Assert.Contains("value='2021-03-03'", html);
            Assert.Contains("value='14:05'", html);
            // Each kind of event hands the host a different page value: nothing for a click, the
            // text for a change, the checked flag for a checkbox or radio, and the selected index
            // for a select.
            Assert.Contains("Native.raiseEvent('button', 'click', ''", html);
            Assert.Contains("Native.raiseEvent('text', 'change', this.value.toString()", html);
            Assert.Contains("Native.raiseEvent('checkbox', 'checkedchange', this.checked.toString()", html);
            Assert.Contains("Native.raiseEvent('radio', 'checkedchange', this.checked.toString()", html);
            Assert.Contains("Native.raiseEvent('select', 'change', this.selectedIndex.toString()", html);
            Assert.Contains("id='video'><source src='a.mp4'", html);
            Assert.Contains("id='audio'><source src='a.mp3'", html);
        }

        [Fact]
        public void GenerateHtml_KeepsARadiosGroupAndSizeWhenASizeIsSet()
        {
            var form = new TableLayout("radios");
            // Width and Height go on different radios to check each attribute alone and both
            // together, always after the group name.
            form.AddRadioButton("both", 1, 1, "One", "g").Width = "50px";
            form.Controls["both"].Height = "20px";
            form.AddRadioButton("wide", 1, 2, "Two", "g").Width = "50px";
            form.AddRadioButton("tall", 1, 3, "Three", "g").Height = "20px";

            var html = form.GenerateHtml();

            Assert.Contains("id='both' name='g' width='50px' height='20px'", html);
            Assert.Contains("id='wide' name='g' width='50px'", html);
            Assert.Contains("id='tall' name='g' height='20px'", html);
        }

        [Fact]
        public void GenerateHtml_WritesTheColourOfAPickerWithNoSize()
        {
            var form = new TableLayout("colour");
            form.AddColorPicker("color", 1, 1).ColorHTML = "#ff0000";

            Assert.Contains("value='#ff0000'", form.GenerateHtml());
        }

        // Job 2: showing a form to the host and closing it.
        [Fact]
        public void Show_HandsThePageToTheHostAndFreesTheIdOnClose()
        {
            var table = new DataTable();
            table.Columns.Add("Unit Price", typeof(double));
            var form = new TableLayout("shown");
            form.AddDataGridView("grid", 1, 1, table);
            // Show writes its start message to standard output, so it is captured in a
            // StringWriter, and the console is restored even if Show throws.
            var host = new StringWriter();
            var console = Console.Out;
            Console.SetOut(host);
            Task shown;
            try
            {
                shown = form.Show();
            }
            finally
            {
                Console.SetOut(console);
            }

            var sent = host.ToString().Trim();
            Assert.StartsWith("{StartHtmlUI}", sent);
            // What follows the {StartHtmlUI} prefix is FormStartInfo as JSON.
            var info = JsonConvert.DeserializeObject<FormStartInfo>(sent.Substring("{StartHtmlUI}".Length));
            Assert.Equal("shown", info.Id);
            // PortOffset is expected to equal the number of registered forms, which now includes
            // this one.
            Assert.Equal(TableLayout.Forms.Count, info.PortOffset);
            Assert.Contains("id='tablecontent_grid'", info.UiHtml);
            Assert.Contains("EditableGrid/editablegrid.js", info.AssetsToLoad);
            // The grid's styles arrive as the first StyleToRun entry; for the column "Unit Price"
            // a rule for editablegrid-Unit is expected.
            Assert.Contains(".grid{", info.StyleToRun[0]);
            Assert.Contains(".editablegrid-Unit{", info.StyleToRun[0]);
            Action showAgain = () => new TableLayout("shown").Show();
            // A second form with an id that is still open must throw ApplicationException.
            Assert.Throws<ApplicationException>(showAgain);

            Close("shown", shown);
            // Once closed, the id is gone from Forms and can be shown again; that new form is
            // closed straight away.
            Assert.False(TableLayout.Forms.ContainsKey("shown"));
            Close("shown", new TableLayout("shown").Show());
        }

        // Job 3: delivering the page's events.
        [Fact]
        public void RaiseHtmlEvent_ReachesTheControlsHandlers()
        {
            var form = new TableLayout("events");
            var clicked = new TaskCompletionSource<bool>();
            var changed = new TaskCompletionSource<string>();
            var checkedChanged = new TaskCompletionSource<bool>();
            // TrySetResult rather than SetResult, so a repeated delivery of the same event cannot
            // throw inside the handler.
            form.AddButton("ok", 1, 1).OnClick += (s, e) => clicked.TrySetResult(true);
            form.AddEditText("name", 1, 2).OnChange += (s, e) => changed.TrySetResult(e.Value);
            form.AddCheckbox("agree", 1, 3).OnCheckedChange += (s, e) => checkedChanged.TrySetResult(e.Checked);
            var shown = form.Show();

            // Events are addressed by form id, control id and event kind, with the page's value
            // passed as text.
            TableLayout.RaiseHtmlEvent("events", "ok", "click", "");
            TableLayout.RaiseHtmlEvent("events", "name", "change", "Grace");
            TableLayout.RaiseHtmlEvent("events", "agree", "checkedchange", "true");

            Assert.True(Result(clicked));
            Assert.Equal("Grace", Result(changed));
            Assert.True(Result(checkedChanged));
            Close("events", shown);
        }

        // Job 4: a checkbox's state, local before Show and on the page after it.
        [Fact]
        public void Checked_IsLocalBeforeShowAndAskedOfThePageAfter()
        {
            var form = new TableLayout("checked");
            var agree = form.AddCheckbox("agree", 1, 1);
            // Before Show, Checked is held locally and sends the host nothing.
            agree.Checked = true;
            Assert.True(agree.Checked);
            var requests = new List<string>();
            // This host records every request and answers only {GetChecked}, from another task,
            // with "false", which overrides the locally set true.
            TableLayout.OnSendRequestEventHandler host = (formId, controlId, request) =>
            {
                requests.Add(request);
                if (request.StartsWith("{GetChecked}"))
                    Task.Run(() => TableLayout.RaiseOnReceiveRequest(formId, controlId, "false"));
            };
            TableLayout.OnSendRequest += host;
            var shown = form.Show();
            try
            {
                // After Show the read goes to the host and returns false even though true was set
                // before.
                Assert.False(agree.Checked);
                // The write sends {SetChecked}, the control id, a newline and the value, and waits
                // for no reply.
                agree.Checked = true;
            }
            finally
            {
                TableLayout.OnSendRequest -= host;
            }

            // Exactly two requests, read then write; nothing was sent before Show.
            Assert.Equal(new[] { "{GetChecked}agree", "{SetChecked}agree\ntrue" }, requests);
            Close("checked", shown);
        }

        [Fact]
        public void Checked_ReadsAReplyGivenWhileTheRequestIsSent()
        {
            var form = new TableLayout("replied");
            var agree = form.AddCheckbox("agree", 1, 1);
            // This host replies inside the send itself, so the reply arrives before Checked begins
            // to wait; the test checks that it is still read.
            TableLayout.OnSendRequestEventHandler host = (formId, controlId, request) =>
                TableLayout.RaiseOnReceiveRequest(formId, controlId, "true");
            TableLayout.OnSendRequest += host;
            var shown = form.Show();
            try
            {
                Assert.True(agree.Checked);
            }
            finally
            {
                TableLayout.OnSendRequest -= host;
            }
            Close("replied", shown);
        }

        // Job 5: a DataTable as an editable grid.
        [Fact]
        public void DataGridView_CarriesTheTableAndTakesThePagesEdits()
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            table.Columns.Add("Price", typeof(double));
            table.Rows.Add("Apples", 3, 1.0);
            var form = new TableLayout("grid");
            // The page size, 10, must appear in the generated script as pageSize.
            form.AddDataGridView("fruit", 1, 1, table, 10);

            var html = form.GenerateHtml();
            // Qty, an int column, is described to the grid as datatype integer, its label taken
            // from the caption, which here is the column name.
            Assert.Contains("{\"name\":\"Qty\",\"label\":\"Qty\",\"datatype\":\"integer\",\"editable\":true}", html);
            // Row 0 goes out with id 0 and its values keyed by column name; the double 1.0
            // serialises as 1.0.
            Assert.Contains("{\"id\":0,\"values\":{\"Name\":\"Apples\",\"Qty\":3,\"Price\":1.0}}", html);
            Assert.Contains("new EditableGrid('fruit', { pageSize: 10,", html);
            // The form id 'grid' and the grid id 'fruit' are written into the page's edit
            // callback.
            Assert.Contains("Native.makeDgvDataChange('grid', 'fruit', rowIndex, columnIndex, oldValue, newValue)", html);
            Assert.Contains("grid.renderGrid('tablecontent_fruit', 'fruit');", html);

            var shown = form.Show();
            // Row 0, column 2 (Price) becomes the double 2.5; column 1 (Qty) goes from 3 to 7;
            // then "abc" does not parse as an int and Qty stays 7.
            TableLayout.MakeDgvDataChange("grid", "fruit", 0, 2, 1.0, "2.5");
            TableLayout.MakeDgvDataChange("grid", "fruit", 0, 1, 3, "7");
            TableLayout.MakeDgvDataChange("grid", "fruit", 0, 1, 7, "abc");
            // The table is checked only after Close, once Show's task has finished.
            Close("grid", shown);

            Assert.Equal(2.5, table.Rows[0]["Price"]);
            Assert.Equal(7, table.Rows[0]["Qty"]);
        }

        [Fact]
        public void MakeDgvDataChange_FillsAnEmptyCell()
        {
            var table = new DataTable();
            table.Columns.Add("Qty", typeof(int));
            // One row whose only cell is DBNull.
            table.Rows.Add(DBNull.Value);
            var form = new TableLayout("empty");
            form.AddDataGridView("fruit", 1, 1, table);
            var shown = form.Show();

            // An empty cell's old value is null; "4" still parses as an int and fills it.
            TableLayout.MakeDgvDataChange("empty", "fruit", 0, 0, null, "4");
            Close("empty", shown);

            Assert.Equal(4, table.Rows[0]["Qty"]);
        }
    }
}
