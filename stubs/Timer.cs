// Stand-in for Visual WebGUI's Timer: after Start it raises Tick every Interval ms on a background
// thread. A tick holds the lock, so ticks never overlap and Stop from another thread waits for the
// running tick; Stop or Dispose from inside a Tick handler re-enters the lock and does not hang.
using System;
using System.ComponentModel;
using System.Threading;

namespace Gizmox.WebGUI.Forms
{
    public class Timer : Component
    {
        private readonly object gate = new object();
        private Thread thread;

        public event EventHandler Tick;

        public int Interval { get; set; } = 100;

        public void Start()
        {
            lock (gate)
            {
                if (thread != null) return;
                thread = new Thread(Run) { IsBackground = true };
                thread.Start();
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                thread = null;
                Monitor.PulseAll(gate);
            }
        }

        private void Run()
        {
            lock (gate)
            {
                while (true)
                {
                    Monitor.Wait(gate, Interval);
                    if (thread != Thread.CurrentThread) return;
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Stop();
            base.Dispose(disposing);
        }
    }
}
