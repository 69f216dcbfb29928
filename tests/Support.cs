/*
 * Helpers for the tests: CameraList writes semicolon-separated camera lines to a temp file and
 * points CAMERA_LIST at it, Camera and Info build a list line and a DeviceInfo with matching
 * default mask and gateway, and Line, Add and Remove read or edit the file while a test runs.
 * Wait.Until polls a condition for up to ten seconds. Ui queues each test delegate to one
 * background STA thread, answers message boxes from a timer through reflection, and rethrows any
 * failure on the caller's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using IxdaLia;

// The camera list is named by an environment variable, so the tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace IPConfig.Tests
{
    /// <summary>
    /// A camera list file for the stand-in, which CAMERA_LIST points at while it lives.
    /// </summary>
    internal sealed class CameraList : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file with a unique name, so the path exists before the
        /// constructor writes to it.
        /// </summary>
        public readonly string Path = System.IO.Path.GetTempFileName();

        public CameraList(params string[] lines)
        {
            File.WriteAllLines(this.Path, lines);
            // The variable is process-wide, so a later CameraList replaces it.
            Environment.SetEnvironmentVariable("CAMERA_LIST", this.Path);
        }

        public static string Camera(string kind, string name, CameraModel model, string mac, string ip, string state, string dhcpSettable = "yes")
        {
            // Substring(6) drops the six-character prefix, e.g. MODEL_A320S becomes A320S; mask,
            // gateway, "off" and "eth0" are fixed to match Info.
            return string.Join(";", kind, name, model.ToString().Substring(6), mac, ip, "255.255.255.0", "10.1.0.1", "off", "eth0", state, dhcpSettable);
        }

        public static DeviceInfo Info(string name, CameraModel model, string mac, string ip)
        {
            return new DeviceInfo { Name = name, Model = model, MACAddress = mac, IPAddress = ip, SubnetMask = "255.255.255.0", DefaultGateway = "10.1.0.1" };
        }

        public string Line(string mac)
        {
            // Single throws unless exactly one line contains the MAC as a substring.
            return File.ReadAllLines(this.Path).Single(l => l.Contains(mac));
        }

        public void Add(string line)
        {
            File.AppendAllLines(this.Path, new[] { line });
        }

        public void Remove(string mac)
        {
            // Every line containing the MAC is dropped, and the file is rewritten whole.
            File.WriteAllLines(this.Path, File.ReadAllLines(this.Path).Where(l => !l.Contains(mac)).ToArray());
        }

        public void Dispose()
        {
            File.Delete(this.Path);
        }
    }

    internal static class Wait
    {
        public static void Until(Func<bool> condition)
        {
            // The condition is checked before the deadline, so one that is already true returns at
            // once; otherwise it is polled every 20 ms.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("The condition did not come true within 10 s.");
                }
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Runs each test on the one UI thread (Mono's WinForms posts to the first UI thread it sees),
    /// pumping its messages, and answers every message box with Answer, keeping its text.
    /// </summary>
    internal sealed class Ui
    {
        private static readonly FieldInfo s_messageText =
            typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// The UI thread blocks on this collection between tests.
        /// </summary>
        private static readonly BlockingCollection<Action> s_tests = new BlockingCollection<Action>();

        public readonly List<string> Messages = new List<string>();
        public DialogResult Answer = DialogResult.OK;

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action test in s_tests.GetConsumingEnumerable())
                {
                    test();
                }
            });
            // A background thread does not keep the process alive, and WinForms needs an STA
            // thread.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action<Ui> test)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                s_tests.Add(() =>
                {
                    Ui ui = new Ui();
                    using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
                    {
                        // A WinForms timer ticks only while the UI thread pumps messages, as in
                        // Until or a message box's modal loop, which is how a box shown by the
                        // test gets answered.
                        timer.Tick += (sender, e) => ui.AnswerMessageBoxes();
                        timer.Start();
                        try
                        {
                            test(ui);
                        }
                        catch (Exception exception)
                        {
                            error = exception;
                        }
                    }
                    // done is set after the timer is disposed, so no tick from this test outlives
                    // it.
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                // Capture and Throw rethrow the UI-thread exception on the caller with its
                // original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public void Until(Func<bool> condition)
        {
            Wait.Until(() =>
            {
                // DoEvents runs before each check so form events and timer ticks are handled
                // between polls.
                Application.DoEvents();
                return condition();
            });
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // The search covers nested controls; no match throws on [0], and a control of another
            // type fails the cast.
            return (T)form.Controls.Find(name, true)[0];
        }

        private void AnswerMessageBoxes()
        {
            // OpenForms is copied because answering a box closes it and changes the collection.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                // Checking for DialogResult.None keeps a box already answered but not yet closed
                // from being recorded twice.
                if (form.GetType() == s_messageText.DeclaringType && form.DialogResult == DialogResult.None)
                {
                    this.Messages.Add((string)s_messageText.GetValue(form));
                    form.DialogResult = this.Answer;
                }
            }
        }
    }
}
