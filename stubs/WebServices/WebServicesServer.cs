// Stand-in for the PrireNex web server, which can't be had: a plain HTTP server on 127.0.0.1 that
// answers, from a data folder, the requests the program makes (store search and downloads, the
// account and quick guide pages, the version check) and stores posted feedback and crash reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;

namespace WebServices
{
    /// <summary>
    /// The data folder holds: Store/*.txt, one [Product] node each in SimpleC2 (Id, Name,
    /// Description, Price, DownloadZip, MainImageUrl, [Files]); Version.txt, the answer to
    /// WebServices/CheckLatestVersion ("file name;version;download url"); pages as "path.html"
    /// (Manage.html, WebServices/QuickGuide/index=1.html); any other file is sent as a download.
    /// Posts to SendData/Feedback and SendData/CrashReport land in Posted/Feedback and
    /// Posted/CrashReport, one file of "key=value" lines each.
    /// </summary>
    public sealed class WebServicesServer : IDisposable
    {
        readonly string mData;
        readonly HttpListener mListener;
        int mPosts;

        /// <summary>
        /// "http://127.0.0.1:port/", the address the program's web services setting takes.
        /// </summary>
        public string BaseAddress { get; private set; }

        /// <summary>
        /// Serves dataFolder on 127.0.0.1:port; port 0 takes a free one.
        /// </summary>
        public WebServicesServer(string dataFolder, int port = 0)
        {
            mData = Path.GetFullPath(dataFolder);
            for (int attempt = 0; ; attempt++)
            {
                int free = port != 0 ? port : FreePort();
                BaseAddress = "http://127.0.0.1:" + free + "/";
                mListener = new HttpListener();
                mListener.Prefixes.Add(BaseAddress);
                try
                {
                    mListener.Start();
                    break;
                }
                catch (HttpListenerException)
                {
                    mListener.Close();
                    if (port != 0 || attempt == 4) throw;
                }
            }
            new Thread(Serve) { IsBackground = true, Name = "WebServices" }.Start();
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Send(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            if (path.Split('/').Contains(".."))
            {
                Send(context, 404, "text/plain", new byte[0]);
            }
            else if (request.HttpMethod == "POST" && (path == "SendData/Feedback" || path == "SendData/CrashReport"))
            {
                Store(path.Substring("SendData/".Length), request);
                Send(context, 200, "text/html", Encoding.UTF8.GetBytes("<html><body>Thank you.</body></html>"));
            }
            else if (path == "WebServices/SearchStore")
            {
                Send(context, 200, "text/html", Search(request.QueryString["productId"], request.QueryString["freeText"]));
            }
            else if (path == "WebServices/CheckLatestVersion")
            {
                Send(context, 200, "text/plain", File.ReadAllBytes(Path.Combine(mData, "Version.txt")));
            }
            else if (File.Exists(Path.Combine(mData, path + ".html")))
            {
                Send(context, 200, "text/html", File.ReadAllBytes(Path.Combine(mData, path + ".html")));
            }
            else if (path.Length > 0 && File.Exists(Path.Combine(mData, path)))
            {
                context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(path) + "\"");
                Send(context, 200, "application/octet-stream", File.ReadAllBytes(Path.Combine(mData, path)));
            }
            else
            {
                Send(context, 404, "text/plain", new byte[0]);
            }
        }

        /// <summary>
        /// The products whose Id is productId, or else whose name or description holds freeText
        /// (every product for an empty text), as a [SearchStoreResult] node.
        /// </summary>
        byte[] Search(string productId, string freeText)
        {
            var result = new CustomNodeFile(new SimpleC2()) { Name = "SearchStoreResult" };
            string store = Path.Combine(mData, "Store");
            if (Directory.Exists(store))
            {
                foreach (string file in Directory.GetFiles(store, "*.txt").OrderBy(f => f, StringComparer.Ordinal))
                {
                    var product = new CustomNodeFile(new SimpleC2());
                    using (var stream = new MemoryStream(File.ReadAllBytes(file)))
                    {
                        product.Load(stream);
                    }
                    bool match = productId != null
                        ? product.GetPropertyValue("Id") == productId
                        : Contains(product.GetPropertyValue("Name"), freeText) || Contains(product.GetPropertyValue("Description"), freeText);
                    if (match)
                    {
                        result.AddNode(product);
                    }
                }
            }
            using (var stream = new MemoryStream())
            {
                result.Save(stream);
                return stream.ToArray();
            }
        }

        static bool Contains(string text, string part)
        {
            return string.IsNullOrEmpty(part) || (text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        void Store(string kind, HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var lines = new List<string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyValue = pair.Split(new[] { '=' }, 2);
                lines.Add(Decode(keyValue[0]) + "=" + (keyValue.Length > 1 ? Decode(keyValue[1]) : ""));
            }
            string folder = Path.Combine(mData, "Posted", kind);
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, Interlocked.Increment(ref mPosts) + ".txt"), lines);
        }

        static string Decode(string formValue)
        {
            return Uri.UnescapeDataString(formValue.Replace('+', ' '));
        }

        static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
