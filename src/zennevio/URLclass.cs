/*
 * Wraps WebRequest for the app's HTTP calls: a GET that returns page text and Set-Cookie, a POST
 * with a chosen encoding, a login POST that returns the resulting cookie header, and a GET with a
 * raw cookie header. Both GetHtml overloads check the body for the FrequentAccess marker; when it
 * is found, they wait SplitTime milliseconds and call themselves again. Those two overloads catch
 * any exception, write its message to a timestamped file in the startup folder, and return an
 * empty string. PostPage and GetPage catch nothing, so their failures reach the caller.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Web;
using System.Threading;
namespace zennevio
{
    class URLclass
    {          
        /// <summary>
        /// Overwritten by each successful POST in the GetHtml overload with that response's
        /// Set-Cookie header.
        /// </summary>
        public  static string COOKIE = "";                         
        /// <summary>
        /// Marker text; any page that contains it is treated as a throttled response and fetched
        /// again.
        /// </summary>
        static private string FrequentAccess = "经常访问";
        /// <summary>
        /// Delay in milliseconds before each retry, so 3000 means 3 seconds.
        /// </summary>
        static private int SplitTime = 3000;                

        /// <summary>
        /// Installed process-wide by PostPage through ServicePointManager.CertificatePolicy, so it
        /// governs later HTTPS requests too.
        /// </summary>
        internal class ValidCertificatePolicy : ICertificatePolicy
        {
            public ValidCertificatePolicy()
            {
            }
            public bool CheckValidationResult(
                ServicePoint sPoint,
                System.Security.Cryptography.X509Certificates.X509Certificate cert,
                WebRequest wRequest, int certProb)
            {
                // A certProb of 0 means no certificate problem was reported; any other value
                // rejects the connection.
                return certProb == 0;
            }
        }
        public static bool IsFrequentAccess(string htmlContent)
        {
            return (htmlContent.IndexOf(FrequentAccess)> -1);
        }       
        //GetHtml：访问指定URL,返回HTML，并获取cookie。
        public static string GetHtml(string URL, out string cookie)
        {
            try
            {
                WebRequest webreq = WebRequest.Create(URL);
                // Sends the current Windows user's default credentials if the server asks for
                // authentication.
                webreq.Credentials = CredentialCache.DefaultCredentials;
                WebResponse webres = webreq.GetResponse();
                Stream stream = webres.GetResponseStream();
                // Decodes with the system's default ANSI code page rather than a fixed charset.
                StreamReader reader = new StreamReader(stream, Encoding.Default);

                string htmlContent = reader.ReadToEnd();
                // Returns only the raw Set-Cookie header of this one response, not a parsed cookie
                // list.
                cookie = webres.Headers.Get("Set-Cookie");
                webres.Close();
                //由于部分网站限制了频繁访问(通过IP实现)，所以读取时可能会出问题；
                //解决办法：首先判断此次读取的HTML是否完整，如果不完整则重新读取。
                if (IsFrequentAccess(htmlContent))
                {
                    Thread.Sleep(SplitTime);
                    // Retries recursively with no limit, sleeping 3 seconds each time, until the
                    // marker is absent or an exception occurs.
                    return GetHtml(URL, out cookie);
                }
                else
                {
                    return htmlContent;
                }
            }
            catch (Exception ex)
            {
                // The file name embeds the current time with : and / replaced by -, since Windows
                // file names cannot contain those characters; FileMode.Create overwrites a file
                // made in the same second.
                FileStream fs = new FileStream(Path.Combine(Application.StartupPath, "错误GetHtml3时间：[" + System.DateTime.Now.ToString().Replace(":", "-").Replace("/", "-") + "].txt"), FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);

                sw.WriteLine("错误GetHtml3原因：" + ex.Message + "错误GetHtml3时间：" + System.DateTime.Now.ToString());
                sw.WriteLine();
                sw.Flush();
                fs.Dispose();
                fs.Close();
                // The out parameter must be assigned on every path, so a failure reports an empty
                // cookie alongside the empty page.
                cookie = "";
                return "";
            }


        }
        //GetHtml：以post方式访问指定URL,并返回指定字符集的HTML。
        public static string GetHtml(string URL, string PostStr, string cookie, string Encode, string sydz)
        {
            Stream outstream = null;
            Stream instream = null;
            StreamReader sr = null;
            string htmlContent;
            try
            {



                // The single encoding named by Encode both encodes the post body and decodes the
                // reply.
                Encoding encoding = Encoding.GetEncoding(Encode);
                byte[] data = encoding.GetBytes(PostStr);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.Referer = sydz;
                // Fixed browser-style User-Agent string sent with every POST.
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; InfoPath.2; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022; CIBA)";

                req.ContentLength = data.Length;
                CookieContainer myCookieContainer = new CookieContainer();
                // The cookie string is parsed for the target URL and sent back in the request's
                // Cookie header.
                myCookieContainer.SetCookies(new Uri(URL), cookie); 
                req.CookieContainer = myCookieContainer;
                outstream = req.GetRequestStream();
                outstream.Write(data, 0, data.Length);
                outstream.Close();
                WebResponse res = req.GetResponse();
                instream = res.GetResponseStream();
                sr = new StreamReader(instream, encoding);
                // Reads in 1024-character chunks until Read returns 0 at the end of the stream.
                char[] cbuffer = new char[1024];
                int bytes = sr.Read(cbuffer, 0, 1024);
                htmlContent = "";
                while (bytes > 0)
                {
                    htmlContent += new string(cbuffer, 0, bytes);
                    bytes = sr.Read(cbuffer, 0, 1024);
                }
                sr.Close();

                COOKIE = res.Headers.Get("Set-Cookie");
                // The global session cookie is replaced here too, so any page fetched this way
                // changes what later requests send.
                MSMclass.cookie = res.Headers.Get("Set-Cookie");
                res.Close();
                if (IsFrequentAccess(htmlContent))
                {
                    Thread.Sleep(SplitTime);
                    // The retry resends the caller's original cookie, not the one just received.
                    return GetHtml(URL, PostStr, cookie, Encode,sydz);
                }
            }
            catch (Exception ex)
            {
                // Set first so the method returns an empty string after any failure.
                htmlContent = "";                
                FileStream fs = new FileStream(Path.Combine(Application.StartupPath, "错误GetHtml1时间：[" + System.DateTime.Now.ToString().Replace(":", "-").Replace("/", "-") + "].txt"), FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);
                
                sw.WriteLine("错误GetHtml1原因：" + ex.Message + "错误GetHtml1时间：" + System.DateTime.Now.ToString());
                sw.WriteLine();
                sw.Flush();
                fs.Dispose();  
                fs.Close();
            }
            finally
            {
                // Closes whatever was opened on the exception path as well; streams already closed
                // on the success path are closed again.
                if (outstream != null) outstream.Close();
                if (instream != null) instream.Close();
                if (sr != null) sr.Close();
            }
            return htmlContent;
        }

        public static string PostPage(string posturl, string postString, string incookie, string referurl, out string outcookie)
        {
            // ASCII suffices because callers pass a body that is already URL-encoded, as login
            // does.
            byte[] data = Encoding.ASCII.GetBytes(postString);

            HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(posturl);

            CookieContainer myCookieContainer = new CookieContainer();

            myCookieContainer.SetCookies(new Uri(posturl), incookie);

            httpWReq.CookieContainer = myCookieContainer;





            httpWReq.Method = "POST";

            httpWReq.KeepAlive = true;

            httpWReq.ContentType = "application/x-www-form-urlencoded";

            httpWReq.ContentLength = data.Length;

            httpWReq.Referer = referurl;

            // Replaces the certificate policy for the whole process, not just this request.
            ServicePointManager.CertificatePolicy = new ValidCertificatePolicy();



            Stream newStream = httpWReq.GetRequestStream();

            newStream.Write(data, 0, data.Length);

            newStream.Close();



            // There is no try block here, so a network error or an error status surfaces as an
            // exception to the caller.
            HttpWebResponse response = httpWReq.GetResponse() as HttpWebResponse;

            Stream stream = response.GetResponseStream();

            // Decodes the reply as GB2312 whatever charset the response declares.
            StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("gb2312"));

            string result = reader.ReadToEnd();



            // The container already held incookie and also takes in the response's cookies, so the
            // returned header combines both as name=value pairs separated by semicolons.
            outcookie = httpWReq.CookieContainer.GetCookieHeader(new Uri(posturl));
            response.Close();





            return (result);

        }

        public static string GetPage(string strURL, string strReferer, string cookie)
        {

            string strResult = "";

            HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(strURL);

            httpWReq.ContentType = "text/html";

            httpWReq.Method = "GET";

            httpWReq.Referer = strReferer;

            // Sends the caller's cookie text verbatim as a Cookie header instead of through a
            // CookieContainer.
            httpWReq.Headers.Add("cookie" + ":" + cookie);

          

            HttpWebResponse wr = null;

            StreamReader sr = null;

            wr = (HttpWebResponse)httpWReq.GetResponse();



            // Decodes as GB2312, the same charset PostPage assumes.
            sr = new StreamReader(wr.GetResponseStream(), Encoding.GetEncoding("gb2312"));

            strResult = sr.ReadToEnd();
            wr.Close();

            return strResult;

        }

    }
}
