// Stand-in for ScriptHookVDotNet's Script: each script runs on a thread of its own, and the host
// resumes one script at a time, so only one thread touches the world at once.
using System;
using System.Threading;

namespace GTA
{
    public abstract class Script
    {
        [ThreadStatic] static Script running;
        readonly SemaphoreSlim resumed = new SemaphoreSlim(0), yielded = new SemaphoreSlim(0);
        Thread thread;
        int resumeAt;
        bool stopped;

        public event EventHandler Tick;

        protected Script()
        {
            Host.Scripts.Add(this);
        }

        /// <summary>Suspends the calling script until ms of game time have passed.</summary>
        public static void Wait(int ms)
        {
            Script script = running;
            if (script == null) return;
            script.resumeAt = Host.GameTime + ms;
            Host.AnnounceBlips();
            script.yielded.Release();
            script.resumed.Wait();
        }

        /// <summary>Suspends the calling script until the next frame.</summary>
        public static void Yield() => Wait(0);

        /// <summary>Runs the script until it yields, if its wait is over. A script runs at most once a frame.</summary>
        internal void Resume()
        {
            if (stopped || Host.GameTime < resumeAt) return;
            if (thread == null)
            {
                thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
                thread.Start();
            }
            else resumed.Release();
            yielded.Wait();
        }

        void Run()
        {
            running = this;
            while (true)
            {
                try
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e) when (!(e is ThreadAbortException))
                {
                    Host.Print(GetType().Name + " stopped by an exception: " + e);
                    stopped = true;
                    yielded.Release();
                    return;
                }
                Wait(0);
            }
        }
    }
}
