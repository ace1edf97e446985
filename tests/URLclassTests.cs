using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using zennevio;
using Xunit;

public class URLclassTests : IClassFixture<PortalFixture>
{
    const string LoginPage = "http://www.sms-portal.example/sms-logindl.asp?web=web";

    [Fact]
    public void AFailedGetHtmlWritesAnErrorFileAndReturnsEmpty()
    {
        // Starting and stopping a listener leaves a port that nothing listens on, so the
        // connection is refused.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/x";
        closed.Stop();
        IWebProxy portal = WebRequest.DefaultWebProxy;
        // With no proxy, the request goes straight to the refused port.
        WebRequest.DefaultWebProxy = null;
        try
        {
            string cookie;
            Assert.Equal("", URLclass.GetHtml(url, out cookie));
            Assert.Equal("", URLclass.GetHtml(url, "a=1", "", "gb2312", url));
        }
        finally { WebRequest.DefaultWebProxy = portal; }
        foreach (string kind in new[] { "错误GetHtml3时间：*.txt", "错误GetHtml1时间：*.txt" })
        {
            string[] files = Directory.GetFiles(Application.StartupPath, kind);
            Assert.NotEmpty(files);
            foreach (string file in files) File.Delete(file);
        }
    }

    [Fact]
    public void GetPageSendsItsCookieAndReadsGB2312()
    {
        string session, signedIn;
        URLclass.GetHtml(LoginPage, out session);
        // The form field is 李四 encoded in GB2312, which the portal decodes before matching
        // accounts.
        URLclass.PostPage(LoginPage, "smsxm=%C0%EE%CB%C4&smsm=ls654321", session, MSMclass.URL, out signedIn);
        Assert.Contains("已登录：李四", URLclass.GetPage(LoginPage, MSMclass.URL, signedIn));
        Assert.Contains("请登录", URLclass.GetPage(LoginPage, MSMclass.URL, ""));
    }

    [Fact]
    public void ThePostGetHtmlReadsItsCharsetAndKeepsTheReplysCookie()
    {
        string session;
        URLclass.GetHtml(LoginPage, out session);
        string page = URLclass.GetHtml(LoginPage, "smsxm=%C0%EE%CB%C4&smsm=ls654321", session, "gb2312", MSMclass.URL);
        Assert.Contains("kfgldl=李四&", page);
        Assert.Equal("kfglid=1002; path=/", URLclass.COOKIE);
        Assert.Equal("kfglid=1002; path=/", MSMclass.cookie);
    }
}
