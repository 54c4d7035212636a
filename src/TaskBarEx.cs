/*
 * Runs a delegate on a background task and shows its progress in a dialog. Run creates a ProgrBar,
 * which adds a SharedMemory.Dados entry to the shared list. The entry's name is the task name plus
 * the machine's IPv4 address. The job writes a value, data and a message into that entry through
 * ReportProgress. The form's 100 ms timer finds the entry by name, updates the bar and label, and
 * raises ProgressChanged and DataReceived when the value changes. It closes the dialog and calls
 * Terminou when the value reaches Maximum, when the entry is gone, or when a tick fails.
 */
using Gizmox.WebGUI.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Gizmox.WebGUI.Forms;

namespace TaskBarEx
{
    public static class SharedMemory
    {
        /// <summary>
        /// Process-wide list of job entries, matched by Name; RunTask refuses to add a second entry
        /// under a name already present.
        /// </summary>
        public static List<Dados> LstDados;
        /// <summary>
        /// Holds one job's state: the job writes valor, Data and Mensagem, the dialog's timer reads
        /// them, and CancelarTask sets cancelar.
        /// </summary>
        public class Dados
        {
            public string Name;
            public int valor;
            public object Data;
            public string Mensagem;
            public bool cancelar;
        }
    }

    public class MProgressValueEventArgs: EventArgs
    {
        public int value { get; set; }

        public MProgressValueEventArgs(int value)
        {
            this.value = value;
        }
    }

    public class MDataReceivedEventArgs : EventArgs
    {
        public object data { get; set; }

        public MDataReceivedEventArgs(object data)
        {            
            this.data = data;
        }
    }

    public partial class FrmProgressBar : Form
    {
        private Gizmox.WebGUI.Forms.Timer Timer1;        
        /// <summary>
        /// Run sets this from finishTask; it is called after the dialog closes, on each path that
        /// ends the polling.
        /// </summary>
        public Action Terminou;
        /// <summary>
        /// Handlers receive the bar's value as it was before the tick applies the new one.
        /// </summary>
        public Action<MProgressValueEventArgs> ProgressChanged;
        public Action<MDataReceivedEventArgs> DataReceived;

        private string TaskName = "";
        private ProgrBar pb;
        /// <summary>
        /// The timer starts polling here. Maximum starts at 0, so the range the completion check
        /// compares against comes from SetMinMaxProgressBar.
        /// </summary>
        public FrmProgressBar(string TaskName, string titulo)
        {
            InitializeComponent();
            SetTitle(titulo);
            Timer1 = new Gizmox.WebGUI.Forms.Timer();
            Timer1.Tick += Timer1_Tick;
            Timer1.Interval = 100;
            Timer1.Start();
            lblMessage.Text = "";
            this.TaskName = TaskName;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 0;
        }

        /// <summary>
        /// Forwards to the ProgrBar created in Run, so it works only after Run; the timer picks the
        /// value up on its next tick.
        /// </summary>
        public void ReportProgress(int value)
        {
            pb.ReportProgress(value);
        }

        public void ReportProgress(int value, object data, string Msg)
        {
            pb.ReportProgress(value, data, Msg);
        }

        /// <summary>
        /// Sets the completion callback, registers the job under this dialog's task name and starts
        /// it. RunTask throws if an entry with that name is already in the shared list.
        /// </summary>
        public void Run(Action task, Action finishTask)
        {
            Terminou = finishTask;
            pb = new ProgrBar(TaskName, Timer1.Interval);
            pb.RunTask(task);
        }

        public void SetMinMaxProgressBar(int Min, int Max)
        {
            progressBar1.Minimum = Min;
            progressBar1.Maximum = Max;
        }

        /// <summary>
        /// A missing entry means the task has finished and removed it. A value below Minimum is
        /// ignored, and a value at or past Maximum ends the dialog. Example with range 0..100:
        /// values 40 then 100 each update the bar and raise both events, and the 100 then closes
        /// the dialog and calls Terminou.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                var mdados = pb.FindTask();
                if (mdados == null)
                {
                    CloseAndDispose();
                    InvokeTerminou();
                    return;
                }
                int valor = mdados.valor;
                if (valor < progressBar1.Minimum) return;
                if (valor != progressBar1.Value)
                {
                    // Raised only when the value differs from the bar, passing the previous bar
                    // value and whatever data the job last wrote.
                    InvokeProgressChanged(progressBar1.Value);
                    InvokeDataReceived(mdados.Data);
                }
                progressBar1.Value = valor;
                lblMessage.Text = mdados.Mensagem;
                if (valor >= progressBar1.Maximum)
                {
                    CloseAndDispose();
                    InvokeTerminou();
                }
            }
            catch 
            {                 
                // Any failure while reading the entry or updating the controls ends the dialog the
                // same way, after reporting the current bar value.
                InvokeProgressChanged(progressBar1.Value);
                CloseAndDispose();
                InvokeTerminou();
            }
        }

        public void InvokeProgressChanged(int value)
        {
            if (ProgressChanged == null) return;
            MProgressValueEventArgs args = new MProgressValueEventArgs(value);
            ProgressChanged.Invoke(args);
        }

        public void InvokeDataReceived(object data)
        {
            if (DataReceived == null) return;
            MDataReceivedEventArgs args = new MDataReceivedEventArgs(data);
            DataReceived.Invoke(args);
        }

        private void InvokeTerminou()
        {
            if (Terminou != null) Terminou.Invoke();
        }

        public ProgressBar GetProgressBar()
        {
            return progressBar1;
        }

        private void SetTitle(string Title)
        {
            this.Text = Title;
        }

        public int GetTimerInterval()
        {
            return Timer1.Interval;
        }

        /// <summary>
        /// Closes the form, then releases its timer and components through Dispose so no further
        /// ticks run.
        /// </summary>
        public void CloseAndDispose()
        {
            this.Close();
            this.Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {   
                if (Timer1 != null)
                {
                    // The handler is detached before the timer stops, so Timer1_Tick no longer
                    // runs after disposal.
                    Timer1.Tick -= Timer1_Tick;
                    Timer1.Stop();
                    Timer1.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Owns one job's shared entry and the background task that fills it; the entry's name ties the
    /// dialog's polling to this job.
    /// </summary>
    public class ProgrBar
    {
        private string TaskName = "";
        /// <summary>
        /// Its token is passed to StartNew; CloseAndDispose cancels and disposes it.
        /// </summary>
        private CancellationTokenSource tkSrc = null;
        /// <summary>
        /// Entry this instance added to the shared list; ReportProgress, SendData and CancelarTask
        /// write into it.
        /// </summary>
        private SharedMemory.Dados shMem = null;
        private int TimerInterval = 100;
        private static object Semaforo = new object();

        public ProgrBar(string TaskName, int timerInterval)
        {
            lock (Semaforo)
            {                
                // The first ProgrBar creates the shared list.
                if (SharedMemory.LstDados == null) SharedMemory.LstDados = new List<SharedMemory.Dados>();
                // The key is the task name, then "ip=", then the local IPv4 text, or nothing after
                // "ip=" when no IPv4 address is found.
                this.TaskName = TaskName + "ip="+MyComputerIP();
                // If a job with this key is already listed, TimerInterval keeps its default of
                // 100.
                if (IsRunning()) return;
                TimerInterval = timerInterval;
            }
        }

        public bool IsRunning()
        {
            if (SharedMemory.LstDados == null) return false;
            SharedMemory.Dados m;
            lock (Semaforo) m = SharedMemory.LstDados.Find(x => x.Name == TaskName);
            if (m != null) return true;
            else return false;
        }
        public SharedMemory.Dados FindTask()
        {
            lock (Semaforo) return SharedMemory.LstDados.Find(x => x.Name == TaskName);
            
        }
        /// <summary>
        /// Resolves this host's own name and keeps the last IPv4 address in the returned list;
        /// returns an empty string when there is none.
        /// </summary>
        public static string MyComputerIP()
        {
            string HostName = System.Net.Dns.GetHostName();
            IPHostEntry localhost = System.Net.Dns.GetHostEntry(HostName);
            IPAddress localaddr = null;
            foreach (var addr in localhost.AddressList)
            {
                if (addr.AddressFamily == AddressFamily.InterNetwork)
                    localaddr = addr;
            }
            if (localaddr == null) return "";
            else return localaddr.ToString();
        }

        /// <summary>
        /// Adds the entry before starting the task so IsRunning and the dialog's FindTask see it at
        /// once. The finally block removes it whether the delegate returns or throws, which the
        /// dialog takes as the signal to close.
        /// </summary>
        public void RunTask(Action Tarefa)
        {
            if (IsRunning()) throw new Exception("A tarefa está a correr");
            shMem = new SharedMemory.Dados();
            shMem.Name = TaskName;
            lock (Semaforo) SharedMemory.LstDados.Add(shMem);
            tkSrc = new CancellationTokenSource();
            Task<string>.Factory.StartNew(() =>
            {
                try
                {
                    Tarefa.Invoke();
                    // Keeps the entry listed for TimerInterval plus 100 ms (200 ms with the dialog's
                    // 100 ms interval passed by Run), so the timer can read the final value before
                    // the entry disappears.
                    Thread.Sleep(TimerInterval + 100);
                    return "Success!";
                }
                catch (Exception ex)
                {
                    // The error becomes the entry's message and the entry stays listed as on
                    // success, so the dialog shows it on its label before it closes.
                    shMem.Mensagem = "Error: " + ex.Message;
                    Thread.Sleep(TimerInterval + 100);
                    return "Error: " + ex.Message;
                }
                finally
                {
                    lock (Semaforo) SharedMemory.LstDados.Remove(shMem);
                }
            },
            tkSrc.Token);
        }

        /// <summary>
        /// Plain field writes, valid only after RunTask has created shMem; the timer reads them on
        /// its next tick.
        /// </summary>
        public void ReportProgress(int value)
        {
            shMem.valor = value;
        }

        public void ReportProgress(int value, object data, string Msg)
        {
            shMem.valor = value;
            shMem.Data = data;
            shMem.Mensagem = Msg;
        }

        /// <summary>
        /// Only sets the flag on the shared entry for the running delegate to check; nothing in
        /// ProgrBar stops the task.
        /// </summary>
        public void CancelarTask()
        {
            shMem.cancelar = true;
        }

        public void SendData(object data)
        {
            shMem.Data = data;
        }

        /// <summary>
        /// Cancels the token and removes the entry, so the dialog's next tick finds nothing and
        /// closes. Calling it again does nothing because both fields are nulled.
        /// </summary>
        public void CloseAndDispose()
        {
            if (tkSrc != null)
            {
                tkSrc.Cancel();
                tkSrc.Dispose();
                tkSrc = null;
            }
            if(shMem != null)
            {
                lock (Semaforo) SharedMemory.LstDados.Remove(shMem);
                shMem = null;
            }
        }
    }
}
