using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace GarvaNor
{
    /// <summary>
    /// Pairs a URL prefix with a handler; each accepted request runs the handler on its own thread.
    /// </summary>
    public class HttpListenEntry
    {
        public string Url { get; set; }
        public delegate void OnRequestDG(HttpRequestTask task);
        public OnRequestDG OnRequest { get; set; }

        public bool IsMatched(Uri url) => IsMatched(url?.ToString());
        /// <summary>
        /// A prefix match ignoring case; a null url gives false.
        /// </summary>
        public bool IsMatched(string url) => url?.ToLower().StartsWith(Url?.ToLower()) ?? false;

        public List<HttpRequestTask> Requests { get; set; } = new List<HttpRequestTask>();

        readonly object _lock = new object();

        public void ProcessRequest(HttpListenerContext context)
        {
            var task = new HttpRequestTask
            {
                Parent = this,
                Context = context,
                WorkingThread = new Thread(a =>
                {
                    if (a is HttpRequestTask t)
                    {
                        try
                        {
                            OnRequest?.Invoke(t);
                        }
                        catch
                        {
                            // A failed handler answers 500, unless it had already sent its headers.
                            try
                            {
                                t.Context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        finally
                        {
                            try
                            {
                                // The response is always closed after the handler, even when the
                                // handler throws. Handlers must finish writing before they return.
                                t.Context.Response.Close();
                            }
                            catch
                            {
                                //ignored
                            }
                            t.Parent.RemoveRequest(t);
                        }
                    }
                })
            };
            // The task is added before the thread starts, so the RemoveRequest at the end of the
            // thread always finds it. A context already being handled is not started a second
            // time; the check and the add are one step under the lock.
            lock (_lock)
            {
                if (Requests.Exists(r => r.Context == context))
                    return;
                Requests.Add(task);
            }
            task.WorkingThread.Start(task);
        }

        public void RemoveRequest(HttpRequestTask task)
        {
            lock (_lock)
                Requests.Remove(task);
        }
    }
}
