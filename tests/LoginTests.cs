using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the portal stand-in on a free loopback port and sends the program's requests to it.
public class PortalFixture
{
    /// <summary>
    /// Port 0 lets the OS pick a free port. The portal reads accounts.txt from the test output
    /// folder, so that file must hold the accounts the tests sign in with.
    /// </summary>
    public readonly portal.Portal Portal = new portal.Portal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt"), 0);
    public PortalFixture() { WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Portal.Port); }
}

public class LoginTests : IClassFixture<PortalFixture>, IDisposable
{
    readonly login form = new login();

    public LoginTests()
    {
        // These fields are static and outlive each test, so they are reset here, and the tests
        // compare against "" to see that no sign-in happened.
        zennevio.MSMclass.USER = zennevio.MSMclass.USERID = zennevio.MSMclass.USERHT = zennevio.MSMclass.clientqxz = zennevio.MSMclass.cookie = "";
        // The form must be shown for the Visible and Focused checks to mean anything.
        form.Show();
    }

    public void Dispose()
    {
        // Copying to an array first is needed because disposing a form removes it from OpenForms
        // during the loop; this also disposes any frmMain a test left open.
        foreach (Form open in Application.OpenForms.Cast<Form>().ToArray()) open.Dispose();
        Application.DoEvents(); // takes the quit message that Application.Exit leaves
    }

    /// <summary>
    /// Searches only the form's direct children by Name; a missing name gives null, not an
    /// exception.
    /// </summary>
    T Field<T>(string name) where T : Control { return (T)form.Controls[name]; }

    [Fact]
    public void LoginWindowBuildsFromItsResources()
    {
        Assert.Equal("短信通", form.Text);
        Assert.NotNull(form.BackgroundImage);
        Assert.NotNull(form.Icon);
        Assert.Equal('*', Field<TextBox>("kfglmm").PasswordChar);
        Assert.IsType<TextBox>(form.Controls["kfgldl"]);
        // The order is the Controls order, so this checks how the buttons were added as well as
        // their texts.
        Assert.Equal(new[] { "注册", "取消", "登录" }, form.Controls.OfType<DevComponents.DotNetBar.ButtonX>().Select(b => b.Text));
        Assert.Equal("登录平台", Field<DevComponents.DotNetBar.ButtonX>("buttonX11").Tooltip);
    }

    [Fact]
    public void CancelEndsTheProgram()
    {
        Field<Button>("buttonX1").PerformClick();
        Assert.Empty(Application.OpenForms);
    }

    [Fact]
    public void TheWindowFollowsTheMouseWhileTheLeftButtonIsDown()
    {
        // The first move with the button down sets the reference at cursor (300,300); the second
        // move, to (340,320), must shift the window by (40,20).
        Mouse("OnMouseDown", MouseButtons.Left);
        Cursor.Position = new Point(300, 300);
        Mouse("OnMouseMove", MouseButtons.Left);
        Point grabbed = form.Location;
        Cursor.Position = new Point(340, 320);
        Mouse("OnMouseMove", MouseButtons.Left);
        Assert.Equal(new Point(grabbed.X + 40, grabbed.Y + 20), form.Location);
        // After the button is released, a move to (200,200) must leave the window where it was.
        Mouse("OnMouseUp", MouseButtons.Left);
        Cursor.Position = new Point(200, 200);
        Mouse("OnMouseMove", MouseButtons.None);
        Assert.Equal(new Point(grabbed.X + 40, grabbed.Y + 20), form.Location);
    }

    void Mouse(string handler, MouseButtons button)
    {
        // The event position is (50,40) in every call, so the drag test passes only if the form
        // follows Cursor.Position.
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form, new object[] { new MouseEventArgs(button, 1, 50, 40, 0) });
    }

    void Type(string user, string password)
    {
        Field<TextBox>("kfgldl").Text = user;
        Field<TextBox>("kfglmm").Text = password;
    }

    /// <summary>
    /// Gives null when no main window is open and throws if two are open.
    /// </summary>
    static frmMain MainWindow() { return Application.OpenForms.OfType<frmMain>().SingleOrDefault(); }

    // Runs the action and returns the text of the message box it shows, closing the box; null when none shows.
    static string MessageOf(Action action)
    {
        string text = null;
        // A WinForms timer ticks through the message loop that a modal box runs, so it can close
        // the box while action is blocked inside it.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += delegate
        {
            // The box is found by a private type name and its text by a private field, so this
            // works only with a MessageBox implementation that shows such a Form.
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            // Before the box appears the tick does nothing and retries 50 ms later.
            if (box == null) return;
            text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Close();
        };
        timer.Start();
        action();
        // Stopping the timer here keeps it from closing a box that appears later.
        timer.Dispose();
        return text;
    }

    static void Enter(TextBox box)
    {
        // '\r' is the character the Enter key produces, sent through the protected OnKeyPress so
        // the box's KeyPress handler runs.
        typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('\r') });
    }

    [Fact]
    public void AGoodAccountOpensTheMainWindow()
    {
        Type("李四", "ls654321");
        Assert.Null(MessageOf(() => Field<Button>("buttonX11").PerformClick()));
        Assert.Equal("李四", zennevio.MSMclass.USER);
        Assert.Equal("1002", zennevio.MSMclass.USERID);
        Assert.Equal("HT2026002", zennevio.MSMclass.USERHT);
        Assert.Equal("2", zennevio.MSMclass.clientqxz);
        // The saved cookie joins the session cookie from the first GET with the kfglid cookie set
        // by the sign-in POST.
        Assert.Matches("^ASPSESSIONIDSMS=[0-9A-F]+; kfglid=1002$", zennevio.MSMclass.cookie);
        // The login window is hidden, not closed, and frmMain's only control, its label, carries
        // the account.
        Assert.False(form.Visible);
        Assert.Contains("李四", MainWindow().Controls[0].Text);
        Assert.Contains("HT2026002", MainWindow().Controls[0].Text);
    }

    [Fact]
    public void AWrongPasswordOrAnErrorPageKeepsTheLoginWindow()
    {
        Type("zhangsan", "wrong");
        // The program replaces the portal's alert text with its own message.
        Assert.Equal("用户名或者密码错误！", MessageOf(() => Field<Button>("buttonX11").PerformClick()));
        Assert.True(form.Visible);
        Assert.Null(MainWindow());
        Assert.Equal("", zennevio.MSMclass.USER);

        IWebProxy portal = WebRequest.DefaultWebProxy;
        // The second case uses a server whose reply holds neither the alert nor the redirect, and
        // that reply must also count as a failed login. The shared proxy is restored in finally
        // for later tests.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ErrorPageServer());
        try
        {
            Type("zhangsan", "zs123456");
            Assert.Equal("用户名或者密码错误！", MessageOf(() => Field<Button>("buttonX11").PerformClick()));
            Assert.True(form.Visible);
            Assert.Null(MainWindow());
        }
        finally { WebRequest.DefaultWebProxy = portal; }
    }

    // A server that answers every request with a page that holds neither the portal's alert nor its sign-in reply; returns its port.
    static int ErrorPageServer()
    {
        // Port 0 picks a free port. The thread reads the headers and any body up to Content-Length
        // before replying, so the client has finished sending.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        new System.Threading.Thread(() =>
        {
            while (true)
                using (TcpClient client = server.AcceptTcpClient())
                {
                    StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                    int length = 0;
                    for (string line = reader.ReadLine(); line != ""; line = reader.ReadLine())
                        if (line.StartsWith("Content-Length:")) length = int.Parse(line.Substring(15));
                    reader.ReadBlock(new char[length], 0, length);
                    // Content-Length 28 is the body's byte count: "<h1>" 4 + "Service Unavailable"
                    // 19 + "</h1>" 5.
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 28\r\nSet-Cookie: ASPSESSIONIDSMS=1; path=/\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n<h1>Service Unavailable</h1>");
                    client.GetStream().Write(reply, 0, reply.Length);
                }
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)server.LocalEndpoint).Port;
    }

    [Fact]
    public void AnEmptyFieldIsToldAndNothingIsSent()
    {
        IWebProxy portal = WebRequest.DefaultWebProxy;
        // Nothing listens on port 1, so the form must stop at the empty-field messages before it
        // sends anything.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
        try
        {
            Type("", "zs123456");
            Assert.Equal("用户名不能为空", MessageOf(() => Field<Button>("buttonX11").PerformClick()));
            Type("zhangsan", "");
            Assert.Equal("密码不能为空", MessageOf(() => Field<Button>("buttonX11").PerformClick()));
            // An empty cookie shows that no request got through.
            Assert.Equal("", zennevio.MSMclass.cookie);
            Assert.Null(MainWindow());
        }
        finally { WebRequest.DefaultWebProxy = portal; }
    }

    [Fact]
    public void EnterMovesToThePasswordAndThenSignsIn()
    {
        Type("", "");
        // Enter in the user box with empty fields runs the same empty-name check as the login
        // button.
        Assert.Equal("用户名不能为空", MessageOf(() => Enter(Field<TextBox>("kfgldl"))));
        Type("zhangsan", "zs123456");
        // With both fields filled, Enter in the user box only moves focus to the password box, and
        // Enter there signs in.
        Enter(Field<TextBox>("kfgldl"));
        Assert.True(Field<TextBox>("kfglmm").Focused);
        Enter(Field<TextBox>("kfglmm"));
        Assert.Equal("zhangsan", zennevio.MSMclass.USER);
        Assert.NotNull(MainWindow());
    }

    [Fact]
    public void ClosingTheMainWindowEndsTheProgram()
    {
        Type("zhangsan", "zs123456");
        Field<Button>("buttonX11").PerformClick();
        // Closing frmMain calls Application.Exit, which also closes the hidden login form.
        MainWindow().Close();
        Assert.Empty(Application.OpenForms);
    }
}
