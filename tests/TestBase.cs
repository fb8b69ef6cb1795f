/*
 * Gives each test a fresh temp work folder and points the static GlobalVariables and
 * IntegrationConsoles settings at it, with helpers to drop incoming files, build a serialized
 * RecipientIntegrationModel and read the error logs. Endpoint is a loopback HTTP server that
 * records every request and replies with a status and body picked by a callback. Tests run one at
 * a time because they all overwrite the same static settings.
 */
using Library;
using Library.Models;
using Newtonsoft.Json;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Library.Tests
{
    /// <summary>
    /// Fills GlobalVariables and IntegrationConsoles as the service does, in a new work folder per
    /// test.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets its own
        /// folder.
        /// </summary>
        protected readonly string Work = Path.Combine(Path.GetTempPath(), "library-tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// No sinks are configured, so this logger writes nowhere.
        /// </summary>
        protected readonly Logger Log = new LoggerConfiguration().CreateLogger();

        protected TestBase()
        {
            Directory.CreateDirectory(Work);
            // An empty collection keeps settings from an earlier test out of this one.
            GlobalVariables.appsettings = new NameValueCollection();
            GlobalVariables.AppPath = Work;
            GlobalVariables.logfile = Path.Combine(Work, "Logs", "log.txt");
            GlobalVariables.Errorlogfile = Path.Combine(Work, "Logs", "error.txt");
            IntegrationConsole console = new IntegrationConsole();
            // Each public property whose name ends in "Folder" gets a directory of that same name
            // under Work, and its full path is stored in the property.
            foreach (PropertyInfo folder in typeof(IntegrationConsole).GetProperties().Where(p => p.Name.EndsWith("Folder")))
                folder.SetValue(console, Directory.CreateDirectory(Path.Combine(Work, folder.Name)).FullName);
            // This is assigned only after every folder property is set.
            IntegrationConsoles.globalVariables = console;
        }

        /// <summary>A file in the watched folder RECIP_-_PURPOSE, as the service hands it on.</summary>
        protected string Incoming(string content, string name = "file.xml")
        {
            // The subfolder name joins the RecipientId and MessagePurpose that Model uses with
            // "_-_".
            string path = Path.Combine(Work, "RECIP_-_PURPOSE", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        protected static string Model(params tblSend[] sends)
        {
            return JsonConvert.SerializeObject(new RecipientIntegrationModel
            {
                msgpurpose = new tblMessagePurposeConfiguration { Id = 1, RecipientId = "RECIP", MessagePurpose = "PURPOSE" },
                sends = sends.ToList(),
            });
        }

        /// <summary>All that the error log files hold (Serilog adds the date to the name).</summary>
        protected string ErrorLog()
        {
            string folder = Path.GetDirectoryName(GlobalVariables.Errorlogfile);
            // This returns an empty string while no Logs folder exists. Otherwise it concatenates
            // every file starting with "error" in the order GetFiles returns them.
            return Directory.Exists(folder) ? string.Concat(Directory.GetFiles(folder, "error*").Select(File.ReadAllText)) : string.Empty;
        }

        public virtual void Dispose()
        {
            Log.Dispose();
            // An IOException is ignored, so a folder that is still in use stays behind in temp.
            try { Directory.Delete(Work, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// An HTTP endpoint on 127.0.0.1 that keeps what it receives and answers with the given status
    /// and body.
    /// </summary>
    public sealed class Endpoint : IDisposable
    {
        public sealed class Request
        {
            public string Method, Path, ContentType, Body;
            public NameValueCollection Headers;
        }

        public readonly List<Request> Requests = new List<Request>();
        public readonly string Url;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Request, (int, string)> _answer;

        public Endpoint(Func<Request, (int status, string body)> answer = null)
        {
            // With no callback, every request gets 200 and "<Ok/>".
            _answer = answer ?? (r => (200, "<Ok/>"));
            // Port 0 makes the OS pick a free port. The TcpListener is stopped so that
            // HttpListener can bind that port under a slash-terminated prefix.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // Serve is not awaited; it runs until the listener closes.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync fails once Dispose closes the listener, and the return ends the
                // loop.
                try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                Request request = new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    ContentType = context.Request.ContentType,
                    Headers = context.Request.Headers,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd(),
                };
                // Serve runs on a pool thread while the test reads Requests, so access is locked.
                lock (Requests) Requests.Add(request);
                (int status, string body) = _answer(request);
                context.Response.StatusCode = status;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Requests are handled one at a time; the next is not accepted until this response
                // is closed.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing sets IsListening to false and makes the pending wait in Serve fail, which
            // stops it.
            _listener.Close();
        }
    }
}
