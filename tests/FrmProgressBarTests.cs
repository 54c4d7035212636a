/*
 * Drives FrmProgressBar and ProgrBar the way a host does and checks what the host sees. Each
 * dialog's ProgressChanged and DataReceived handlers write into this instance's lists, and Finish
 * counts endings and sets an event that tests wait on. The tests check that the finish callback
 * runs exactly once in each case: when the job reaches maximum, stops early, throws, or when a
 * tick fails. They also check that closing stops further ticks, that a second Run under a running
 * name is refused, and how a task entry lives from RunTask to CloseAndDispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gizmox.WebGUI.Forms;
using TaskBarEx;
using Xunit;

namespace TaskBarEx.Tests
{
    /// <summary>
    /// Drives the dialog as a host does. Each test uses its own task name, so entries left in
    /// SharedMemory.LstDados by another test are never matched.
    /// </summary>
    public class FrmProgressBarTests
    {
        /// <summary>
        /// Every wait is bounded by this value, so a dialog that never ends fails the test instead
        /// of hanging it.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        private readonly FrmProgressBar dialog;
        /// <summary>
        /// Holds the value the bar had before each change. For example, reports of 40 and then 100
        /// record 0 and then 40.
        /// </summary>
        private readonly List<int> previousValues = new List<int>();
        private readonly List<object> data = new List<object>();
        /// <summary>
        /// A job waits on this until a tick has delivered its data, so a later report cannot
        /// replace the earlier one before it is seen.
        /// </summary>
        private readonly ManualResetEventSlim dataSeen = new ManualResetEventSlim();
        private readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        /// <summary>
        /// Updated with Interlocked because Finish may run on a thread other than the test's.
        /// </summary>
        private int endings;

        /// <summary>
        /// The stand-in timer ticks on its own thread from the dialog's constructor on. One job run
        /// up front does the slow first host lookup and task start-up, so under load the first tick
        /// still comes after Run has made its ProgrBar.
        /// </summary>
        static FrmProgressBarTests()
        {
            new ProgrBar(Guid.NewGuid().ToString(), 100).RunTask(() => { });
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh GUID name
        /// and empty recorders.
        /// </summary>
        public FrmProgressBarTests()
        {
            dialog = NewDialog(Guid.NewGuid().ToString());
        }

        private FrmProgressBar NewDialog(string name)
        {
            var form = new FrmProgressBar(name, "Title");
            // A dialog made here under a shared name writes into the same lists, and
            // ProgrBarOwnsItsEntryUntilClosed relies on this to wait on dataSeen.
            form.ProgressChanged = e => previousValues.Add(e.value);
            form.DataReceived = e => { data.Add(e.data); dataSeen.Set(); };
            return form;
        }

        private void Finish()
        {
            Interlocked.Increment(ref endings);
            ended.Set();
        }

        private void AssertEndedOnce()
        {
            Assert.True(ended.Wait(Bound), "Terminou was not called");
            // Three timer intervals in which a tick still running would call Terminou again.
            Thread.Sleep(300);
            Assert.Equal(1, endings);
        }

        private static string LabelText(Form form)
        {
            // Single throws if the form's child controls hold no Label or more than one.
            return form.Controls.SelectMany(c => c.Controls).OfType<Label>().Single().Text;
        }

        [Fact]
        public void RunShowsTheJobsProgressAndEndsAtMaximum()
        {
            // Set inside the job. The report of 100 must end the dialog while the job is still
            // blocked, so reaching maximum ends it before the job returns.
            bool endedWhileJobRan = false;
            dialog.SetMinMaxProgressBar(0, 100);
            dialog.Run(() =>
            {
                dialog.ReportProgress(40, "first", "at forty");
                Assert.True(dataSeen.Wait(Bound));
                dialog.ReportProgress(100, "last", "done");
                endedWhileJobRan = ended.Wait(Bound);
            }, Finish);

            AssertEndedOnce();
            Assert.True(endedWhileJobRan);
            Assert.Equal("Title", dialog.Text);
            Assert.Equal(100, dialog.GetProgressBar().Value);
            Assert.Equal("done", LabelText(dialog));
            Assert.Equal(new[] { 0, 40 }, previousValues);
            Assert.Equal(new object[] { "first", "last" }, data);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DialogEndsWhenTheJobStopsBeforeMaximum(bool throws)
        {
            dialog.SetMinMaxProgressBar(0, 100);
            dialog.Run(() =>
            {
                dialog.ReportProgress(30, "part", "partway");
                Assert.True(dataSeen.Wait(Bound));
                if (throws) throw new InvalidOperationException("job failed");
            }, Finish);

            AssertEndedOnce();
            Assert.Equal(30, dialog.GetProgressBar().Value);
            // When the job throws, the label shows "Error: " followed by the exception message.
            // Otherwise it keeps the last reported text.
            Assert.Equal(throws ? "Error: job failed" : "partway", LabelText(dialog));
        }

        [Fact]
        public void FailingTickReportsTheCurrentValueAndEnds()
        {
            // Without Run there is no ProgrBar, so the first tick fails.
            dialog.Terminou = Finish;

            AssertEndedOnce();
            // The failing tick reports the current value 0 exactly once, then ends the dialog.
            Assert.Equal(new[] { 0 }, previousValues);
        }

        [Fact]
        public void NoTickRunsAfterTheHostClosesTheDialog()
        {
            var release = new ManualResetEventSlim();
            dialog.SetMinMaxProgressBar(0, 100);
            dialog.Run(() =>
            {
                Assert.True(release.Wait(Bound));
                dialog.ReportProgress(100, "late", "late");
            }, Finish);

            // The dialog is closed while the job is still blocked. After release, the late report
            // must raise no data and no ending; the sleep gives any remaining ticks time to fire.
            dialog.CloseAndDispose();
            release.Set();
            Thread.Sleep(500);

            Assert.Equal(0, endings);
            Assert.Empty(data);
        }

        [Fact]
        public void SecondRunUnderARunningNameIsRefused()
        {
            string name = Guid.NewGuid().ToString();
            var release = new ManualResetEventSlim();
            // This run holds the name until release is set. The finally block sets it so the job
            // thread can finish.
            NewDialog(name).Run(() => release.Wait(Bound), null);
            var second = NewDialog(name);
            try
            {
                var error = Assert.Throws<Exception>(() => second.Run(() => { }, null));
                Assert.Equal("A tarefa está a correr", error.Message);
            }
            finally
            {
                second.CloseAndDispose();
                release.Set();
            }
        }

        [Fact]
        public void ValueBelowMinimumIsIgnored()
        {
            dialog.SetMinMaxProgressBar(10, 100);
            // With a minimum of 10, a report of 5 is ignored. The bar stays at 0 and no change or
            // data is raised, but the job's end still calls Finish.
            dialog.Run(() => dialog.ReportProgress(5, "low", "low"), Finish);

            AssertEndedOnce();
            Assert.Equal(0, dialog.GetProgressBar().Value);
            Assert.Empty(previousValues);
            Assert.Empty(data);
        }

        [Fact]
        public void ProgrBarOwnsItsEntryUntilClosed()
        {
            string name = Guid.NewGuid().ToString();
            // LastOrDefault yields null on a host with no IPv4 address, and the concatenation
            // below then expects the name followed by "ip=" alone.
            var ipv4 = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .LastOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            var release = new ManualResetEventSlim();
            var cancelSeen = new ManualResetEventSlim();
            var pb = new ProgrBar(name, 100);
            SharedMemory.Dados entry = null;
            // entry is assigned only after RunTask returns, but the job reads it only after
            // release, so by then it sees the entry found below.
            pb.RunTask(() =>
            {
                Assert.True(release.Wait(Bound));
                if (entry.cancelar) cancelSeen.Set();
            });

            Assert.True(pb.IsRunning());
            entry = pb.FindTask();
            Assert.Equal(name + "ip=" + ipv4, entry.Name);
            pb.ReportProgress(7);
            pb.SendData("payload");
            // Sets the entry's cancelar flag, which the job reads after release to set cancelSeen.
            pb.CancelarTask();
            Assert.Equal(7, entry.valor);
            Assert.Equal("payload", entry.Data);

            // A dialog whose Run was refused keeps watching the running entry under that name.
            var watcher = NewDialog(name);
            watcher.SetMinMaxProgressBar(0, 100);
            Assert.Throws<Exception>(() => watcher.Run(() => { }, Finish));
            Assert.True(dataSeen.Wait(Bound));
            // Closing twice must not throw. Afterwards the entry is gone and the watching dialog
            // calls Finish exactly once.
            pb.CloseAndDispose();
            pb.CloseAndDispose();

            Assert.False(pb.IsRunning());
            Assert.Null(pb.FindTask());
            AssertEndedOnce();
            release.Set();
            Assert.True(cancelSeen.Wait(Bound));
        }
    }
}
