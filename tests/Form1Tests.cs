namespace LinkDust.Tests
{
 using System;
 using System.Diagnostics;
 using System.IO;
 using System.Net;
 using System.Reflection;
 using System.Threading;
 using System.Windows.Forms;
 using Xunit;

 /// <summary>
 /// Starts stubs/web.py on a free port and makes it the proxy of every web request, as the start command does.
 /// </summary>
 public class StubWeb : IDisposable
 {
  Process server;

  public StubWeb()
  {
   string dir = AppDomain.CurrentDomain.BaseDirectory;
   while(!File.Exists(Path.Combine(dir,"stubs/web.py")))
   {
    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
   }
   System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(IPAddress.Loopback,0);
   free.Start();
   int port = ((IPEndPoint)free.LocalEndpoint).Port;
   free.Stop();
   server = Process.Start(new ProcessStartInfo("python3",Path.Combine(dir,"stubs/web.py")+" "+port){UseShellExecute = false});
   WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:"+port);
   for(int i=0;i<50;i++)
   {
    try
    {
     new WebClient().DownloadString("http://pagerank.example/rank?url=x");
     return;
    }
    catch(WebException)
    {
     Thread.Sleep(100);
    }
   }
  }

  public void Dispose()
  {
   server.Kill();
  }
 }

 public class Form1Tests : IClassFixture<StubWeb>
 {
  static object Get(Form1 f,string name)
  {
   return typeof(Form1).GetField(name,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(f);
  }

  static object Call(Form1 f,string name,params object[] args)
  {
   return typeof(Form1).GetMethod(name,BindingFlags.NonPublic|BindingFlags.Instance).Invoke(f,args);
  }

  static bool WaitFor(Func<bool> done)
  {
   for(int i=0;i<300&&!done();i++)
   {
    Application.DoEvents();
    Thread.Sleep(100);
   }
   return done();
  }

  /// <summary>
  /// Clicks 开始查询 and gives the text of the message box that the job shows, then closes it.
  /// </summary>
  static string Message(Form1 f)
  {
   ((Button)Get(f,"btnStart")).PerformClick();
   Form box = null;
   Assert.True(WaitFor(delegate { foreach(Form o in Application.OpenForms) { if(o!=f) box = o; } return box!=null; }));
   string text = "";
   foreach(FieldInfo field in box.GetType().GetFields(BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.DeclaredOnly))
   {
    text += field.FieldType==typeof(string)?field.GetValue(box):"";
   }
   box.Invoke(new MethodInvoker(box.Close));
   Assert.True(WaitFor(delegate { return !((Thread)Get(f,"tBacklink")).IsAlive; }));
   return text;
  }

  [Fact]
  public void OpensWithIconAndTheModeButtonsSwitchTheControls()
  {
   Form1 f = new Form1();
   f.Show();
   Assert.NotNull(f.Icon);
   Assert.False(((TextBox)Get(f,"tbUserUrls")).Enabled);
   ((RadioButton)Get(f,"rbUser")).PerformClick();
   Assert.True(((TextBox)Get(f,"tbUserUrls")).Enabled);
   Assert.False(((RadioButton)Get(f,"rbYahooCN")).Enabled);
   Assert.False(((RadioButton)Get(f,"rbYahooCOM")).Enabled);
   ((RadioButton)Get(f,"rbSearch")).PerformClick();
   Assert.False(((TextBox)Get(f,"tbUserUrls")).Enabled);
   Assert.True(((RadioButton)Get(f,"rbYahooCOM")).Enabled);
   f.Close();
  }

  [Fact]
  public void TheAdvertPanelShowsTheAdvertServed()
  {
   Form1 f = new Form1();
   f.Show();
   Control advert = (Control)Get(f,"axWebBrowser1");
   Assert.True(WaitFor(delegate { return advert.Text.StartsWith("http://www.evteno.example/get_ads.php?from=linkdust&u="); }),advert.Text);
   f.Close();
  }

  [Fact]
  public void ClosingEndsTheThreadsItStarted()
  {
   Form1 f = new Form1();
   f.Show();
   ((TextBox)Get(f,"tbUrl")).Text = "mysite.example";
   ((Button)Get(f,"btnStart")).PerformClick();
   Thread.Sleep(500);
   f.Close();
   Assert.False(((Thread)Get(f,"tUpdate")).IsAlive);
   Assert.False(((Thread)Get(f,"tBacklink")).IsAlive);
  }

  [Fact]
  public void AnEmptyAddressOrListGivesAMessage()
  {
   Form1 f = new Form1();
   f.Show();
   Assert.Contains("错误：需要查询的网址不能为空!",Message(f));
   ((TextBox)Get(f,"tbUrl")).Text = "mysite.example";
   ((RadioButton)Get(f,"rbUser")).PerformClick();
   Assert.Contains("查询的反向链接网址!",Message(f));
   Assert.True(((Button)Get(f,"btnStart")).Enabled);
   f.Close();
  }
 }
}
