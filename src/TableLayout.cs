/*
 * Builds an HTML form from controls placed on a row and column grid, hands it to the host shell
 * for display, and routes events from the page back to the controls. Callers add controls with the
 * Add methods, which register each one under its id and stamp it with the form id. Show renders
 * the page with GenerateHtml, registers the form in the static Forms table, and sends a serialized
 * start record with the HTML plus any grid assets and styles. It returns a task that completes
 * when a "close" request for this form arrives. GenerateHtml lays out one table cell per grid
 * position, renders each control through GetControlHtml, then rewrites the rendered tags with
 * regexes to inject Native.raiseEvent handlers. Page events come back through the static
 * RaiseHtmlEvent, which looks up the form and control in Forms; grid cell edits come back through
 * MakeDgvDataChange.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AndroidHtmlControls.Controls;
using AndroidHtmlControlsLib.Controls;
using AndroidHtmlUi.Controls;
using CSharp_Shell;
using Newtonsoft.Json;

namespace AndroidHtmlUi
{
    /// <summary>
    /// Instance state is one form's control table and Id. The static state (Forms, OnSendRequest
    /// and OnReceiveRequest) is shared by every form in the process, so a handler on a request
    /// event sees requests for all forms and must filter by form id itself.
    /// </summary>
    public class TableLayout
    {
        /// <summary>
        /// Both delegate shapes carry the form id, the control id and the request text; Show
        /// listens through OnReceiveRequest for the "close" request of its own form.
        /// </summary>
        public delegate void OnReceiveRequestEventHandler(string formId, string controlId, string request);
        public delegate void OnSendRequestEventHandler(string formId, string controlId, string request);
        public static event OnSendRequestEventHandler OnSendRequest;
        /// <summary>
        /// Invokes the OnSendRequest subscribers synchronously on the caller's thread; with no
        /// subscribers the request is silently dropped.
        /// </summary>
        public static void RaiseOnSendRequest(string formId, string controlId, string request)
        {
            if (OnSendRequest != null)
            {
                OnSendRequest(formId, controlId, request);
            }
        }
        /// <summary>
        /// Writes an edited grid cell back into the DataTable behind a DataGridView. The Forms and
        /// Controls lookups and the cast run outside the try, so an unknown form or control id
        /// throws KeyNotFoundException to the caller, and a non-grid control throws
        /// InvalidCastException. Failures inside the try, such as a row or column index out of
        /// range or an unconvertible value, are shown to the user as a long toast instead of
        /// propagating.
        /// </summary>
        public static void MakeDgvDataChange(string formId, string id, int rown, int coln, object oldValue, object newValue)
        {
            var dgv = (DataGridView)Forms[formId].Controls[id];
            try
            {
                var dt = dgv.DataSource;
                // UserEditing stays set for the whole write and is cleared in the finally block,
                // so it is reset even when parsing or conversion throws.
                dgv.UserEditing = true;
                // The column's declared type. Values other than float, double and decimal are
                // converted to it, so an empty (DBNull) cell can be edited too.
                var columnType = dt.Columns[coln].DataType;
                // newValue must not be null: GetType on null throws NullReferenceException, which
                // the catch turns into a toast.
                var newValueType = newValue.GetType();
                if (newValueType == typeof(float))
                {
                    // float, double and decimal values are round-tripped through their string form
                    // and parsed with the invariant culture. They are stored with their own type
                    // rather than being converted to the column's type.
                    dt.Rows[rown][coln] = float.Parse(newValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                else if (newValueType == typeof(double))
                {
                    dt.Rows[rown][coln] = double.Parse(newValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                else if (newValueType == typeof(decimal))
                {
                    dt.Rows[rown][coln] = decimal.Parse(newValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
                }
                else
                {
                    // Every other value is converted to the column type. For example, the string
                    // "42" becomes the int 42 for an Int32 column. Convert.ChangeType throws
                    // FormatException or InvalidCastException when no conversion exists, and that
                    // ends in the toast.
                    dt.Rows[rown][coln] = Convert.ChangeType(newValue, columnType);
                }
            }
            catch (Exception e)
            {
                Toast.Show(e.Message, Toast.ToastLength.Long);
            }
            finally
            {
                dgv.UserEditing = false;
            }
        }
        public static event OnReceiveRequestEventHandler OnReceiveRequest;
        /// <summary>
        /// Entry point for requests coming from the page. Show subscribes here to detect "close".
        /// Handlers run synchronously in subscription order on the caller's thread.
        /// </summary>
        public static void RaiseOnReceiveRequest(string formId, string controlId, string request)
        {
            if (OnReceiveRequest != null)
            {
                OnReceiveRequest(formId, controlId, request);
            }
        }
        public static int EventListenerPort { get; } = 2543;
        /// <summary>
        /// Dispatches an event reported by the page for a given form. The work runs on a
        /// thread-pool task whose result is discarded, so the caller never sees exceptions from an
        /// unknown form or control id, a failed cast, or bool.Parse on a value other than true or
        /// false. Event types other than click, change and checkedchange are ignored.
        /// </summary>
        public static void RaiseHtmlEvent(string form, string elemId, string type, string value)
        {
            _ = Task.Factory.StartNew(() =>
            {
                var cont = Forms[form].Controls[elemId];
                if (type == "click")
                {
                    cont.RaiseClickEvent();
                }
                else if (type == "change")
                {
                    // A change value is passed on as raw text. For a select it is the selected
                    // index, and for other inputs it is this.value from the page.
                    var ev = new Event
                    {
                        ElementId = elemId,
                        EventType = type,
                        Value = value
                    };
                    cont.RaiseChangeEvent(ev);
                }
                else if (type == "checkedchange")
                {
                    // checkedchange is only injected for radio and checkbox inputs, whose controls
                    // are cast to HtmlControlCheckable. The value is this.checked.toString() from
                    // the page ("true" or "false"), which bool.Parse accepts regardless of case.
                    var cb = (HtmlControlCheckable)cont;
                    var ev = new CheckedEvent
                    {
                        ElementId = elemId,
                        EventType = type,
                        Checked = bool.Parse(value)
                    };
                    cb.RaiseCheckedChangeEvent(ev);
                }
            });
        }

        /// <summary>
        /// Registry of the forms currently shown, keyed by Id. Show adds a form and its completion
        /// task removes it after close. Its Count is also used as the port offset in the generated
        /// handlers and in the start record.
        /// </summary>
        public static Dictionary<string, TableLayout> Forms = new Dictionary<string, TableLayout>();
        public string Id { get; private set; }
        /// <summary>
        /// Controls keyed by their Id. GenerateHtml enumerates it to lay out the table, and the
        /// event dispatchers look controls up in it by the element id the page reports.
        /// </summary>
        public Dictionary<string, HtmlControl> Controls = new Dictionary<string, HtmlControl>();
        /// <summary>
        /// Format pattern for an opening tag, where {0} is the tag name. The .* is greedy and does
        /// not cross newlines, so a match runs from "&lt;input " to the last "&gt;" on the same
        /// line. For a radio or checkbox, that means up to the closing label tag.
        /// </summary>
        string tagRegex = "<{0} .*>";
        /// <summary>
        /// Matches id= followed by a quoted value. Group 1 captures the opening quote and \1
        /// requires the same quote to close it. The lookahead (?=(\\?)) captures an optional
        /// backslash in group 2, which \2 then consumes together with the next character, so an
        /// escaped quote does not end the value. Only the first id= in a tag match is used; for a
        /// radio that is the inner input's id, because the match starts at "&lt;input ", after the
        /// label's id.
        /// </summary>
        string idRegex = "id=([\"'])(?:(?=(\\\\?))\\2.)*?\\1";
        string typeRegex = "type=([\"'])(?:(?=(\\\\?))\\2.)*?\\1";
        /// <summary>
        /// The id must be unique among the forms currently shown, because Show throws if Forms
        /// already holds it. Two forms created with the default "Form" cannot be open at once.
        /// </summary>
        public TableLayout(string id = "Form")
        {
            Id = id;
        }

        /// <summary>
        /// Stamps the control with this form's id before registering it. Controls.Add throws
        /// ArgumentException when the id is already used on this form.
        /// </summary>
        private void Add(HtmlControl cont)
        {
            cont.formId = Id;
            Controls.Add(cont.Id, cont);
        }
        /// <summary>
        /// Displays the form and returns a task that finishes when the page sends "close" for this
        /// Id. Calling Show again while the form is open throws ApplicationException, because the
        /// id is still registered.
        /// </summary>
        public Task Show()
        {
            // The HTML is generated before this form is added to Forms. Forms.Count inside
            // GenerateHtml therefore counts only the forms already open, e.g. 0 when this is the
            // first.
            var html = GenerateHtml();
            try
            {
                // Dictionary.Add throws on a duplicate key. Any exception here is rethrown as
                // ApplicationException naming the id.
                Forms.Add(Id, this);
            }
            catch
            {
                throw new ApplicationException(string.Format("'{0}' is already an existing layout\nUse new TableLayout(\"UniqueId\"))", Id));
            }
            // PortOffset is the number of registered forms after this one was added, e.g. 1 when
            // it is the only open form.
            var data = new FormStartInfo
            {
                Id = Id,
                PortOffset = Forms.Count,
                UiHtml = html
            };
            // Grids need the EditableGrid scripts and stylesheet loaded by the page, plus one
            // style block per grid; forms without grids send neither.
            var dgvs = Controls.Values.Where(x => x.Type == "datagridview");
            if (dgvs != null && dgvs.Count() > 0)
            {
                data.AssetsToLoad.Add("EditableGrid/editablegrid.js");
                data.AssetsToLoad.Add("EditableGrid/editablegrid_renderers.js");
                data.AssetsToLoad.Add("EditableGrid/editablegrid_editors.js");
                data.AssetsToLoad.Add("EditableGrid/editablegrid_utils.js");
                data.AssetsToLoad.Add("EditableGrid/editablegrid_charts.js");
                data.AssetsToLoad.Add("EditableGrid/editablegrid_renderers.js");
                data.AssetsToLoad.Add("EditableGrid/editablegrid.css");
                foreach (var item in dgvs)
                {
                    var dgv = (DataGridView)item;
                    // The grid id becomes the class selector, e.g. grid "dg1" gives .dg1{...}.
                    // Each column then adds an .editablegrid-<name> rule using only the text
                    // before the first space, so a column named "Unit Price" yields
                    // .editablegrid-Unit.
                    var style = "<style>.ID{color:white; border-collapse: collapse; border: 1px solid black}\n".Replace("ID", item.Id);
                    foreach (System.Data.DataColumn col in dgv.DataSource.Columns)
                    {
                        style += ".editablegrid-COL{border: 1px solid black}\n".Replace("COL", col.ColumnName.Split(' ')[0]);
                    }
                    style += "</style>\n";
                    if (!dgv.CellBorder)
                    {
                        // Without CellBorder, every "border: 1px solid black" in the block, in
                        // both the table rule and the column rules, becomes "border: none".
                        style = style.Replace("border: 1px solid black", "border: none");
                    }
                    data.StyleToRun.Add(style);
                }
            }
            // The start record is serialized with Json.NET and sent to the host shell as a single
            // command string behind the {StartHtmlUI} marker.
            var json = JsonConvert.SerializeObject(data);
            CSharp_Shell.Console.ExecCommand("{StartHtmlUI}" + json);
            // Close detection works by the handler setting this event, which releases the wait
            // inside the returned task. The handler is subscribed only after the start command has
            // been sent.
            ManualResetEventSlim mre = new ManualResetEventSlim(false);
            OnReceiveRequestEventHandler close = (string formId, string controlId, string res) =>
            {
                // Ignores requests for other forms and any text other than exactly "close".
                if (Id == formId && res == "close") mre.Set();
            };
            OnReceiveRequest += close;
            // The task blocks a thread-pool thread until close. It then unsubscribes the handler
            // and removes the form from Forms, so the same Id can be shown again. The event object
            // is disposed by the using block last.
            return Task.Factory.StartNew(() =>
            {
                using (mre)
                {
                    mre.Wait();
                    OnReceiveRequest -= close;
                    Forms.Remove(Id);
                }
            });
        }
        /// <summary>
        /// Dispatches an Event to one of this form's own controls. A change whose Value reads
        /// "true" or "false" in any letter case is treated as a checked change, and the control is
        /// cast to HtmlControlCheckable. Other change values go to RaiseChangeEvent, and a null
        /// Value raises nothing. An unknown ElementId throws KeyNotFoundException.
        /// </summary>
        private void RaiseEvent(Event e)
        {
            var cont = Controls[e.ElementId];
            if (e.EventType == "click")
            {
                cont.RaiseClickEvent();
            }
            else if (e.EventType == "change")
            {
                if (e.Value != null)
                {
                    if (e.Value.GetType() == typeof(bool) || e.Value.ToLower() == "true" || e.Value.ToLower() == "false")
                    {
                        var checkb = new CheckedEvent
                        {
                            ElementId = e.ElementId,
                            EventType = e.EventType,
                            Checked = bool.Parse(e.Value)
                        };
                        ((HtmlControlCheckable)cont).RaiseCheckedChangeEvent(checkb);
                    }
                    else
                    {
                        cont.RaiseChangeEvent(e);
                    }
                }
            }
        }



        /// <summary>
        /// Row and column are 1-based grid positions for every Add method. GenerateHtml renders
        /// only positions from 1 up to the largest used, so a control at 0 or below is registered
        /// but never appears. A null table is replaced by an empty DataTable, so Show and
        /// GetControlHtml always have columns to enumerate.
        /// </summary>
        public DataGridView AddDataGridView(string id, int row, int column, System.Data.DataTable dt = null, int pageSize = int.MaxValue)
        {
            if (dt == null) dt = new System.Data.DataTable();
            var cont = new DataGridView(id, row, column)
            {
                DataSource = dt,
                PageSize = pageSize
            };
            Add(cont);
            return cont;
        }
        public Button AddButton(string id, int row, int column, string text = "Button")
        {
            var cont = new Button(id, row, column, "Button")
            {
                Text = text,
            };
            Add(cont);
            return cont;
        }
        public Label AddLabel(string id, int row, int column, string text = "Label")
        {
            var cont = new Label(id, row, column, "Label")
            {
                Text = text,
            };
            Add(cont);
            return cont;
        }
        public Checkbox AddCheckbox(string id, int row, int column, string text = "Checkbox")
        {
            var cont = new Checkbox(id, row, column)
            {
                Text = text,
            };
            Add(cont);
            return cont;
        }
        /// <summary>
        /// Radios sharing a radioGroup are rendered with the same name attribute, so the browser
        /// lets only one of them be checked at a time.
        /// </summary>
        public RadioButton AddRadioButton(string id, int row, int column, string text = "Radio", string radioGroup = "default")
        {
            var cont = new RadioButton(id, row, column, "Radio")
            {
                Text = text,
                RadioGroup = radioGroup
            };
            Add(cont);
            return cont;
        }
        /// <summary>
        /// Rendered as a range input with min, max and value written straight into attributes; the
        /// three values are not checked against each other here.
        /// </summary>
        public TrackBar AddTrackBar(string id, int row, int column, int min = 0, int max = 100, int value = 0)
        {
            var cont = new TrackBar(id, row, column)
            {
                Min = min,
                Max = max,
                Value = value
            };
            Add(cont);
            return cont;
        }
        /// <summary>
        /// Rendered as a number input with these bounds; as with the track bar, the values are not
        /// reconciled here.
        /// </summary>
        public Spinner AddSpinner(string id, int row, int column, double min = 0, double max = 100, double value = 0)
        {
            var cont = new Spinner(id, row, column)
            {
                Min = min,
                Max = max,
                Value = value
            };
            Add(cont);
            return cont;
        }
        /// <summary>
        /// source becomes the img src attribute exactly as given.
        /// </summary>
        public Image AddImageView(string id, int row, int column, string source)
        {
            var cont = new Image(id, row, column)
            {
                Source = source
            };
            Add(cont);
            return cont;
        }
        public EditText AddEditText(string id, int row, int column, string text = "")
        {
            var cont = new EditText(id, row, column)
            {
                Text = text
            };
            Add(cont);
            return cont;
        }

        public EditDate AddEditDate(string id, int row, int column)
        {
            var cont = new EditDate(id, row, column);
            Add(cont);
            return cont;
        }
        /// <summary>
        /// Date is rendered as the input value in year-month-day form with hyphens, which is the
        /// format an HTML date input reads.
        /// </summary>
        public EditDate AddEditDate(string id, int row, int column, DateTime date)
        {
            var cont = new EditDate(id, row, column)
            {
                Date = date,
            };
            Add(cont);
            return cont;
        }
        public EditTime AddEditTime(string id, int row, int column)
        {
            var cont = new EditTime(id, row, column);
            Add(cont);
            return cont;
        }
        /// <summary>
        /// Time is rendered as the input value using the control's own Format string.
        /// </summary>
        public EditTime AddEditTime(string id, int row, int column, DateTime date)
        {
            var cont = new EditTime(id, row, column)
            {
                Time = date,
            };
            Add(cont);
            return cont;
        }
        /// <summary>
        /// The input value is the control's ColorHTML text.
        /// </summary>
        public ColorPicker AddColorPicker(string id, int row, int column)
        {
            var cont = new ColorPicker(id, row, column);
            Add(cont);
            return cont;
        }
        /// <summary>
        /// When true, controls and autoplay become bare attributes on the video tag. A type given
        /// as a bare extension is normalized to a MIME type at render time.
        /// </summary>
        public VideoView AddVideoView(string id, int row, int column, string source, bool controls = true, bool autoplay = false)
        {
            var cont = new VideoView(id, row, column)
            {
                Source = source,
                Controls = controls,
                Autoplay = autoplay
            };
            Add(cont);
            return cont;
        }
        public AudioView AddAudioView(string id, int row, int column, string source, bool controls = true, bool autoplay = false)
        {
            var cont = new AudioView(id, row, column)
            {
                Source = source,
                Controls = controls,
                Autoplay = autoplay
            };
            Add(cont);
            return cont;
        }
        /// <summary>
        /// A null list becomes empty, giving a select with no options. On change the page reports
        /// the selected index, not the item text.
        /// </summary>
        public Combobox AddCombobox(string id, int row, int column, List<string> items = null)
        {
            if (items == null)
            {
                items = new List<string>();
            }
            var cont = new Combobox(id, row, column)
            {
                Items = items
            };
            Add(cont);
            return cont;
        }
        /// <summary>
        /// Reads the whole file and wraps it in the given tag, with the tag lines and the content
        /// on separate lines, e.g. tag "script" gives an opening script tag, the file text and a
        /// closing tag. File.ReadAllText throws if the file is missing.
        /// </summary>
        private string GetFileInTag(string file, string tag)
        {
            string content = File.ReadAllText(file);
            return string.Format("<{0}>\n{1}\n</{0}>", tag, content);
        }
        /// <summary>
        /// Builds the whole page in order: head with fixed styles, an asset marker when a grid
        /// exists, a table of rows by columns, and finally text-level injection of event handlers
        /// into control tags.
        /// </summary>
        public string GenerateHtml()
        {
            var html = new StringBuilder();
            html.AppendLine("<head>");
            html.Append("<meta name='viewport' content='width=device-width, initial-scale=1'>");
            html.AppendLine("<style>");
            html.AppendLine("input, select, option, label { ");
            html.AppendLine("font-size: 14pt;");
            html.AppendLine("min-height: 16pt;");
            html.AppendLine("color: white;");
            html.AppendLine("border-width: 0px 0px 0px 0px;");
            html.AppendLine("margin: 4px 4px 4px 4px;");
            html.AppendLine("}");
            html.AppendLine("body {");
            html.AppendLine("background-color:  rgba(0, 0, 0, 0.8);");
            html.AppendLine("}");
            html.AppendLine("input[type=button] {");
            html.AppendLine("background-color: rgb(168, 168, 168);");
            html.AppendLine("border-width: 0px 0px 0px 0px;");
            html.AppendLine("margin: 6px 6px 6px 6px;");
            html.AppendLine("}");
            html.AppendLine("input[type=text], input[type=date], input[type=time], input[type=number], select{");
            html.AppendLine("background-color: rgba(0, 0, 0, 0);");
            html.AppendLine("border-width: 0px 0px 2px 0px;");
            html.AppendLine("border-color: gray;");
            html.AppendLine("}");
            html.AppendLine("</style>");
            var dgvs = Controls.Values.Where(x => x.Type == "datagridview");
            if (dgvs != null && dgvs.Count() > 0)
            {
                // A literal marker left in the head only when a grid exists. Nothing in this class
                // replaces it; the asset file names travel separately in AssetsToLoad.
                html.AppendLine("{REPLACEMEFORASSETS}");
            }
            html.AppendLine("</head>");
            html.AppendLine("<body>");
            html.Append("<table width='100%'>");
            // The grid is at least one row by one column and grows to the largest Row and Column
            // of any control. For example, controls at (1,1) and (3,2) give 3 rows of 2 cells
            // each, with an empty td at every unused position.
            int maxofcol = 1;
            int maxofrow = 1;
            foreach (var item in Controls.Values)
            {
                if (item.Column > maxofcol)
                {
                    maxofcol = item.Column;
                }
                if (item.Row > maxofrow)
                {
                    maxofrow = item.Row;
                }
            }
            for (int row = 1; row <= maxofrow; row++)
            {
                html.Append("\n<tr>");
                for (int col = 1; col <= maxofcol; col++)
                {
                    // When several controls share a cell, only the first one in dictionary
                    // enumeration order is rendered.
                    var matchingControls = Controls.Where(x => x.Value.Column == col && x.Value.Row == row);
                    if (matchingControls != null && matchingControls.Count() > 0)
                    {
                        var cont = matchingControls.First().Value;
                        string align = string.Empty, valign = string.Empty;
                        // "center" sets both align and valign; "top" and "bottom" set only valign;
                        // "left" and "right" set only align; any other value adds neither
                        // attribute.
                        if (cont.Align == "top" || cont.Align == "bottom" || cont.Align == "center")
                        {
                            valign = string.Format("valign='{0}'", cont.Align);
                        }
                        if (cont.Align == "left" || cont.Align == "right" || cont.Align == "center")
                        {
                            align = string.Format("align='{0}'", cont.Align);
                        }
                        html.Append("\n\t");
                        html.AppendFormat("<td {3} {4} rowspan='{0}' colspan='{1}'>\n\t\t{2}\n\t</td>", cont.RowSpan, cont.ColSpan, GetControlHtml(cont), align, valign);
                    }
                    else
                    {
                        html.Append("\n\t<td></td>");
                    }
                }
                html.Append("\n</tr>");
            }

            html.Append("\n</table>\n</body>");


            var strhtml = html.ToString();
            #region Repair Control HTML Tags
            var types = new List<string>();
            types.Add("input");
            types.Add("img");
            types.Add("video");
            types.Add("audio");
            types.Add("select");
            // Each handler template keeps {0} for the element id and has its literal "portoffset"
            // replaced by the current count of shown forms.
            string htmlEvent_click = " onclick=\"Native.raiseEvent('{0}', 'click', '', 'portoffset');\"".Replace("portoffset", Forms.Count.ToString());
            string htmlEvent_change = " onchange=\"Native.raiseEvent('{0}', 'change', this.value.toString(), 'portoffset');\"".Replace("portoffset", Forms.Count.ToString());
            string htmlEvent_checkedchange = " onchange=\"Native.raiseEvent('{0}', 'checkedchange', this.checked.toString(), 'portoffset');\"".Replace("portoffset", Forms.Count.ToString());
            string htmlEvent_comboboxchange = " onchange=\"Native.raiseEvent('{0}', 'change', this.selectedIndex.toString(), 'portoffset');\"".Replace("portoffset", Forms.Count.ToString());
            foreach (string type in types)
            {
                // Each match is an opening tag from "<type " greedily to the last ">" on its line,
                // found in the page as it stood before this type's replacements began.
                var matches = Regex.Matches(strhtml, string.Format(tagRegex, type));
                foreach (Match match in matches)
                {
                    // The first id= and type= values in the match are taken and stripped of their
                    // prefix and both kinds of quote, e.g. type='checkbox' becomes checkbox. A tag
                    // without one of them yields an empty string, because a failed Match has an
                    // empty Value.
                    var matchType = Regex.Match(match.Value, typeRegex).Value;
                    var matchId = Regex.Match(match.Value, idRegex).Value;
                    matchId = matchId.Replace("id=", string.Empty);
                    matchId = matchId.Replace("\"", string.Empty);
                    matchId = matchId.Replace("'", string.Empty);
                    matchType = matchType.Replace("type=", string.Empty);
                    matchType = matchType.Replace("\"", string.Empty);
                    matchType = matchType.Replace("'", string.Empty);
                    var leadingTag = $"<{type} ";
                    var replaceTag = match.Value;
                    // The click handler is inserted first, right after the tag name. Later Replace
                    // calls still find the same leading "<tag " and put their change handler in
                    // front of it, so an input ends up with onchange before onclick. img, video
                    // and audio get only the click handler.
                    replaceTag = replaceTag.Replace(leadingTag, $"<{type} {string.Format(htmlEvent_click, matchId)}");
                    if (type == "input")
                    {
                        // Radios and checkboxes report this.checked, which RaiseHtmlEvent routes
                        // as checkedchange; all other inputs report this.value as change.
                        if (matchType == "radio" || matchType == "checkbox")
                        {
                            replaceTag = replaceTag.Replace(leadingTag, $"<{type} {string.Format(htmlEvent_checkedchange, matchId)}");
                        }
                        else
                        {
                            replaceTag = replaceTag.Replace(leadingTag, $"<{type} {string.Format(htmlEvent_change, matchId)}");
                        }
                    }
                    else if (type == "select")
                    {
                        // Selects report selectedIndex, so the change value is the option's index
                        // as text, e.g. "2" for the third item.
                        replaceTag = replaceTag.Replace(leadingTag, $"<{type} {string.Format(htmlEvent_comboboxchange, matchId)}");
                    }
                    // String.Replace swaps every occurrence of the matched text across the page,
                    // not just the one at this match's position.
                    strhtml = strhtml.Replace(match.Value, replaceTag);
                }
            }
            #endregion
            return strhtml;
        }
        /// <summary>
        /// Renders one control according to its Type string. Each case casts to the matching class,
        /// so a Type that disagrees with the object's class throws InvalidCastException. Width and
        /// Height are CSS length strings used only when not blank, which gives up to four tag
        /// variants per type.
        /// </summary>
        private string GetControlHtml(HtmlControl cont)
        {
            if (cont.Type == "text")
            {
                var control = (EditText)cont;
                // Flags like disabled become a bare attribute word or an empty string, which only
                // leaves extra spaces in the tag.
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                // PasswordField switches the input type to password, which masks the typed text;
                // the value is still written from Text.
                string type = control.PasswordField ? "password" : "text";
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {4} style='display: inline-block; width: {2}; height: {3};' type='{5}' id='{0}' value='{1}' />", control.Id, control.Text, control.Width, control.Height, disabled, type);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<input {3} style='display: inline-block; width: {2}' type='{4}' id='{0}' value='{1}' />", control.Id, control.Text, control.Width, disabled, type);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {3} style='display: inline-block; height: {2}' type='{4}' id='{0}' value='{1}' />", control.Id, control.Text, control.Height, disabled, type);
                }
                else
                {
                    return string.Format("<input {2} onclick=\"Native.RaiseEvent('{0}', 'click');\" id='{0}' type='{3}' value='{1}' />", control.Id, control.Text, disabled, type);
                }
            }
            else if (cont.Type == "button")
            {
                var control = (Button)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {4} style='display: inline-block; width: {2}; height: {3};' type='button' id='{0}' value='{1}' />", control.Id, control.Text, control.Width, control.Height, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<input {3} style='display: inline-block; width: {2}' type='button' id='{0}' value='{1}' />", control.Id, control.Text, control.Width, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {3} style='display: inline-block; height: {2}' type='button' id='{0}' value='{1}' />", control.Id, control.Text, control.Height, disabled);
                }
                else
                {
                    return string.Format("<input {2} onclick=\"Native.RaiseEvent('{0}', 'click');\" id='{0}' type='button' value='{1}' />", control.Id, control.Text, disabled);
                }
            }
            else if (cont.Type == "label")
            {
                var control = (Label)cont;
                // Labels carry no handlers, because GenerateHtml only rewrites input, img, video,
                // audio and select tags.
                return string.Format("<label id='{0}'>{1}</label>", control.Id, control.Text);
            }
            else if (cont.Type == "image")
            {
                var control = (Image)cont;
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    // The img tag gets align='middle' only in the variants with a size; the
                    // unsized form has neither style nor align.
                    return string.Format("<img style='width: {2}; height: {3};' id='{0}' src='{1}' align='middle' />", control.Id, control.Source, control.Width, control.Height);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<img style='width: {2};' id='{0}' src='{1}' align='middle' />", control.Id, control.Source, control.Width);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<img style='height: {2};' id='{0}' src='{1}' align='middle' />", control.Id, control.Source, control.Height);
                }
                else
                {
                    return string.Format("<img id='{0}' src='{1}' />", control.Id, control.Source);
                }
            }
            else if (cont.Type == "range")
            {
                var control = (TrackBar)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    // In every sized variant, width and height appear both in the inline style and
                    // as plain attributes.
                    return string.Format("<input {6} type='range'  style='display: inline-block; width: {1}; height: {2};'  id='{0}' width='{1}' height='{2}' min='{3}' max='{4}' value='{5}' />", control.Id, control.Width, control.Height, control.Min, control.Max, control.Value, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<input {5} type='range'  style='display: inline-block; width: {1};'  id='{0}' width='{1}' min='{2}' max='{3}' value='{4}' />", control.Id, control.Width, control.Min, control.Max, control.Value, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {5} type='range'  style='display: inline-block; height: {1};'  id='{0}' height='{1}' min='{2}' max='{3}' value='{4}' />", control.Id, control.Height, control.Min, control.Max, control.Value, disabled);
                }
                else
                {
                    return string.Format("<input {1} type='range' id='{0}' min='{2}' max='{3}' value='{4}' />", control.Id, disabled, control.Min, control.Max, control.Value);
                }
            }
            else if (cont.Type == "radio")
            {
                var control = (RadioButton)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                string check = control.Checked ? "checked" : string.Empty;
                // The input is wrapped in a label whose id is the control id prefixed with "lbl",
                // so tapping the text also toggles the radio. The handler injection targets the
                // inner input tag, not the label.
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<label id='lbl{0}'><input {4} {5} type='radio' id='{0}' name='{1}' width='{2}' height='{3}'  />{6}</label>", control.Id, control.RadioGroup, control.Width, control.Height, disabled, check, control.Text);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<label id='lbl{0}'><input {3} {4} type='radio' id='{0}' name='{1}' width='{2}' />{5}</label>", control.Id, control.RadioGroup, control.Width, disabled, check, control.Text);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<label id='lbl{0}'><input {3} {4} type='radio' id='{0}' name='{1}' height='{2}'  />{5}</label>", control.Id, control.RadioGroup, control.Height, disabled, check, control.Text);
                }
                else
                {
                    return string.Format("<label id='lbl{0}'><input {3} {4} type='radio' id='{0}' name='{1}' />{5}</label>", control.Id, control.RadioGroup, control.Text, disabled, check, control.Text);
                }
            }
            else if (cont.Type == "checkbox")
            {
                var control = (Checkbox)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                string check = control.Checked ? "checked" : string.Empty;
                // Same label wrapping as the radio, without a name attribute, so each checkbox
                // toggles independently.
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<label id='lbl{0}'><input {4} {5} type='checkbox' id='{0}' width='{1}' height='{2}'  />{3}</label>", control.Id, control.Width, control.Height, control.Text, disabled, check);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<label id='lbl{0}'><input {3} {4} type='checkbox' id='{0}' width='{1}' />{2}</label>", control.Id, control.Width, control.Text, disabled, check);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<label id='lbl{0}'><input {3} {4} type='checkbox' id='{0}' height='{1}'  />{2}</label>", control.Id, control.Height, control.Text, disabled, check);
                }
                else
                {
                    return string.Format("<label id='lbl{0}'><input {2} {3} type='checkbox' id='{0}'/>{1}</label>", control.Id, control.Text, disabled, check);
                }
            }
            else if (cont.Type == "date")
            {
                var control = (EditDate)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                // The date value uses the year-month-day pattern with hyphens in every variant,
                // regardless of the current culture.
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {4} style='display: inline-block; width: {1}; height: {2};' type='date' id='{0}' width='{1}' height='{2}' value='{3}'  />", control.Id, control.Width, control.Height, control.Date.ToString("yyyy-MM-dd"), disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<input {3} style='display: inline-block; width: {1};' type='date' id='{0}' width='{1}' value='{2}' />", control.Id, control.Width, control.Date.ToString("yyyy-MM-dd"), disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {3} style='display: inline-block; height: {1};' type='date' id='{0}' height='{1}'  value='{2}'/>", control.Id, control.Height, control.Date.ToString("yyyy-MM-dd"), disabled);
                }
                else
                {
                    return string.Format("<input {2} type='date' id='{0}' value='{1}' />", control.Id, control.Date.ToString("yyyy-MM-dd"), disabled);
                }
            }
            else if (cont.Type == "time")
            {
                var control = (EditTime)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                // Time is formatted with control.Format in every variant, so the shown value
                // depends on that string.
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {4} style='display: inline-block; width: {1}; height: {2};' type='time' id='{0}' width='{1}' height='{2}' value='{3}'  />", control.Id, control.Width, control.Height, control.Time.ToString(control.Format), disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<input {3} style='display: inline-block; width: {1};' type='time' id='{0}' width='{1}' value='{2}' />", control.Id, control.Width, control.Time.ToString(control.Format), disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {3} style='display: inline-block; height: {1};' type='time' id='{0}' height='{1}'  value='{2}'/>", control.Id, control.Height, control.Time.ToString(control.Format), disabled);
                }
                else
                {
                    return string.Format("<input {2} type='time' id='{0}' value='{1}' />", control.Id, control.Time.ToString(control.Format), disabled);
                }
            }
            else if (cont.Type == "number")
            {
                var control = (Spinner)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {6} style='display: inline-block; width: {1}; height: {2};' type='number' id='{0}' width='{1}' height='{2}' min='{3}' max='{4}' value='{5}' />", control.Id, control.Width, control.Height, control.Min, control.Max, control.Value, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<input {5} style='display: inline-block; width: {1};' type='number' id='{0}' width='{1}' min='{2}' max='{3}' value='{4}' />", control.Id, control.Width, control.Min, control.Max, control.Value, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {5} style='display: inline-block; height: {1};' type='number' id='{0}' height='{1}' min='{2}' max='{3}' value='{4}' />", control.Id, control.Height, control.Min, control.Max, control.Value, disabled);
                }
                else
                {
                    return string.Format("<input {1} type='number' id='{0}' min='{2}' max='{3}' value='{4}' />", control.Id, disabled, control.Min, control.Max, control.Value);
                }
            }
            else if (cont.Type == "color")
            {
                var control = (ColorPicker)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                // ColorHTML is written unchanged into the value attribute in every variant.
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {4} style='display: inline-block; width: {1}; height: {2};' type='color' id='{0}' width='{1}' height='{2}' value='{3}' />", control.Id, control.Width, control.Height, control.ColorHTML, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<input {3} style='display: inline-block; width: {1};' type='color' id='{0}' width='{1}' value='{2}' />", control.Id, control.Width, control.ColorHTML, disabled);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<input {3} style='display: inline-block; height: {1};' type='color' id='{0}' height='{1}' value='{2}' />", control.Id, control.Height, control.ColorHTML, disabled);
                }
                else
                {
                    return string.Format("<input {1} type='color' id='{0}' value='{2}' />", control.Id, disabled, control.ColorHTML);
                }
            }
            else if (cont.Type == "video")
            {
                var control = (VideoView)cont;
                // A bare extension is normalized to a MIME type and stored back on the control.
                // For example, ".mp4" or " mp4 " becomes "video/mp4"; a blank value or one already
                // starting with "video/" is left alone.
                if (!string.IsNullOrWhiteSpace(control.VideoType) && !control.VideoType.Trim().StartsWith("video/"))
                {
                    control.VideoType = "video/" + control.VideoType.Trim().Replace(".", string.Empty);
                }
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                string autoplay = control.Autoplay ? "autoplay" : string.Empty;
                string controls = control.Controls ? "controls" : string.Empty;
                // The flags are joined with spaces, so a control with all three off contributes
                // only blanks.
                string attributes = string.Format(" {0} {1} {2} ", disabled, autoplay, controls);
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<video {5} style='display: inline-block; width: {3}; height: {4};' id='{0}'  width='{3}' height='{4}'><source src='{1}' type='{2}'></video>", control.Id, control.Source, control.VideoType, control.Width, control.Height, attributes);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<video {4} style='display: inline-block; width: {3};' id='{0}' width='{3}'><source src='{1}' type='{2}'></video>", control.Id, control.Source, control.VideoType, control.Width, attributes);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<video {4} style='display: inline-block; height: {3};' id='{0}' height='{3}'><source src='{1}' type='{2}'></video>", control.Id, control.Source, control.VideoType, control.Height, attributes);
                }
                else
                {
                    return string.Format("<video {3} id='{0}'><source src='{1}' type='{2}'></video>", control.Id, control.Source, control.VideoType, attributes);
                }
            }
            else if (cont.Type == "audio")
            {
                var control = (AudioView)cont;
                // Same normalization as video, e.g. "mp3" becomes "audio/mp3", and the result is
                // stored back on the control.
                if (!string.IsNullOrWhiteSpace(control.AudioType) && !control.AudioType.Trim().StartsWith("audio/"))
                {
                    control.AudioType = "audio/" + control.AudioType.Trim().Replace(".", string.Empty);
                }
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                string autoplay = control.Autoplay ? "autoplay" : string.Empty;
                string controls = control.Controls ? "controls" : string.Empty;
                string attributes = string.Format(" {0} {1} {2} ", disabled, autoplay, controls);
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<audio {5} style='display: inline-block; width: {3}; height: {4};' id='{0}' width='{3}' height='{4}'><source src='{1}' type='{2}'></audio>", control.Id, control.Source, control.AudioType, control.Width, control.Height, attributes);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    return string.Format("<audio {4} style='display: inline-block; width: {3};' id='{0}' width='{3}'><source src='{1}' type='{2}'></audio>", control.Id, control.Source, control.AudioType, control.Width, attributes);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    return string.Format("<audio {4} style='display: inline-block; height: {3};' id='{0}' height='{3}'><source src='{1}' type='{2}'></audio>", control.Id, control.Source, control.AudioType, control.Height, attributes);
                }
                else
                {
                    return string.Format("<audio {3} id='{0}'><source src='{1}' type='{2}'></audio>", control.Id, control.Source, control.AudioType, attributes);
                }
            }
            else if (cont.Type == "select")
            {
                var control = (Combobox)cont;
                string disabled = !control.Enabled ? "disabled" : string.Empty;
                var html = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    html.Append(string.Format("\n\t\t<select {3} style='display: inline-block; width: {1}; height: {2};' id='{0}' width='{1}' height='{2}'>\n", control.Id, control.Width, control.Height, disabled));
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    html.Append(string.Format("\n\t\t<select {2} style='display: inline-block; width: {1};' id='{0}' width='{1}'>\n", control.Id, control.Width, disabled));
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    html.Append(string.Format("\n\t\t<select {2} style='display: inline-block; height: {1};' id='{0}'  height='{1}' >\n", control.Id, control.Height, disabled));
                }
                else
                {
                    html.Append(string.Format("\n\t\t<select {1} id='{0}' >\n", control.Id, disabled));
                }
                // Each item is used as both the option value and its visible text.
                foreach (string item in control.Items)
                {
                    html.AppendFormat("\n\t\t\t<option value='{0}'>{0}</option>", item);
                }
                html.Append("\n\t\t</select>");
                return html.ToString();
            }
            else if (cont.Type == "datagridview")
            {
                // The grid renders as a div with id tablecontent_<id>, followed by an inline
                // script built from GetJavascriptDataFromDt. div is not among the rewritten tag
                // types, so the grid gets no injected handlers.
                var control = (DataGridView)cont;
                var html = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(control.Width) && !string.IsNullOrWhiteSpace(control.Height))
                {
                    html.AppendFormat("\n\t\t<div id='tablecontent_{0}' style='display: inline-block; width: {1}; height: {2};'></div>", control.Id, control.Width, control.Height);
                }
                else if (!string.IsNullOrWhiteSpace(control.Width))
                {
                    html.AppendFormat("\n\t\t<div id='tablecontent_{0}' style='display: inline-block; width: {1};'></div>", control.Id, control.Width);
                }
                else if (!string.IsNullOrWhiteSpace(control.Height))
                {
                    html.AppendFormat("\n\t\t<div id='tablecontent_{0}' style='display: inline-block; height: {1};'></div>", control.Id, control.Height);
                }
                else
                {
                    html.AppendFormat("\n\t\t<div id='tablecontent_{0}'></div>", control.Id);
                }
                html.AppendLine("<script>");
                html.Append(control.GetJavascriptDataFromDt());
                html.AppendLine("</script>");
                return html.ToString();
            }
            // Any Type without a case here produces an empty string, which leaves that table cell
            // empty.
            return string.Empty;
        }

    }
}
