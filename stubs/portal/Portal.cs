// Stand-in for the SMS portal's web server, which can't be had here: a small HTTP/1.1 server on
// 127.0.0.1 that answers the sign-in pages from accounts.txt and serves the registration page.
// The program reaches it through the proxy setting, so requests carry absolute URIs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace portal
{
    public class Portal
    {
        static readonly Encoding GB2312 = Encoding.GetEncoding("GB2312");
        readonly List<string[]> accounts = new List<string[]>();
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        readonly TcpListener listener;

        public Portal(string accountsFile, int port)
        {
            foreach (string line in File.ReadAllLines(accountsFile, Encoding.UTF8))
                if (line.Trim() != "" && !line.StartsWith("#")) accounts.Add(line.Split(','));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        static void Main(string[] args)
        {
            Portal portal = new Portal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt"), int.Parse(args[0]));
            Console.WriteLine("portal stand-in on 127.0.0.1:" + portal.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        void Serve()
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try { Answer(client.GetStream()); }
                    catch (IOException) { }
                }
            }
        }

        void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = reader.ReadLine().Split(' ');
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string line = reader.ReadLine(); line != ""; line = reader.ReadLine())
                headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
            string path = request[1].StartsWith("/") ? request[1] : new Uri(request[1]).PathAndQuery;
            string session = SessionOf(headers.ContainsKey("Cookie") ? headers["Cookie"] : "");
            string status = "200 OK", setCookie = null, body;

            if (path == "/zennevio_reg.html" && request[0] == "GET")
                body = "<html><head><title>注册</title></head><body><form method=post action=zennevio_reg.asp>用户名 <input name=smsxm> 密码 <input type=password name=smsm> <input type=submit value=注册></form></body></html>";
            else if (path == "/sms-logindl.asp?web=web" && request[0] == "GET")
            {
                if (session == null)
                {
                    session = Guid.NewGuid().ToString("N").ToUpper();
                    sessions[session] = "";
                    setCookie = "ASPSESSIONIDSMS=" + session + "; path=/";
                }
                body = "<html><body>" + (sessions[session] == "" ? "请登录" : "已登录：" + sessions[session]) + "</body></html>";
            }
            else if (path == "/sms-logindl.asp?web=web" && request[0] == "POST")
            {
                if (headers.ContainsKey("Expect")) Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                char[] form = new char[int.Parse(headers["Content-Length"])];
                for (int read = 0; read < form.Length; ) read += reader.Read(form, read, form.Length - read);
                var fields = HttpUtility.ParseQueryString(new string(form), GB2312);
                string[] account = accounts.Find(a => a[1] == fields["smsxm"] && a[2] == fields["smsm"]);
                if (account == null || session == null)
                    body = "<script>alert('温馨小提示：登录失败！');history.back();</script>";
                else
                {
                    sessions[session] = account[1];
                    setCookie = "kfglid=" + account[0] + "; path=/";
                    body = "<script>location.href='main.asp?clientqx=" + account[4] + "&kfglid=" + account[0] + "&kfgldl=" + account[1] + "&kfglqyh=" + account[3] + "&';</script>";
                }
            }
            else
            {
                status = "404 Not Found";
                body = "";
            }
            byte[] bytes = GB2312.GetBytes(body);
            Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: text/html; charset=gb2312\r\nContent-Length: " + bytes.Length + "\r\n"
                + (setCookie == null ? "" : "Set-Cookie: " + setCookie + "\r\n") + "Connection: close\r\nProxy-Connection: close\r\n\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        // The session that the request's cookie names, if this server gave it out.
        string SessionOf(string cookie)
        {
            foreach (string part in cookie.Split(';'))
            {
                string[] pair = part.Trim().Split('=');
                if (pair[0] == "ASPSESSIONIDSMS" && pair.Length == 2 && sessions.ContainsKey(pair[1])) return pair[1];
            }
            return null;
        }

        static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
