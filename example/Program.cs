using System;
using System.Threading;
using TaskBarEx;

namespace TaskBarEx.Example
{
    /// <summary>
    /// Does the host's part: opens the dialog for the items on the command line, runs a job that
    /// reports each one, and exits when the dialog calls the finish callback.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] items)
        {
            var ended = new ManualResetEvent(false);
            var dialog = new FrmProgressBar("example", "Processing items");
            dialog.SetMinMaxProgressBar(0, items.Length);
            dialog.ProgressChanged = e => Console.WriteLine("progress: bar was at " + e.value);
            dialog.DataReceived = e => Console.WriteLine("data: " + e.data);
            dialog.Run(() =>
            {
                for (int i = 1; i <= items.Length; i++)
                {
                    dialog.ReportProgress(i, items[i - 1], "item " + i + " of " + items.Length);
                    Thread.Sleep(300);
                }
            }, () =>
            {
                Console.WriteLine("job ended");
                ended.Set();
            });
            ended.WaitOne();
        }
    }
}
