/*
 * Runs a background thread that polls the application's open forms every 50 ms. Each message box
 * it has not seen before is closed on its own UI thread with the current Answer, and its text is
 * kept for Texts and printed to the console with a "[对话框]" prefix. Disposing sets the stop flag
 * and waits for the thread to finish its current pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace iKeyHelper.Tests
{
    /// <summary>
    /// Answers every message box that the program opens, from any thread, and keeps its text.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        /// <summary>
        /// Written by the watch thread and read through Texts, so both sides lock the list itself.
        /// </summary>
        private readonly List<string> texts = new List<string>();
        private readonly Thread thread;
        private volatile bool stop;
        /// <summary>
        /// A public volatile field, so a test can change the answer while the watcher runs; each
        /// box takes the value current when it is first seen.
        /// </summary>
        public volatile DialogResult Answer;

        public Dialogs(DialogResult answer = DialogResult.OK)
        {
            Answer = answer;
            thread = new Thread(Watch) { IsBackground = true };
            thread.Start();
        }

        public string[] Texts
        {
            // Returns a copy taken under the lock, so callers never enumerate the live list while
            // the watcher adds to it.
            get { lock (texts) return texts.ToArray(); }
        }

        private void Watch()
        {
            // Holds the boxes already answered, because a closed box can still be in OpenForms on
            // the next pass; without it the same box would be answered and recorded twice.
            var seen = new HashSet<Form>();
            while (!stop)
            {
                try
                {
                    // ToArray takes a snapshot before the loop; a change during the copy throws
                    // InvalidOperationException, which the catch below turns into another pass.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // Message boxes are recognised by their runtime type name, and only once
                        // their handle exists, because BeginInvoke needs a created handle.
                        if (f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && !seen.Contains(f))
                        {
                            // Copied to a local before BeginInvoke, so the lambda uses the answer
                            // in force now, even if Answer changes before the box's thread runs
                            // it.
                            DialogResult answer = Answer;
                            // The watcher is not the form's thread, so the close is queued with
                            // BeginInvoke; setting DialogResult first makes the box return that
                            // answer to its caller.
                            f.BeginInvoke((Action)(() => { f.DialogResult = answer; f.Close(); }));
                            seen.Add(f);
                            // The text comes from the box's private msgbox_text field, read by
                            // reflection.
                            string text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                            lock (texts) texts.Add(text);
                            Console.WriteLine("[对话框] " + text);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // OpenForms changed while it was read, or the box is not ready yet; look again.
                }
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            stop = true;
            // Join blocks until the loop sees the flag, which takes at most one pass plus the 50
            // ms sleep.
            thread.Join();
        }
    }
}
