using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// One window at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace aspnet_genvistadb.Tests
{
    /// <summary>
    /// Starts the program through Program.Main, as a user does, and reaches the window's controls
    /// by their names. Disposing it fails on any exception that the window's handlers threw.
    /// Every start runs on one UI thread, since Mono posts the background worker's events to the
    /// first thread that ran a window.
    /// </summary>
    sealed class WizardRun : IDisposable
    {
        static readonly BlockingCollection<Action> Starts = new BlockingCollection<Action>();
        static readonly List<Exception> Errors = new List<Exception>();
        readonly ManualResetEventSlim _ended = new ManualResetEventSlim();
        public readonly GenWizard Form;
        public int MessageBoxes;

        static WizardRun()
        {
            var thread = new Thread(() =>
            {
                Application.ThreadException += (s, e) => { lock (Errors) Errors.Add(e.Exception); };
                foreach (Action start in Starts.GetConsumingEnumerable())
                    start();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public WizardRun()
        {
            MethodInfo main = typeof(GenWizard).Assembly.GetType("aspnet_genvistadb.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            lock (Errors) Errors.Clear();
            Starts.Add(() =>
            {
                main.Invoke(null, null);
                _ended.Set();
            });
            Form = WaitFor(() => Application.OpenForms.OfType<GenWizard>().FirstOrDefault(f => f.IsHandleCreated && f.Visible));
        }

        public static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vdb6");
        }

        public T Find<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public T Get<T>(Func<T> get)
        {
            return (T)Form.Invoke(get);
        }

        public void Do(Action action)
        {
            Form.Invoke(action);
        }

        public string Status
        {
            get { return Get(() => Find<StatusStrip>("wizardStatusStrip").Items["currentStatusLabel"].Text); }
        }

        public void Type(string text)
        {
            Do(() => Find<TextBox>("filenameTextBox").Text = text);
        }

        public void Click(string button)
        {
            Do(() => Find<Button>(button).PerformClick());
        }

        /// <summary>
        /// Presses Create or Upgrade, closes the message box that a failure shows, and returns
        /// the status that the run ends with.
        /// </summary>
        public string Run(string button)
        {
            Click(button);
            return WaitFor(() =>
            {
                Do(() =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                    {
                        MessageBoxes++;
                        box.Close();
                    }
                });
                string status = Status;
                return status.StartsWith("Completed") || status.StartsWith("Failed") ? status : null;
            });
        }

        public bool Exited
        {
            get { return _ended.Wait(TimeSpan.FromSeconds(20)); }
        }

        public static T WaitFor<T>(Func<T> found) where T : class
        {
            for (DateTime end = DateTime.Now.AddSeconds(120); DateTime.Now < end; Thread.Sleep(50))
            {
                T result = found();
                if (result != null)
                    return result;
            }
            throw new TimeoutException();
        }

        public void Dispose()
        {
            if (!_ended.IsSet)
                Do(Application.Exit);
            Assert.True(Exited);
            Assert.Empty(Errors);
        }
    }
}
