/*
 * Drives the main window end to end against a local web server that StubWeb starts once for the
 * whole test class and installs as the default proxy, so the hosts the form requests are answered
 * by that server. The tests reach the form's private controls, threads and methods through
 * reflection, click its buttons, and pump the message loop with WaitFor while its worker threads
 * run. RunJob and Message both wait for the form's query thread to end before they read the report
 * file or return the captured message box text.
 */
namespace LinkDust.Tests
{
 using System;
 using System.Collections;
 using System.Diagnostics;
 using System.IO;
 using System.Net;
 using System.Reflection;
 using System.Text;
 using System.Text.RegularExpressions;
 using System.Threading;
 using System.Windows.Forms;
 using Xunit;

 /// <summary>
 /// Starts stubs/web.py on a free port and makes it the proxy of every web request, as the start command does.
 /// </summary>
 public class StubWeb : IDisposable
 {
  /// <summary>
  /// The server process, which Dispose kills.
  /// </summary>
  Process server;

  public StubWeb()
  {
   string dir = AppDomain.CurrentDomain.BaseDirectory;
   while(!File.Exists(Path.Combine(dir,"stubs/web.py")))
   {
    // BaseDirectory ends with a separator, and GetDirectoryName("a/b/") returns "a/b", so the
    // slash is trimmed first to make each step go up, giving "a".
    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
   }
   // Binding to port 0 makes the system pick a free port, and stopping the listener right away
   // leaves that port for the server.
   System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(IPAddress.Loopback,0);
   free.Start();
   int port = ((IPEndPoint)free.LocalEndpoint).Port;
   free.Stop();
   server = Process.Start(new ProcessStartInfo("python3",Path.Combine(dir,"stubs/web.py")+" "+port){UseShellExecute = false});
   // Requests made without their own proxy now go through the server.
   WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:"+port);
   // Polls a rank request up to 50 times, 100 ms apart (about 5 seconds), until the server
   // answers; if it never does, the constructor still returns.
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
   // Runs once, after every test in the class has finished.
   server.Kill();
  }
 }

 /// <summary>
 /// IClassFixture makes all tests in this class share one StubWeb.
 /// </summary>
 public class Form1Tests : IClassFixture<StubWeb>
 {
  public Form1Tests()
  {
   // Under Mono a control written from another thread corrupts memory now and then; this makes every such write throw.
   Control.CheckForIllegalCrossThreadCalls = true;
  }

  /// <summary>
  /// Reads a private instance field of the form by its exact name.
  /// </summary>
  static object Get(Form1 f,string name)
  {
   return typeof(Form1).GetField(name,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(f);
  }

  /// <summary>
  /// Calls a private instance method by name, and the args must match its parameters.
  /// </summary>
  static object Call(Form1 f,string name,params object[] args)
  {
   return typeof(Form1).GetMethod(name,BindingFlags.NonPublic|BindingFlags.Instance).Invoke(f,args);
  }

  /// <summary>
  /// Pumps the message loop so work that worker threads post to the window can run, checking every
  /// 100 ms for up to 300 tries (about 30 s), and returns the final check for the caller to assert.
  /// </summary>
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
  /// Runs the job as the 开始查询 button does and gives the cells of every row of the report it wrote.
  /// </summary>
  static string[] RunJob(Form1 f,string site,string engine)
  {
   // Only the report of this run is read.
   if(Directory.Exists("report"))
   {
    // Removing old reports lets Assert.Single below find exactly this run's file.
    Directory.Delete("report",true);
   }
   f.Show();
   ((TextBox)Get(f,"tbUrl")).Text = site;
   ((Button)Get(f,"btnStart")).PerformClick();
   Assert.True(WaitFor(delegate { return !((Thread)Get(f,"tBacklink")).IsAlive; }));
   f.Close();
   // Fails unless exactly one report name ends in " - site - engine.html", and the file is decoded
   // as gb2312.
   string report = File.ReadAllText(Assert.Single(Directory.GetFiles("report","* - "+site+" - "+engine+".html")),Encoding.GetEncoding("gb2312"));
   ArrayList rows = new ArrayList();
   // Each row becomes its cells joined by "|" with tags stripped, so
   // "<tr><td>a</td><td><b>b</b></td></tr>" gives "a|b".
   foreach(Match row in Regex.Matches(report,"<tr>(.*?)</tr>"))
   {
    ArrayList cells = new ArrayList();
    foreach(Match cell in Regex.Matches(row.Groups[1].Value,"<td[^>]*>(.*?)</td>"))
    {
     cells.Add(Regex.Replace(cell.Groups[1].Value,"<[^>]*>",""));
    }
    rows.Add(string.Join("|",(string[])cells.ToArray(typeof(string))));
   }
   return (string[])rows.ToArray(typeof(string));
  }

  /// <summary>
  /// Clicks 开始查询 and gives the text of the message box that the job shows, then closes it.
  /// </summary>
  static string Message(Form1 f)
  {
   // Stays null if no box ever opens, so the caller's Contains fails.
   string text = null;
   // The box is modal on the window's thread, so a timer of that thread reads and closes it.
   System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
   timer.Interval = 100;
   timer.Tick += delegate
   {
    Form box = null;
    // Any open form other than the main window is taken as the box.
    foreach(Form o in Application.OpenForms) { if(o!=f) box = o; }
    if(box!=null)
    {
     text = "";
     // The text is gathered from the string fields declared on the box's own type, so it can hold
     // more than the message, which is why callers check with Contains.
     foreach(FieldInfo field in box.GetType().GetFields(BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.DeclaredOnly))
     {
      text += field.FieldType==typeof(string)?field.GetValue(box):"";
     }
     // Closing the box ends its modal loop, which lets the click return.
     box.Close();
    }
   };
   timer.Start();
   ((Button)Get(f,"btnStart")).PerformClick();
   Assert.True(WaitFor(delegate { return !((Thread)Get(f,"tBacklink")).IsAlive; }));
   timer.Stop();
   return text;
  }

  [Fact]
  public void OpensWithIconAndTheModeButtonsSwitchTheControls()
  {
   Form1 f = new Form1();
   f.Show();
   // The window icon is expected at 16 pixels wide.
   Assert.Equal(16,f.Icon.Width);
   Assert.False(((TextBox)Get(f,"tbUserUrls")).Enabled);
   ((RadioButton)Get(f,"rbUser")).PerformClick();
   Assert.True(((TextBox)Get(f,"tbUserUrls")).Enabled);
   // In list mode, both engine choices are disabled.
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
   // The control shows the address it was sent to, so its text proves where the form navigated; on
   // failure the actual text is reported.
   Assert.True(WaitFor(delegate { return advert.Text.StartsWith("http://www.evteno.example/get_ads.php?from=linkdust&u="); }),advert.Text);
   // The advert is fetched again every minute.
   Assert.True(((Thread)Get(f,"tUpdate")).IsAlive);
   f.Close();
  }

  [Fact]
  public void ClosingEndsTheThreadsItStarted()
  {
   Form1 f = new Form1();
   f.Show();
   ((TextBox)Get(f,"tbUrl")).Text = "mysite.example";
   ((Button)Get(f,"btnStart")).PerformClick();
   // Gives the query thread time to start before the window closes.
   Thread.Sleep(500);
   f.Close();
   // Closing must end both the advert thread and the query thread.
   Assert.False(((Thread)Get(f,"tUpdate")).IsAlive);
   Assert.False(((Thread)Get(f,"tBacklink")).IsAlive);
  }

  [Fact]
  public void AnEmptyAddressOrListGivesAMessage()
  {
   Form1 f = new Form1();
   f.Show();
   // With the default mode and an empty address, the job stops with a message.
   Assert.Contains("错误：需要查询的网址不能为空!",Message(f));
   ((TextBox)Get(f,"tbUrl")).Text = "mysite.example";
   ((RadioButton)Get(f,"rbUser")).PerformClick();
   Assert.Contains("查询的反向链接网址!",Message(f));
   // After the error, the start button is enabled again.
   Assert.True(((Button)Get(f,"btnStart")).Enabled);
   f.Close();
  }

  [Fact]
  public void ListModeReportsEachLinkToTheSite()
  {
   Form1 f = new Form1();
   ((TextBox)Get(f,"tbKeywords")).Text = "工具";
   ((RadioButton)Get(f,"rbUser")).Checked = true;
   // draft.example's last link has no closing ">": the job must still end.
   ((TextBox)Get(f,"tbUserUrls")).Text = "blog.example\r\nhttp://news.example/\r\nhttp://down.example/\r\nhttp://other.example/\r\nhttp://draft.example/";
   string[] rows = RunJob(f,"mysite.example","用户输入地址");
   // The ten workers add their rows to one list at the same time.
   Assert.True(((ArrayList)Get(f,"alBacklink")).IsSynchronized);
   Assert.Contains("http://blog.example|正常|小明的博客|3|http://mysite.example|我的网站 mysite|页面顶部|3",rows);
   Assert.Contains("http://blog.example|正常|小明的博客|3|http://mysite.example/about.html|[[图片]]|页面尾部|3",rows);
   Assert.Contains("http://news.example/|正常|每日新闻|1|http://mysite.example/tools.html|好用的网站工具|页面中部|2",rows);
   // A page that fails to load still gets a row, with empty text cells and zeros.
   Assert.Contains("http://down.example/|失败||0||||0",rows);
   // A page with no link to the site produces no row.
   Assert.DoesNotContain(rows,delegate(string r) { return r.StartsWith("http://other.example/"); });
   Assert.Contains("blog.example|2",rows);
   Assert.Contains("好用的网站工具|工具|1",rows);
   Assert.Contains("我的网站 mysite||1",rows);
  }

  [Theory]
  [InlineData("rbYahooCN","YahooCN")]
  [InlineData("rbYahooCOM","YahooCOM")]
  public void SearchModeReportsThePagesTheEngineFinds(string button,string engine)
  {
   Form1 f = new Form1();
   ((RadioButton)Get(f,button)).Checked = true;
   string[] rows = RunJob(f,"mysite.example",engine);
   Assert.Contains("http://blog.example/|正常|小明的博客|3|http://mysite.example|我的网站 mysite|页面顶部|3",rows);
   Assert.Contains("http://news.example/|正常|每日新闻|1|http://mysite.example/tools.html|好用的网站工具|页面中部|2",rows);
   // Builds the private method's name from the engine, such as "YahooCNBacklink", and expects 0
   // for a site that the engine finds nothing for.
   Assert.Equal(0,Call(f,"GetCount",engine+"Backlink","nobody.example"));
  }

  [Fact]
  public void GetHtmlTextReadsEachPageInItsDeclaredCharset()
  {
   Form1 f = new Form1();
   string source = "";
   // On success, the page text is placed in source.
   Assert.True(f.GetHtmlText("http://news.example/",ref source));
   Assert.Contains("每日新闻",source);
   Assert.True(f.GetHtmlText("http://blog.example/",ref source));
   Assert.Contains("小明的博客",source);
   // Both the advert page and a host that fails give false.
   Assert.False(f.GetHtmlText("http://www.evteno.example/get_ads.php",ref source));
   Assert.False(f.GetHtmlText("http://down.example/",ref source));
  }

  [Fact]
  public void GetStringInTwoKeywordTakesTheTextBetweenTheMarkers()
  {
   Form1 f = new Form1();
   string output = "";
   int end = 0;
   // Searching from index 5 skips the first "<b>" and finds the next one at 11, so the text from
   // 14 up to "</b>" at 17 is "two", and end is 17.
   Assert.True(f.GetStringInTwoKeyword("<b>one</b> <b>two</b>",ref output,"<b>","</b>",5,ref end));
   Assert.Equal("two",output);
   Assert.Equal(17,end);
   // This overload has no end argument.
   Assert.True(f.GetStringInTwoKeyword("<b>one</b>",ref output,"<b>","</b>",0));
   Assert.Equal("one",output);
   // It returns false when the start marker is missing, the end marker is missing, or the input is
   // empty.
   Assert.False(f.GetStringInTwoKeyword("<b>one</b>",ref output,"<i>","</b>",0,ref end));
   Assert.False(f.GetStringInTwoKeyword("<b>one</b>",ref output,"<i>","</b>",0));
   Assert.False(f.GetStringInTwoKeyword("<b>one",ref output,"<b>","</b>",0,ref end));
   Assert.False(f.GetStringInTwoKeyword("<b>one",ref output,"<b>","</b>",0));
   Assert.False(f.GetStringInTwoKeyword("",ref output,"<b>","</b>",0));
   // Failed calls leave output unchanged, so it still holds "one" from the earlier successful
   // call.
   Assert.Equal("one",output);
  }
 }
}
