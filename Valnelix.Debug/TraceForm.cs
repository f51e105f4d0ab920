/*
 * Runs one trace window per tag, each on its own background thread with its own message loop. The
 * static _traces map is filled by the form's constructor and emptied when the form closes. Trace
 * turns callers' text into timestamped lines in the form's queue. The form's 50 ms timer drains
 * that queue into the TraceBox unless Hold is checked. Trace also keeps a smoothed
 * milliseconds-per-command figure from the gaps between messages that contain commands.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Valnelix.Debug
{
    public partial class TraceForm : Form
    {
        private static Dictionary<object, TraceForm> _traces = new Dictionary<object, TraceForm>(1);
        private object _tag;
        private bool _quit;
        /// <summary>
        /// Shared between Trace callers and the UI timer; both sides lock it.
        /// </summary>
        internal Queue<string> _messages = new Queue<string>();
        private bool _holdLines = false;
        private static char[] _linebreaks = { '\n', '\r' };
        /// <summary>
        /// Stays 0 until the first accepted sample.
        /// </summary>
        internal int msecperline;

        /// <summary>
        /// Returns true at once for a known tag. Otherwise it starts the window thread, waits 500
        /// ms and reports whether the form registered itself in that time.
        /// </summary>
        public static bool AddTrace(object tag)
        {
            if (_traces.ContainsKey(tag))
                // trace already exists. Don't open second time.
                return true;

            // create thread to start up trace window.
            var t = new Thread(_traceThread) { IsBackground = true };
            // The tag is wrapped in an array because _traceThread takes its first element.
            t.Start(new[] { tag });

            // wait until form is added to _traces
            Thread.Sleep(500);
            return _traces.ContainsKey(tag);
        }

        
        /// <summary>
        /// Starting an hour back makes the first command interval exceed 1000 ms, so that sample is
        /// discarded.
        /// </summary>
        internal System.DateTime _prevMessageDate = System.DateTime.Now.AddHours(-1); // used to calculate millisecond per line
        private bool _forceLineBreaks = true;

        /// <summary>
        /// Opens a window on demand, drops input while more than 10000 lines are queued, and
        /// swallows every exception so callers are never interrupted.
        /// </summary>
        public static void Trace(object tag, string hdr, string msg)
        {
            try
            {
                TraceForm traceForm;
                if (!_traces.TryGetValue(tag, out traceForm))
                {
                    // Ensure Trace is added
                    if (!AddTrace(tag)) return;

                    // Try to get a reference now that it has been added
                    if (!_traces.TryGetValue(tag, out traceForm)) return;
                }

                // quit when more than 10000 lines
                if (traceForm._messages.Count > 10000) return;

                int inscount = 0; // counts the number of PWSerial commands encountered in a message block
                // True only when '<' appears after the first character of hdr.
                bool isPktSrl = hdr.IndexOf('<') > 0;
                if (traceForm._forceLineBreaks)
                {
                    // Splits on CR and LF, dropping empty pieces, so "a\r\nb" yields the lines "a"
                    // and "b". NUL characters are then shown as '.'.
                    var sm = msg.Split(_linebreaks, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (var s in sm)
                    {
                        if (isPktSrl && s.Contains("PutFifoUnicast"))
                            inscount++;
                        var ss = s.Replace('\0', '.');
                        lock (traceForm._messages)
                            traceForm._messages.Enqueue(string.Format("{0:yyyy-MM-dd HH:mm:ss}: {1}: {2}", System.DateTime.Now, hdr, ss));
                    }
                }
                else
                {
                    // Without forced breaks, commands are counted by a different test, once per
                    // message.
                    if (isPktSrl && msg.StartsWith("ember"))
                        inscount++;
                    lock (traceForm._messages)
                        traceForm._messages.Enqueue(string.Format("{0:yyyy-MM-dd HH:mm:ss}: {1}: {2}", System.DateTime.Now, hdr, msg));
                }

                // if any instructions, calculate ms/line, add to queue.
                if (inscount > 0)
                {
                    // The interval is clamped to at least 1 ms.
                    var msecperline = (int)System.Math.Max(System.DateTime.Now.Subtract(traceForm._prevMessageDate).TotalMilliseconds, 1.0d);
                    if (msecperline < 1000)
                        // value on first instructions being send is unrealistically high, so just discard it
                        traceForm.msecperline = traceForm.msecperline == 0 ? msecperline : (int)((99.0 * traceForm.msecperline + msecperline) / 100.0);

                    // Updated even when the sample was discarded, so the next interval is measured
                    // from here.
                    traceForm._prevMessageDate = System.DateTime.Now;
                }

            } catch
            {   

            }
        }

        /// <summary>
        /// Runs on the window's own thread. A tag already in _traces makes Add throw, which
        /// _traceThread catches.
        /// </summary>
        public TraceForm(object tag)
        {
            _tag = tag;
            InitializeComponent();
            Text = tag.ToString();
            tmTrace.Start();
            _traces.Add(_tag, this);
        }

        private void tmTrace_Tick(object sender, System.EventArgs e)
        {
            // Stopping the timer keeps ticks from overlapping while a long drain runs.
            tmTrace.Stop();
            // The lock is held for the whole drain, so Trace callers wait until it finishes.
            lock (_messages)
            {
                tbmsecpline.Text = msecperline.ToString();
                tblinesinqueue.Text = _messages.Count.ToString();
                lbTrace0.SuspendLayout();
                // While held, lines stay queued and only the counters refresh.
                while (!_holdLines && !_quit && _messages.Count > 0)
                {
                    string msg = _messages.Dequeue();
                    if (msg != null)
                        lbTrace0.Write(msg);
                }
                lbTrace0.ResumeLayout();
            }
            tmTrace.Start();
        }

        [System.STAThread]
        private static void _traceThread(object data)
        {
            // Anything other than an object array is ignored.
            if (!(data is object[]))
                return;
            object tag = ((object[])data)[0];
            try
            {
                var tf = new TraceForm(tag);
                System.Windows.Forms.Application.Run(tf);
            }
            catch (System.Exception ex)
            {
            }
        }

        private void TraceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removing the tag lets the next Trace call for it open a new window.
            _traces.Remove(_tag);
        }

        private void ckLineBreaks_CheckedChanged(object sender, System.EventArgs e)
        {
            _forceLineBreaks = ckLineBreaks.Checked;
        }

        private void ckHold_CheckedChanged(object sender, System.EventArgs e)
        {
            _holdLines = ckHold.Checked;
        }

        private void lbTrace0_DoubleClick(object sender, System.EventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(lbTrace0.SelectedItems.Count);

            foreach (var v in lbTrace0.SelectedItems)
            {
                // Each selected line ends up on its own line in the copied text.
                sb.AppendLine(v.ToString());
            }

            Tracing.SetClipboard(sb.ToString());
        }

        private void lbTrace0_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // ctrl+shift+left click = double click
            if (e.Button == MouseButtons.Left
                && (ModifierKeys & Keys.Control) == Keys.Control
                && (ModifierKeys & Keys.Shift) == Keys.Shift)
                lbTrace0_DoubleClick(null, null);
        }
    }
}
