using System;
using System.Linq;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoginTests : IDisposable
{
    readonly login form = new login();

    public void Dispose()
    {
        foreach (Form open in Application.OpenForms.Cast<Form>().ToArray()) open.Dispose();
        Application.DoEvents(); // takes the quit message that Application.Exit leaves
    }

    T Field<T>(string name) where T : Control { return (T)form.Controls[name]; }

    [Fact]
    public void LoginWindowBuildsFromItsResources()
    {
        Assert.Equal("短信通", form.Text);
        Assert.NotNull(form.BackgroundImage);
        Assert.NotNull(form.Icon);
        Assert.Equal('*', Field<TextBox>("kfglmm").PasswordChar);
        Assert.IsType<TextBox>(form.Controls["kfgldl"]);
        Assert.Equal(new[] { "注册", "取消", "登录" }, form.Controls.OfType<DevComponents.DotNetBar.ButtonX>().Select(b => b.Text));
        Assert.Equal("登录平台", Field<DevComponents.DotNetBar.ButtonX>("buttonX11").Tooltip);
    }

    [Fact]
    public void CancelEndsTheProgram()
    {
        form.Show();
        Field<Button>("buttonX1").PerformClick();
        Assert.Empty(Application.OpenForms);
    }

    [Fact]
    public void TheWindowFollowsTheMouseWhileTheLeftButtonIsDown()
    {
        form.Show();
        Mouse("OnMouseDown", MouseButtons.Left);
        Cursor.Position = new Point(300, 300);
        Mouse("OnMouseMove", MouseButtons.Left);
        Point grabbed = form.Location;
        Cursor.Position = new Point(340, 320);
        Mouse("OnMouseMove", MouseButtons.Left);
        Assert.Equal(new Point(grabbed.X + 40, grabbed.Y + 20), form.Location);
        Mouse("OnMouseUp", MouseButtons.Left);
        Cursor.Position = new Point(200, 200);
        Mouse("OnMouseMove", MouseButtons.None);
        Assert.Equal(new Point(grabbed.X + 40, grabbed.Y + 20), form.Location);
    }

    void Mouse(string handler, MouseButtons button)
    {
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form, new object[] { new MouseEventArgs(button, 1, 50, 40, 0) });
    }
}
