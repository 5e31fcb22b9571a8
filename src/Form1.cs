/*
 * Collects the pages that link to one site and writes a sortable HTML report about them. The links
 * come either from Yahoo result pages or from URLs the user types. The start button runs
 * BacklinkFun on a background thread. It checks the input, fills the queue al (kept free of
 * duplicates through ht) and starts ten ThreadFun workers, which take URLs from al under
 * lock(this) and pass each to GetInfoFromUrl. GetInfoFromUrl adds Backlink records to the
 * synchronized alBacklink. BacklinkFun polls the workers once a second to drive the progress bar,
 * then builds the report from alBacklink and opens it. Changes to controls from these threads go
 * through Invoke, while a separate Updater thread reloads the embedded browser every minute.
 */
namespace LinkDust
{
 using System;
 using System.Drawing;
 using System.Collections;
 using System.ComponentModel;
 using System.Windows.Forms;
 using System.Threading;
 using System.Net;
 using System.IO;
 using System.Text.RegularExpressions;
 using System.Text;
 public class Form1 : System.Windows.Forms.Form
 {
  /// <summary>
  /// Report rows: one Backlink for a page that could not be fetched, or one per link to the checked
  /// site found on a fetched page. It is wrapped with ArrayList.Synchronized because ten workers
  /// add to it at once.
  /// </summary>
  ArrayList alBacklink;   // 临时变量链接
  /// <summary>
  /// Work queue of URLs; workers remove from the front, and its shrinking length drives the
  /// progress bar.
  /// </summary>
  ArrayList al;     // 页面队列
  /// <summary>
  /// Holds every URL already queued as a key, so a repeated result link or input line is queued
  /// once.
  /// </summary>
  Hashtable ht;     // 链接查重
  /// <summary>
  /// Worker threads of the current run, polled with IsAlive for completion and aborted when the
  /// form closes.
  /// </summary>
  ArrayList alThreads;   // 保存所有的线程
  
  Thread tBacklink;    // 总线程
  Thread tUpdate;     // 秀广告
  /// <summary>
  /// Engine name left after GetCount strips "COM", "CN" and "Backlink" (for example "Yahoo"); the
  /// next GetCount call waits longer when its engine name contains it.
  /// </summary>
  string lastSearch;    // 搜索时最后一次时间
 
  // 控件声明
  private System.Windows.Forms.Label label1;
  private System.Windows.Forms.Label label2;
  private System.Windows.Forms.GroupBox groupBox1;
  private System.Windows.Forms.ProgressBar progressBar1;
  private System.Windows.Forms.Label label4;
  private AxSHDocVw.AxWebBrowser axWebBrowser1;
  private System.Windows.Forms.TextBox tbKeywords;
  private System.Windows.Forms.TextBox tbUrl;
  private System.Windows.Forms.RadioButton rbSearch;
  private System.Windows.Forms.RadioButton rbUser;
  private System.Windows.Forms.RadioButton rbYahooCN;
  private System.Windows.Forms.RadioButton rbYahooCOM;
  private System.Windows.Forms.TextBox tbUserUrls;
  private System.Windows.Forms.Label lbState;
  private System.Windows.Forms.Button btnStart;
  /// <summary>
  /// 必需的设计器变量。
  /// </summary>
  private System.ComponentModel.Container components = null;

  public Form1()
  {
   //
   // Windows 窗体设计器支持所必需的
   //
   InitializeComponent();
  }

  /// <summary>
  /// 清理所有正在使用的资源。
  /// </summary>
  protected override void Dispose( bool disposing )
  {
   if( disposing )
   {
    if(components != null)
    {
     components.Dispose();
    }
   }
   base.Dispose( disposing );
  }

  #region Windows 窗体设计器生成的代码
  /// <summary>
  /// 设计器支持所需的方法 - 不要使用代码编辑器
  /// 修改此方法的内容。
  /// </summary>
  private void InitializeComponent()
  {
   System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
   this.label1 = new System.Windows.Forms.Label();
   this.tbKeywords = new System.Windows.Forms.TextBox();
   this.label2 = new System.Windows.Forms.Label();
   this.tbUrl = new System.Windows.Forms.TextBox();
   this.rbSearch = new System.Windows.Forms.RadioButton();
   this.rbUser = new System.Windows.Forms.RadioButton();
   this.groupBox1 = new System.Windows.Forms.GroupBox();
   this.rbYahooCOM = new System.Windows.Forms.RadioButton();
   this.rbYahooCN = new System.Windows.Forms.RadioButton();
   this.tbUserUrls = new System.Windows.Forms.TextBox();
   this.progressBar1 = new System.Windows.Forms.ProgressBar();
   this.lbState = new System.Windows.Forms.Label();
   this.label4 = new System.Windows.Forms.Label();
   this.axWebBrowser1 = new AxSHDocVw.AxWebBrowser();
   this.btnStart = new System.Windows.Forms.Button();
   this.groupBox1.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).BeginInit();
   this.SuspendLayout();
   // 
   // label1
   // 
   this.label1.Location = new System.Drawing.Point(8, 8);
   this.label1.Name = "label1";
   this.label1.Size = new System.Drawing.Size(424, 21);
   this.label1.TabIndex = 0;
   this.label1.Text = "关键字(如果没有，可以不填...多个关键字用 | 隔开)：";
   this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
   // 
   // tbKeywords
   // 
   this.tbKeywords.Location = new System.Drawing.Point(8, 32);
   this.tbKeywords.Name = "tbKeywords";
   this.tbKeywords.Size = new System.Drawing.Size(424, 21);
   this.tbKeywords.TabIndex = 1;
   this.tbKeywords.Text = "";
   // 
   // label2
   // 
   this.label2.Location = new System.Drawing.Point(8, 64);
   this.label2.Name = "label2";
   this.label2.Size = new System.Drawing.Size(424, 21);
   this.label2.TabIndex = 2;
   this.label2.Text = "网   址(填写您需要检测的网址)：";
   this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
   // 
   // tbUrl
   // 
   this.tbUrl.Location = new System.Drawing.Point(8, 88);
   this.tbUrl.Name = "tbUrl";
   this.tbUrl.Size = new System.Drawing.Size(424, 21);
   this.tbUrl.TabIndex = 3;
   this.tbUrl.Text = "http://";
   // 
   // rbSearch
   // 
   this.rbSearch.Checked = true;
   this.rbSearch.Location = new System.Drawing.Point(8, 120);
   this.rbSearch.Name = "rbSearch";
   this.rbSearch.Size = new System.Drawing.Size(192, 21);
   this.rbSearch.TabIndex = 4;
   this.rbSearch.TabStop = true;
   this.rbSearch.Text = "从搜索引擎获取反向链接网址";
   this.rbSearch.CheckedChanged += new System.EventHandler(this.rbSearch_CheckedChanged);
   // 
   // rbUser
   // 
   this.rbUser.Location = new System.Drawing.Point(8, 192);
   this.rbUser.Name = "rbUser";
   this.rbUser.Size = new System.Drawing.Size(424, 21);
   this.rbUser.TabIndex = 5;
   this.rbUser.Text = "用户输入(一行输入一个，未输入 http:// 的网址，系统会自行添加)";
   this.rbUser.CheckedChanged += new System.EventHandler(this.rbUser_CheckedChanged);
   // 
   // groupBox1
   // 
   this.groupBox1.Controls.Add(this.rbYahooCOM);
   this.groupBox1.Controls.Add(this.rbYahooCN);
   this.groupBox1.Location = new System.Drawing.Point(24, 144);
   this.groupBox1.Name = "groupBox1";
   this.groupBox1.Size = new System.Drawing.Size(408, 40);
   this.groupBox1.TabIndex = 6;
   this.groupBox1.TabStop = false;
   // 
   // rbYahooCOM
   // 
   this.rbYahooCOM.Location = new System.Drawing.Point(152, 16);
   this.rbYahooCOM.Name = "rbYahooCOM";
   this.rbYahooCOM.Size = new System.Drawing.Size(184, 21);
   this.rbYahooCOM.TabIndex = 7;
   this.rbYahooCOM.Text = "siteexplorer.search.yahoo.com";
   // 
   // rbYahooCN
   // 
   this.rbYahooCN.Checked = true;
   this.rbYahooCN.Location = new System.Drawing.Point(8, 16);
   this.rbYahooCN.Name = "rbYahooCN";
   this.rbYahooCN.Size = new System.Drawing.Size(144, 21);
   this.rbYahooCN.TabIndex = 6;
   this.rbYahooCN.TabStop = true;
   this.rbYahooCN.Text = "sitemap.cn.yahoo.com";
   // 
   // tbUserUrls
   // 
   this.tbUserUrls.Location = new System.Drawing.Point(8, 216);
   this.tbUserUrls.MaxLength = 99999999;
   this.tbUserUrls.Multiline = true;
   this.tbUserUrls.Name = "tbUserUrls";
   this.tbUserUrls.ScrollBars = System.Windows.Forms.ScrollBars.Both;
   this.tbUserUrls.Size = new System.Drawing.Size(424, 136);
   this.tbUserUrls.TabIndex = 7;
   this.tbUserUrls.Text = "";
   // 
   // progressBar1
   // 
   this.progressBar1.Location = new System.Drawing.Point(80, 360);
   this.progressBar1.Name = "progressBar1";
   this.progressBar1.Size = new System.Drawing.Size(352, 16);
   this.progressBar1.TabIndex = 8;
   // 
   // lbState
   // 
   this.lbState.Location = new System.Drawing.Point(8, 384);
   this.lbState.Name = "lbState";
   this.lbState.Size = new System.Drawing.Size(424, 16);
   this.lbState.TabIndex = 9;
   this.lbState.Text = "处理状态";
   this.lbState.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
   // 
   // label4
   // 
   this.label4.Location = new System.Drawing.Point(8, 360);
   this.label4.Name = "label4";
   this.label4.Size = new System.Drawing.Size(71, 16);
   this.label4.TabIndex = 10;
   this.label4.Text = "处理进度：";
   this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
   // 
   // axWebBrowser1
   // 
   this.axWebBrowser1.Enabled = true;
   this.axWebBrowser1.Location = new System.Drawing.Point(8, 408);
   this.axWebBrowser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser1.OcxState")));
   this.axWebBrowser1.Size = new System.Drawing.Size(274, 58);
   this.axWebBrowser1.TabIndex = 11;
   // 
   // btnStart
   // 
   this.btnStart.Location = new System.Drawing.Point(288, 408);
   this.btnStart.Name = "btnStart";
   this.btnStart.Size = new System.Drawing.Size(144, 58);
   this.btnStart.TabIndex = 12;
   this.btnStart.Text = "开始查询";
   this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
   // 
   // Form1
   // 
   this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
   this.ClientSize = new System.Drawing.Size(442, 471);
   this.Controls.Add(this.btnStart);
   this.Controls.Add(this.axWebBrowser1);
   this.Controls.Add(this.label4);
   this.Controls.Add(this.lbState);
   this.Controls.Add(this.progressBar1);
   this.Controls.Add(this.tbUserUrls);
   this.Controls.Add(this.groupBox1);
   this.Controls.Add(this.rbUser);
   this.Controls.Add(this.rbSearch);
   this.Controls.Add(this.label1);
   this.Controls.Add(this.tbUrl);
   this.Controls.Add(this.label2);
   this.Controls.Add(this.tbKeywords);
   this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
   this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
   this.MaximizeBox = false;
   this.Name = "Form1";
   this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
   this.Text = "LinkDust(反向链接查询工具) V1.00 - EvteNo.example";
   this.Load += new System.EventHandler(this.Form1_Load);
   this.Closed += new System.EventHandler(this.Form1_Closed);
   this.groupBox1.ResumeLayout(false);
   ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).EndInit();
   this.ResumeLayout(false);

  }
  #endregion

  /// <summary>
  /// 应用程序的主入口点。
  /// </summary>
  [STAThread]
  static void Main() 
  {
   // [STAThread] puts the UI thread in a single-threaded apartment, which the ActiveX web browser
   // control on this form needs.
   Application.Run(new Form1());
  }

  private void rbSearch_CheckedChanged(object sender, System.EventArgs e)
  {
   CheckChoose();
  }

  private void rbUser_CheckedChanged(object sender, System.EventArgs e)
  {
   CheckChoose();
  }
  
  /// <summary>
  /// 检查当前的选择行为
  /// </summary>
  private void CheckChoose()
  {
   // The engine choices apply only in search mode and the URL box only in user-input mode; both
   // radio handlers call this, so either change keeps the controls in step.
   if(rbSearch.Checked)
   {
    rbYahooCN.Enabled = true;
    rbYahooCOM.Enabled = true;
    tbUserUrls.Enabled = false;
   }
   else
   {
    rbYahooCN.Enabled = false;
    rbYahooCOM.Enabled = false;
    tbUserUrls.Enabled = true;
   }
  }

  /// <summary>
  /// 窗体载入
  /// </summary>
  private void Form1_Load(object sender, System.EventArgs e)
  {
   // Matches the initial state, where rbSearch starts checked, because CheckChoose has not run
   // yet.
   tbUserUrls.Enabled = false;
   // GetCount calls IndexOf with lastSearch, so it must not be null before the first search.
   lastSearch = "";

   // 启动刷新图
   tUpdate = new Thread(new ThreadStart(Updater));
   // Runs for the life of the form and is stopped only by Abort in Form1_Closed.
   tUpdate.Start();
  }

  /// <summary>
  /// 执行查询
  /// </summary>
  private void btnStart_Click(object sender, System.EventArgs e)
  {
   // 执行线程
   tBacklink = new Thread(new ThreadStart(BacklinkFun));
   // All of the search, fetching and report writing runs off the UI thread, so the window keeps
   // responding during a long run.
   tBacklink.Start();
  }

  /// <summary>
  /// 显示广告
  /// </summary>
  private void Updater()
  {
   string source = "";

   // After a one-second start delay, each loop picks a query value from 0 to 98, fetches it, and
   // only on success navigates the browser to the same URL, then waits a minute.
   Thread.Sleep(1000);
   while(true)
   {
    // 获取新的广告
    Random r = new Random();
    int i = r.Next(99);
    string url = "http://www.evteno.example/get_ads.php?from=linkdust&u="+i;
    if(GetHtmlText(url,ref source,"gb2312",""))
    {
     // Navigate takes its optional arguments as object references, so a zero flag and empty values
     // are passed through locals.
     object flags = 0;
     object empty = "";
     axWebBrowser1.Navigate(url,ref flags,ref empty,ref empty,ref empty);
    }
    Thread.Sleep(60000);
   }
  }

  /// <summary>
  /// 执行搜索线程
  /// </summary>
  private void BacklinkFun()
  {
   // 获取表单输入
   string url = tbUrl.Text.Trim();
   string userUrls = tbUserUrls.Text.Trim();

   // 检查输入数据是否有效
   if(url.Equals("")||url.Equals("http://"))
   {
    Invoke(new MethodInvoker(delegate { MessageBox.Show("错误：需要查询的网址不能为空!"); }));
    return;
   }
   // 去除链接中不正常的内容
   string goodUrl = "";
   // A URL typed without the scheme gets it added, and the corrected text is written back to the
   // box on the UI thread.
   if(url.IndexOf("http://")==-1) 
   { 
    goodUrl = "http://" + url;
    Invoke(new MethodInvoker(delegate { tbUrl.Text = goodUrl; }));
   } 
   else
   {
    goodUrl = url;
   }
   goodUrl = goodUrl.Replace("http://","");

   // 选择搜索引擎
   string st = "";
   if(rbYahooCN.Checked)
   {
    st = "YahooCN";
   }
   else if(rbYahooCOM.Checked)
   {
    st = "YahooCOM";
   }

   if(rbSearch.Checked)
   {
    if(st.Equals(""))
    {
     Invoke(new MethodInvoker(delegate { MessageBox.Show("请选择搜索引擎!"); }));
     return;
    }
   }
   else
   {
    if(rbUser.Checked && userUrls.Equals(""))
    {
     Invoke(new MethodInvoker(delegate { MessageBox.Show("查询的反向链接网址!"); }));
     return;
    }
   }

   // The inputs stay disabled until the report is done; every early return above happens before
   // this point.
   Invoke(new MethodInvoker(delegate
   {
    btnStart.Enabled = false;
    tbKeywords.Enabled = false;
    tbUrl.Enabled = false;
   }));
   
   // Fresh collections for each run, so results from an earlier run never mix in.
   al = new ArrayList();
   ht = new Hashtable();
   alBacklink = ArrayList.Synchronized(new ArrayList());

   // 资源初始化
   Invoke(new MethodInvoker(delegate { lbState.Text = "正在准备查询资料收集..."; }));
   int count;
   if(rbSearch.Checked)
   {
    // 读取搜索引擎的查询数目 （网站反向链接的页面数）
    count = GetCount(st + "Backlink",goodUrl);
    // 抽取页面 
    GetBacklink(goodUrl,al,ht,st,count);
   }
   else
   {
    string[] strs = tbUserUrls.Text.Trim().Replace("\r","").Split('\n');
    for(int i=0;i<strs.Length;i++)
    {
     try
     {
      if(strs[i].Trim().IndexOf("http://")==-1)
      {
       strs[i] = "http://"+strs[i];
      }
      if(!ht.ContainsKey(strs[i].Trim()))
      {
       al.Add(strs[i].Trim());
       ht.Add(strs[i].Trim(),strs[i].Trim());
      }
     }
     catch
     {
     }
    }
    // In this mode st becomes a label used in the report title and the file name.
    st = "用户输入地址";
   }

   // 启动进度条
   Invoke(new MethodInvoker(delegate { progressBar1.Value = 0; }));
   alThreads = new ArrayList();

   // 创建线程，允许最大线程数
   int intThreadCount = 10;
   // Ten workers share the one queue, so up to ten pages are fetched at the same time.
   for(int i=0;i<intThreadCount;i++)
   {
    Thread lThread = new Thread(new ThreadStart(ThreadFun));
    lThread.Start();
    alThreads.Add(lThread);
   }

   // 各子线程循环，判断是否全部执行完成
   int intOldCount = al.Count;
   while(true)
   {
    if(intOldCount == 0)
    {
     Invoke(new MethodInvoker(delegate { progressBar1.Value = 100; }));
    }
    else
    {
     Invoke(new MethodInvoker(delegate { progressBar1.Value = (intOldCount-al.Count)*100/intOldCount; }));
    }
    bool running = false;
    // The run is over only when every worker has ended; workers end once they find the queue
    // empty.
    for(int i=0;i<alThreads.Count;i++)
    {
     if(((Thread)alThreads[i]).IsAlive)
     {
      running = true;
     }
    }
    if(!running)
    {
     break;
    }
    Thread.Sleep(1000);
   }

   // 生成报表
   Invoke(new MethodInvoker(delegate { lbState.Text = "准备生成报表..."; }));
   // Underscores replace the colons in the time because the stamp becomes part of a Windows file
   // name.
   string strDatetime = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");

   StringBuilder sb = new StringBuilder();
   // Report head with the styles and the first table; the sortable, sortLine and sortType
   // attributes are read by the script appended at the end.
   sb.Append("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"> <html><head><meta http-equiv=\"Content-Type\" content=\"text/html;charset=GB2312\" /><title>"+strDatetime+" - "+goodUrl+" - "+st+" - 反向链接报告</title><style type=\"text/css\">body{font-family:Tahoma,宋体;text-align:center;font-size:12px;color:#333;}a{color:#333;text-decoration:none;} a:hover{color:#000;text-decoration:underline;}#header{margin:10px auto;font-size:18px;font-weight:bold;color:#000066;}#link{text-align:left;font-size:12px;}.lt{color:#000033;overflow:hidden;text-align:center;}table{word-break:break-all;border-collapse:collapse;border:solid #ccc;border-width:1px 0 0 1px;} table th,table td {border:solid #999;border-width:0 1px 1px 0;padding:2px;}tfoot td {text-align:center;}</style></head><body><div id=\"header\">〖"+goodUrl+"〗 的反向链接报告</div><div id=\"link\"><span>反向链接列表 - </span> - <font color=\"#0000FF\">小提示：点击表格头部可以为列排序。</font><br /><br /><table sortable=true class=\"lt\" border=1 > <thead> <tr sortLine=true> <td width=\"200px\">网址</td><td width=\"35px\">访问状态</td><td width=\"250px\">标题</td><td sortType=\"float\" width=\"20px\">PR</td><td width=\"200px\">反向链接指向地址</td><td width=\"120px\">锚文字</td><td width=\"70px\">锚文字位置</td><td sortType=\"float\" width=\"50px\">导出链接个数</td></tr></thead><tbody>");

   // 迭代器初始化
   ArrayList alDomain = new ArrayList();
   ArrayList alPr = new ArrayList();
   ArrayList alUrl = new ArrayList();
   ArrayList alBacklinkText = new ArrayList();
   
   // alBacklink is read only after every worker has ended, so no row is added while this loop
   // runs.
   for(int i=0;i<alBacklink.Count;i++)
   {
    alDomain.Add(GetDomainFromUrl(((Backlink)alBacklink[i]).url));
    alPr.Add(((Backlink)alBacklink[i]).PR);
    alUrl.Add(((Backlink)alBacklink[i]).backUrl);
    alBacklinkText.Add(((Backlink)alBacklink[i]).backTitle);
    
    // A failed page gets a red failure mark in the status column. Links pass through HtmlHref and
    // text through HtmlText before entering the HTML.
    sb.Append("<tr><td width=\"220px\"><a href=\""+HtmlHref(((Backlink)alBacklink[i]).url)+"\" target=_blank>"+HtmlText(((Backlink)alBacklink[i]).url)+"</a></td><td width=\"35px\">"+(((Backlink)alBacklink[i]).state?"正常":"<font color=#d3192d>失败</font>")+"</td><td width=\"260px\"><a href=\""+HtmlHref(((Backlink)alBacklink[i]).url)+"\" target=_blank>"+HtmlText(((Backlink)alBacklink[i]).title)+"</a></td><td width=\"20px\">"+((Backlink)alBacklink[i]).PR+"</td><td width=\"220px\"><a href=\""+HtmlHref(((Backlink)alBacklink[i]).backUrl)+"\" target=_blank>"+HtmlText(((Backlink)alBacklink[i]).backUrl)+"</a></td><td width=\"120px\">"+HtmlText(((Backlink)alBacklink[i]).backTitle)+"</td><td width=\"70px\">"+HtmlText(((Backlink)alBacklink[i]).backPosition)+"</td><td width=\"50px\">"+((Backlink)alBacklink[i]).outLinkCount+"</td></tr>");
   }
   sb.Append("</tbody><tfoot><tr><td colspan=4 align=center style=\"font-size:15;color:red\"></td></tr></tfoot></table>");

   sb.Append("<br /><span>来源网址域名 统计信息</span><br />");
   sb.Append("<table sortable=true class=\"lt\" border=1 ><thead><tr sortLine=true><td width=\"420px\">网址</td><td sortType=\"float\" width=\"100px\">数量</td></tr></thead>");
   // Counts equal values: take the first entry, remove every later copy while counting it, and
   // repeat. [a,b,a] gives a:2 then b:1, in order of first appearance; an empty domain is counted
   // but not shown.
   while(alDomain.Count>0)
   {
    string cur = Convert.ToString(alDomain[0]);
    int curCount = 1;
    alDomain.RemoveAt(0);
    for(int i=0;i<alDomain.Count;i++)
    {
     if(Convert.ToString(alDomain[i]).Equals(cur))
     {
      alDomain.RemoveAt(i);
      i--;
      curCount++;
     }
    }
    if(!cur.Equals(""))
    {
     sb.Append("<tr><td width=\"420px\"><a href=\""+HtmlHref("http://"+cur)+"\" target=_blank>"+HtmlText(cur)+"</a></td><td width=\"100px\">"+curCount+"</td></tr>");
    }
   }
   sb.Append("</table>");

   sb.Append("<br /><span>PR 统计信息</span><br />");
   sb.Append("<table sortable=true class=\"lt\" border=1 ><thead><tr sortLine=true><td sortType=\"float\" width=\"420px\">PR</td><td sortType=\"float\" width=\"100px\">数量</td></tr></thead>");
   // Same counting for PR, with no skip, since every PR value is an integer.
   while(alPr.Count>0)
   {
    string cur = Convert.ToString(alPr[0]);
    int curCount = 1;
    alPr.RemoveAt(0);
    for(int i=0;i<alPr.Count;i++)
    {
     if(Convert.ToString(alPr[i]).Equals(cur))
     {
      alPr.RemoveAt(i);
      i--;
      curCount++;
     }
    }
    sb.Append("<tr><td width=\"420px\">"+HtmlText(cur)+"</td><td width=\"100px\">"+curCount+"</td></tr>");
   }
   sb.Append("</table>");

   sb.Append("<br /><span>链回网址 统计信息</span><br />");
   sb.Append("<table sortable=true class=\"lt\" border=1 ><thead><tr sortLine=true><td width=\"420px\">链回网址</td><td sortType=\"float\" width=\"100px\">数量</td></tr></thead>");
   // Same counting for the target links; an empty value is left out of the table.
   while(alUrl.Count>0)
   {
    string cur = Convert.ToString(alUrl[0]);
    int curCount = 1;
    alUrl.RemoveAt(0);
    for(int i=0;i<alUrl.Count;i++)
    {
     if(Convert.ToString(alUrl[i]).Equals(cur))
     {
      alUrl.RemoveAt(i);
      i--;
      curCount++;
     }
    }
    if(!cur.Equals(""))
    {
     sb.Append("<tr><td width=\"420px\"><a href=\""+HtmlHref(cur)+"\" target=_blank>"+HtmlText(cur)+"</a></td><td width=\"100px\">"+curCount+"</td></tr>");
    }
   }
   sb.Append("</table>");
   
   sb.Append("<br /><span>锚文本 统计信息</span><br />");
   sb.Append("<table sortable=true class=\"lt\" border=1 ><thead><tr sortLine=true><td width=\"420px\">锚文字</td><td width=\"220px\">含有关键字</td><td sortType=\"float\" width=\"100px\">数量</td></tr></thead>");
   // Keywords are split on '|', e.g. "blog|news" gives two keywords; blank parts are skipped
   // below.
   string[] keywords = tbKeywords.Text.Trim().Split('|');
   while(alBacklinkText.Count>0)
   {
    string hasKeyword = "";
    string cur = Convert.ToString(alBacklinkText[0]);
    int curCount = 1;
    alBacklinkText.RemoveAt(0);
    // 处理含有关键字
    for(int j=0;j<keywords.Length;j++)
    {
     string keyword = keywords[j].Trim();
     if(!keyword.Equals(""))
     {
      // Anchor text comes from page source that GetInfoFromUrl lowercased, so the keyword is
      // lowercased to match. Keyword "Blog" matches "my blog" and is listed as typed.
      if(cur.IndexOf(keyword.ToLower())!=-1)
      {
       if(hasKeyword.Equals(""))
       {
        hasKeyword = keyword;
       }
       else
       {
        hasKeyword = hasKeyword + ","+keyword;
       }
      }
     }
    }
    for(int i=0;i<alBacklinkText.Count;i++)
    {
     if(Convert.ToString(alBacklinkText[i]).Equals(cur))
     {
      alBacklinkText.RemoveAt(i);
      i--;
      curCount++;
     }
    }
    if(!cur.Equals(""))
    {
     sb.Append("<tr><td width=\"420px\">"+HtmlText(cur)+"</a></td><td width=\"220px\">"+System.Web.HttpUtility.HtmlEncode(hasKeyword)+"</td><td width=\"100px\">"+curCount+"</td></tr>");
    }
   }
   sb.Append("</table>");

   // Script that makes tables marked sortable sort on a click on a header cell. It uses
   // document.all and attachEvent, so it works only in the old Internet Explorer DOM.
   sb.Append("<script language=\"javascript\">\r\nvar tmptables = document.all.tags(\"table\");  \r\nfor (var i=0;i<tmptables.length;i++)  \r\nif (tmptables[i].sortable)  \r\nattachTable(tmptables[i])  \r\nvar sortLine,sortCol;  \r\n \r\nfunction tableToArray(tmptable)  \r\n{  \r\nvar result = new Array();  \r\nif (tmptable.tHead == null)  \r\n{  \r\nfor (var i=tmptable.firstChild.children.length-1;i>sortLine;i--)  \r\n{  \r\nvar tmptr = tmptable.firstChild.children[i];  \r\nresult[result.length] = tmptr.cloneNode(true);  \r\n}  \r\n}  \r\nelse  \r\n{  \r\nfor (var i=tmptable.children[1].children.length-1;i>-1;i--)  \r\n{  \r\nvar tmptr =tmptable.children[1].children[i];   \r\nresult[result.length] = tmptr.cloneNode(true);  \r\n}  \r\n}  \r\nreturn result;  \r\n}  \r\n \r\nfunction sortArrayFloat(arg1,arg2)   \r\n{  \r\nif (parseInt(arg1.children[sortCol].innerText) > parseFloat(arg2.children[sortCol].innerText)) return 1  \r\nelse \r\n\t  return -1  \r\n}  \r\nfunction sortArrayString(arg1,arg2)   \r\n{  \r\nif (arg1.children[sortCol].innerText > arg2.children[sortCol].innerText) return 1  \r\nelse return -1  \r\n}  \r\n \r\nfunction arrayToTable(ar,tmptable)  \r\n{  \r\nif (tmptable.tHead == null)  \r\ntmptbody = tmptable.firstChild;  \r\nelse  \r\ntmptbody = tmptable.children[1];  \r\n \r\nfor (var i=0;i<ar.length;i++)  \r\n{  \r\ntmptbody.deleteRow(ar[i].rowIndex);  \r\n}  \r\nvar tmptbody;  \r\nfor (var i=0;i<ar.length;i++)  \r\n{  \r\ntmptbody.insertBefore(ar[i]);  \r\n}  \r\n}  \r\n \r\nfunction sortTable()  \r\n{  \r\n \r\nvar elm = event.srcElement;  \r\nvar tmptr = elm.parentNode;  \r\ntmptable = tmptr.parentNode.parentNode;  \r\n \r\nfor (var i=0;i<tmptr.children.length; i++)  \r\n{  \r\nif (tmptr.children[i] == elm )  \r\nbreak  \r\n}  \r\nsortCol = i;  \r\nsortLine = tmptable.sortLine;  \r\nvar ar = tableToArray(tmptable);  \r\nif (elm.sortType == \"float\")  \r\nar.sort(sortArrayFloat);  \r\nelse  \r\nar.sort(sortArrayString);  \r\n \r\nif (elm.reverse == true)  \r\n{  \r\nelm.reverse = false;  \r\nar.reverse();  \r\n}  \r\nelse  \r\n{  \r\nelm.reverse = true;  \r\n}  \r\narrayToTable(ar,tmptable);  \r\n}  \r\n \r\nfunction attachTable(tmptable)  \r\n  \r\n{  \r\nvar line = 0;  \r\nfor (var i=0;i<tmptable.firstChild.children.length ; i++)  \r\nif (tmptable.firstChild.children[i].sortLine)  \r\nline = i ;  \r\nvar tds = tmptable.firstChild.children[line].children;  \r\nfor (var i=0;i<tds.length;i++)  \r\n{  \r\ntds[i].attachEvent(\"onclick\",sortTable);  \r\ntds[i].style.cursor=\"hand\";  \r\ntds[i].style.fontWeight=\"bold\"  \r\n}  \r\ntmptable.sortLine=line;  \r\n} </script>\r\n</body>\r\n</html>");

   // 保存报表在指定文件夹
   Directory.CreateDirectory(Directory.GetCurrentDirectory()+"\\report");
   // Characters Windows forbids in file names are removed from the URL, e.g. "a.com/x?y" gives
   // "a.comxy".
   string path = Directory.GetCurrentDirectory()+"\\report\\"+strDatetime+" - "+goodUrl.Replace("\\","").Replace("/","").Replace(":","").Replace("*","").Replace("?","").Replace("\"","").Replace("<","").Replace(">","").Replace("|","")+" - "+st+".html";
   // Written in gb2312 to match the charset named in the report's meta tag.
   WriteInFile(path,sb.ToString());

   // 浏览报表
   try
   {
    // Process.Start on a file path opens it with the program registered for .html; an exception
    // leads to the failure text instead.
    OpenUrl(path);
    Invoke(new MethodInvoker(delegate { lbState.Text = "打开报表成功，任务完成!"; }));
   }
   catch
   {
    Invoke(new MethodInvoker(delegate { lbState.Text = "打开报表失败!"; }));
   }
   

   // Re-enables the inputs disabled before the run.
   Invoke(new MethodInvoker(delegate
   {
    btnStart.Enabled = true;
    tbKeywords.Enabled = true;
    tbUrl.Enabled = true;
   }));
  }
  
  
  /// <summary>
  /// 线程方法-取出队列,获取信息
  /// </summary>
  private void ThreadFun()
  {
   // Checking and removing inside one lock keeps two workers from taking the same URL; the fetch
   // runs outside the lock, so workers do not wait on each other's network calls.
   while(true)
   {
    string url = "";
    // 加锁取出队列
    lock(this)
    {
     if(al.Count==0)
     {
      break;
     }
     url = Convert.ToString(al[0]);
     al.RemoveAt(0);
    }
    GetInfoFromUrl(url,alBacklink);
   }
  }

  /// <summary>
  /// 窗体关闭
  /// </summary>
  private void Form1_Closed(object sender, System.EventArgs e)
  {
   // Aborts every running worker, the updater and the search thread, then waits only for the
   // updater and the search thread to stop.
   if(alThreads!=null)
   {
    for(int i=0;i<alThreads.Count;i++)
    {
     if(((Thread)alThreads[i]).IsAlive)
     {
      ((Thread)alThreads[i]).Abort();
     }
    }
   }
   if(tUpdate!=null)
   {
    tUpdate.Abort();
   }
   if(tBacklink!=null)
   {
    tBacklink.Abort();
   }
   while(tUpdate!=null&&tUpdate.IsAlive)
   {
    Thread.Sleep(100);
   }
   while(tBacklink!=null&&tBacklink.IsAlive)
   {
    Thread.Sleep(100);
   }
  }
  
  /// <summary>
  /// 访问指定的url
  /// </summary>
  private void OpenUrl(String url)
  {
   if (!url.Equals(""))
   {
    System.Diagnostics.Process.Start(url);
   }
  }

  /// <summary>
  /// 写入文本
  /// </summary>
  private bool WriteInFile(string path,string info)
  {
   try
   {
    // FileMode.Create replaces an existing report of the same name; any exception makes the method
    // return false.
    FileStream o = File.Open(path, FileMode.Create);
    byte[] data = System.Text.Encoding.GetEncoding("gb2312").GetBytes(info);
    o.Write(data,0,data.Length);
    o.Close();
   }
   catch
   {
    return false;
   }
   return true;
  }

  /// <summary>
  /// 从指定的url中抓取相关信息
  /// </summary>
  private void GetInfoFromUrl(string url,ArrayList alBacklink)
  {

   string myUrl = GetDomainFromUrl(tbUrl.Text);
   
   Invoke(new MethodInvoker(delegate { lbState.Text = "正在访问网页：" + url; }));
   
   // Base record for the page. It is added as is only when the fetch fails; on success its fields
   // are copied into one record per matching link.
   Backlink bl = new Backlink();
   bl.url = url;
   
   string source = "";
   if(!GetHtmlText(bl.url,ref source))
   {
    // 无法访问
    bl.state = false;
    alBacklink.Add(bl);
    return;
   }
   bl.state = true;
   
   Invoke(new MethodInvoker(delegate { lbState.Text = "正在分析网页：" + url; }));
   
   
   // 小写
   source = source.ToLower();
   // 当前域名
   string domain = GetDomainFromUrl(url);

   // 获取标题
   string title = "";
   // Normalizes tags so the markers below can be exact: spaces after "<" and before ">" are
   // removed, then each ">" gets one space before it. "<a href='x'>" becomes "<a href='x' >" and
   // "</a>" becomes "</a >".
   source = Regex.Replace(source, "< +","<");
   source = Regex.Replace(source, " +>",">");
   source = Regex.Replace(source, ">"," >");
   source = Regex.Replace(source, "  +"," ");
   
   if(!GetStringInTwoKeyword(source,ref title,"<title >","</title >",0))
   {
    bl.title = "未获取到标题";
   }
   else
   {
    bl.title = title;
   }
   // The source is cut down to the body; a page with no "</body >" returns here and adds no record
   // at all.
   if(!GetStringInTwoKeyword(source,ref source,"<body","</body >",0))
   {
    return;
   }

   bl.outLinkCount = GetOutLinkCount(source,domain);
   bl.PR = GetPR(url);

   // Body length is the base for the position ratio of each link.
   int length = source.Length;
   int intstart = 0;
   int intend = 0;
   while(true)
   {
    string href = "";
    intstart = source.IndexOf("<a",intend);
    if(intstart==-1)
    {
     break;
    }
    else
    {
     // Reads the href value up to the next space. Because every ">" now has a space before it,
     // "href='x' >" gives "'x'"; intend is set to that space.
     if(!GetStringInTwoKeyword(source,ref href,"href="," ",intstart,ref intend))
     {
      break;
     }
     
     // IndexOf searching from intstart never returns less than intstart, so this test is true only
     // when no " >" follows this "<a" at all. The scan then goes on past this "<a".
     if(intstart>source.IndexOf(" >",intstart))
     {
      // Skips past this "<a" so the next IndexOf finds the following one.
      intend = intstart+2;
     }
     else
     {
      intstart = intend;
      // 过滤引号
      href = Regex.Replace(href,"'|\"","");
      if(href.IndexOf("http://")!=-1)
      {
       if(href.IndexOf(domain)==-1)
       {
        if(href.IndexOf(myUrl)!=-1)
        {
         // 获取当前反向链接对象属性
         Backlink t = new Backlink(); 
         t.url = bl.url;
         t.title = bl.title;
         t.state = bl.state;
         t.PR = bl.PR;
         t.outLinkCount = bl.outLinkCount;
         
         // 对反向链接属性重新设定
         t.backUrl = GetCleanUrl(href);

         #region 获取锚文字位置
         // Place of the link in the body: at 500 of 2000 the ratio is 0.25, the top; up to 0.6 is
         // the middle, beyond it the bottom.
         float position = (float)intstart/length;
         if(position<=0.3)
         {
          t.backPosition = "页面顶部";
         }
         else if(position>0.3&&position<=0.6)
         {
          t.backPosition = "页面中部";
         }
         else
         {
          t.backPosition = "页面尾部";
         }
         // Moves to the ">" that closes the a tag; if none is found the rest of the page is not
         // scanned.
         intstart = source.IndexOf(">",intstart);
         if(intstart==-1)
         {
          break;
         }
         string anchorText = "";
         // Anchor text is what lies between that ">" and "</a >"; intend ends at the start of "</a
         // >".
         if(!GetStringInTwoKeyword(source,ref anchorText,">","</a >",intstart,ref intend))
         {
          break;
         }
         // An image gets a text marker before tags are removed, so an image-only link still has
         // visible anchor text.
         anchorText = anchorText.Replace("<img","[[图片]]<img");
         anchorText = Regex.Replace(anchorText,"\r|\n|\t","");
         anchorText = Regex.Replace(anchorText,"<.*?>","");
	       
         // Any text before a leftover ">" is dropped, keeping only what follows the last one.
         int last = anchorText.LastIndexOf(">");
         if(last!=-1)
         {
          anchorText = anchorText.Substring(last+1,anchorText.Length-last-1);
         }
         t.backTitle = anchorText;
         #endregion
         
         // Scanning resumes after this anchor, so nested or repeated matches are not read twice.
         intstart = intend;
         alBacklink.Add(t);
        }
       }
      }
     }
    }
   }
  }

  /// <summary>
  /// 将网页中取得的文字编码为报表中的文本
  /// </summary>
  private string HtmlText(string text)
  {
   // Null text gives an empty cell.
   if(text==null)
   {
    return "";
   }
   // Text is decoded before encoding so that entities already in the page, such as "&amp;", are
   // not encoded twice.
   return System.Web.HttpUtility.HtmlEncode(System.Web.HttpUtility.HtmlDecode(text));
  }

  /// <summary>
  /// 将网址编码为报表中的链接地址
  /// </summary>
  private string HtmlHref(string url)
  {
   // Entities are decoded first, so "&amp;" in a link is not encoded twice below.
   string u = System.Web.HttpUtility.HtmlDecode(url==null?"":url).Trim();
   string lower = u.ToLower();
   // Only http and https links become live links; anything else, e.g. a javascript: link, becomes
   // "#".
   if(!lower.StartsWith("http://") && !lower.StartsWith("https://"))
   {
    return "#";
   }
   return System.Web.HttpUtility.HtmlEncode(u);
  }

  private string GetCleanUrl(string url)
  {
   // An https URL is returned as it is.
   if(url.IndexOf("https://")!=-1)
   {
    return url;
   }
   if(url.Length==0)
   {
    return "";
   }
   
   string result = "";
   url = url.Replace("http://","");
   int index = url.Replace("\\","/").LastIndexOf('/');

   if(index==url.Length-1)
   {
    result = url.Substring(0,url.Length-1);
   }
   else
   {
    result = url;
   }
   return "http://"+result;
  }
  
  /// <summary>
  /// 提取url域名信息
  /// </summary>
  private string GetDomainFromUrl(string url)
  {
   string result = "";
   url = url.Replace("http://","");
   int index = url.Replace("\\","/").IndexOf('/');
   if(index != -1)
   {
    result = url.Substring(0,index);
    return result;
   }
   else
   {
    result = url; //index==-1
   }
   return result;
   
  }
  
  /// <summary>
  /// 获取源代码中的导出链接数量信息
  /// </summary>
  private int GetOutLinkCount(string source,string domain)
  {
   int index = 0;
   int intend = 0;
   int num = 0;
   while(true)
   {
    string href = "";
    if(!GetStringInTwoKeyword(source,ref href,"href="," ",index,ref intend))
    {
     break;
    }
    index = intend;
    // 去除引号
    href = Regex.Replace(href,"'|\"","");
    // 开头存在http://
    if(href.IndexOf("http://")!=-1)
    {
     if(href.IndexOf(domain)==-1)
     {
      num = num + 1;
     }
    }
   }
   return num;
  }

  /// <summary>
  /// 获取PR值
  /// </summary>
  private int GetPR(string url)
  {
   // The PageRank checker returns its value as a string; an empty result counts as PR 0, and
   // anything else is parsed as an integer.
   string source = PRCrack.PageRank.CheckPR(url);
   if(source.Equals(""))
   {
    return 0;
   }
   return int.Parse(source);
  }
  
  /// <summary>
  /// 清除多余代码
  /// </summary>
  private void ClearHtml(ref string source)
  {
   // Each cleaning step is followed by a 200 ms pause, and any exception ends the cleaning with
   // the source only partly processed.
   int INTERVAL = 200;
   try
   {
    #region try 解析html
    // 代码 去除head 内容 提取最后html标签之间的数据
    GetStringInTwoKeyword(source,ref source,"</head>","</html>",0);
    Thread.Sleep(INTERVAL);
    Thread.Sleep(INTERVAL);

    // 代码 去除编码 换行制表符等 保留代码
    source = Regex.Replace(source,"\\t|\\r|\\n","");	        
    // When the text contains an escaped closing tag, escaped angle brackets are turned back into
    // real ones so the steps below treat them as tags.
    if(source.IndexOf("&lt;/")!=-1)
    {
     source = source.Replace("&lt;","<");
     source = source.Replace("&gt;",">");
    }
    Thread.Sleep(INTERVAL);
	
    // 代码 去除特殊字符
    source = source.Replace("< ","<");
    source = source.Replace(" >",">");
    Thread.Sleep(INTERVAL);

    // 代码 去除空格 空白
    source = Regex.Replace(source,"&nbsp;|&nbsp|nbsp"," ");
    Thread.Sleep(INTERVAL);

    // 代码 去除多余空格
    source = Regex.Replace(source,"  +"," ");
    Thread.Sleep(INTERVAL);

    // 代码 去除空换行 空p
    source = Regex.Replace(source,"</p>|<br>|<br >","<br />");
    Thread.Sleep(INTERVAL);

    // 代码 去除&lt;/div &lt;/span 等无用代码 保留形如<div>数据
    source = Regex.Replace(source,"(<div|<span|<td)[^>]*>","$1>");
    Thread.Sleep(INTERVAL);

    // 添加代码 取出 A 地址 描点
    source = source.Replace("</a>","[[[/A]]]");
    Thread.Sleep(INTERVAL);

    // 按png方法 过滤数据 给这个数据加点换行 然后好过滤这段数据
    source = source.Replace("<br />","[[[BR]]]");
    source = source.Replace("<div>","[[[STA]]]");
    source = source.Replace("</div>","[[[/END]]]");
    source = source.Replace("<span>","[[[STA]]]");
    source = source.Replace("</span>","[[[/END]]]");
    source = source.Replace("<td>","[[[STA]]]");
    source = source.Replace("</td>","[[[/END]]]");
    Thread.Sleep(INTERVAL);
    
    // 代码 去除无用数据
    source = Regex.Replace(source,"<script[\\s\\S]+?</script>","");
    Thread.Sleep(INTERVAL);

    source = Regex.Replace(source,"<form[\\s\\S]+?</form>","");
    Thread.Sleep(INTERVAL);

    source = Regex.Replace(source,"<select[\\s\\S]+?</select>","");
    Thread.Sleep(INTERVAL);

    source = Regex.Replace(source,"<style[\\s\\S]+?</style>","");
    Thread.Sleep(INTERVAL);
    
    source = Regex.Replace(source,"<!--[\\s\\S]+?-->","");
    Thread.Sleep(INTERVAL);

    source = Regex.Replace(source,"<h1[\\s\\S]+?</h1>","");
    Thread.Sleep(INTERVAL);
    
    source = Regex.Replace(source,"<h2[\\s\\S]+?</h2>","");
    Thread.Sleep(INTERVAL);
    
    source = Regex.Replace(source,"<h3[\\s\\S]+?</h3>","");
    Thread.Sleep(INTERVAL);

    // 去除所有<>数据
    source = Regex.Replace(source,"<[\\s\\S]+?>","");
    Thread.Sleep(INTERVAL);

    // 还原换行
    source = source.Replace("[[[BR]]]","<br />");
    source = source.Replace("[[[STA]]]","<sta>");
    source = source.Replace("[[[/END]]]","</end>");
    Thread.Sleep(INTERVAL);
	  
    // 去除多余空格
    source = Regex.Replace(source,"  +"," ");
    Thread.Sleep(INTERVAL);
    #endregion
    
    // 去除空格和换行
    source = source.Replace("<sta></end>","");
    source = source.Replace("<sta> </end>","");

   }
   catch
   {}
  }

  /// <summary>
  /// 获取所有反向链接
  /// </summary>
  private void GetBacklink(string url,ArrayList al,Hashtable ht,string choose,int count)
  {
   string source = "";

   if(choose.Equals("YahooCN"))
   {
    // Yahoo.cn result pages hold 50 results, with at most 20 pages read. A count of 230 gives
    // 230/50 = 4, so pages 0 to 4 are read with b = 1, 51, 101, 151, 201; a count of 0 still reads
    // one page.
    int pageCount = count/50;
    if(pageCount>19)
    {
     pageCount = 19;
    }
    for(int i=0;i<=pageCount;i++)
    {
     // Invoke waits until the UI thread has run the delegate, so the captured i still holds this
     // page's number.
     Invoke(new MethodInvoker(delegate { lbState.Text = "正在查询 Yahoo.cn 第 "+(i+1)+" 页"; }));
     string searchUrl = "http://sitemap.cn.yahoo.com/search?p=http%3A%2F%2F"+url+"&bwm=i&bwmo=d&bwmf=s&b="+(1+i*50);
     if(GetHtmlText(searchUrl,ref source,"utf-8",""))
     {
      // The source is cut to the result list, then each link between ". <a href=\"" and the next
      // quote is queued if it is new.
      if(!GetStringInTwoKeyword(source,ref source,"<ul id=\"siteList\">","</ul>",0))
      {
       continue;
      }
      int intstart = 0;
      int intend = 0;
      string temp = "";
      while(true)
      {
       if(!GetStringInTwoKeyword(source,ref temp,". <a href=\"","\"",intstart,ref intend))
       {
        // 检索完成
        break;
       }
       try
       {
        if(!ht.ContainsKey(temp))
        {
         al.Add(temp);
         ht.Add(temp,temp);
        }
       }
       catch
       {
       }
       intstart = intend;
      }
      // Pauses one second between result pages.
      Thread.Sleep(1000);
     }
    }
    return;
   }

   if(choose.Equals("YahooCOM"))
   {
    // Yahoo.com pages hold 100 results, with at most 10 pages read: a count of 250 gives pages 0
    // to 2, with b = 1, 101, 201.
    int pageCount = count/100;
    if(pageCount>9)
    {
     pageCount = 9;
    }
    
    for(int i=0;i<=pageCount;i++)
    {
     Invoke(new MethodInvoker(delegate { lbState.Text = "正在查询 Yahoo.com 第 "+(i+1)+" 页"; }));
     string searchUrl = "http://siteexplorer.search.yahoo.com/advsearch?p=http%3A%2F%2F"+url+"&bwmf=u&bwm=i&bwmo=d&b="+(1+i*100);
     if(GetHtmlText(searchUrl,ref source,"utf-8",""))
     {
      if(!GetStringInTwoKeyword(source,ref source,"<ol","</ol>",0))
      {
       continue;
      }
      int intstart = 0;
      int intend = 0;
      string temp = "";
      while(true)
      {
       if(!GetStringInTwoKeyword(source,ref temp,"<a class=\"yschttl\" href=\"","\"",intstart,ref intend))
       {
        // 检索完成
        break;
       }
       // Result links are entity-decoded, so "&amp;" in a query string becomes "&".
       temp = System.Web.HttpUtility.HtmlDecode(temp);
       try
       {
        if(!ht.ContainsKey(temp))
        {
         al.Add(temp);
         ht.Add(temp,temp);
        }
       }
       catch
       {
       }
       intstart = intend;
      }
      Thread.Sleep(1000);
     }
    }
    // Any other engine name queues nothing.
    return;
   }
  }
  
  /// <summary>
  /// 得到两个字符串之间的字符串
  /// 此函数自动定位查找起始位置以下一个endIndex为开始
  /// 该endIndex外部需定义
  /// </summary>
  public bool GetStringInTwoKeyword(string source,ref string output,string sstr,string estr,int index,ref int endIndex)
  {
   if(source.Equals(""))
   {
    return false;
   }
   else
   {
    // Finds sstr from index, then estr after the end of sstr, and returns the text between. For "x
    // href='a' y" with "href=" and " " the output is "'a'" and endIndex is 10, the position of the
    // space, not the character after it.
    int ssindex = source.IndexOf(sstr,index);
    int esindex = -1;
    int next = -1;
    if (ssindex == -1)
    { return false; }
    next = source.IndexOf(estr,ssindex+sstr.Length);
    if (next!=-1)
    { esindex = next; }

    if (ssindex == -1 || esindex == -1)
    {	return false; }
    else
    {
     // Callers may pass the same variable as source and output: source is a copy taken at the
     // call, so the search uses the old text and the caller's variable is replaced only on
     // success. On false, output keeps its old value.
     output = source.Substring(ssindex+sstr.Length,esindex-ssindex-sstr.Length);
     endIndex = esindex;
     return true;
    }
   }
  }
  
  /// <summary>
  /// 得到两个字符串之间的字符串
  /// </summary>
  public bool GetStringInTwoKeyword(string source,ref string output,string sstr,string estr,int index)
  {
   if(source.Equals(""))
   {
    return false;
   }
   else
   {
    int ssindex = source.IndexOf(sstr,index);
    int esindex = -1;
    int next = -1;
    // Same search without returning the end position; it returns false when either marker is
    // missing.
    next = source.IndexOf(estr,ssindex+sstr.Length);
    if (next!=-1)
    { esindex = next; }

    if (ssindex == -1 || esindex == -1)
    {	return false; }
    else
    {
     output = source.Substring(ssindex+sstr.Length,esindex-ssindex-sstr.Length);
     return true;
    }
   }
  }
  
  /// <summary>
  /// 通过搜索引擎查找相关信息
  /// </summary>
  private int GetCount(string search,string domain)
  {
   // Pacing: 1 s before every query, 2 s more when this engine name contains the previous one (two
   // Yahoo queries in a row), and 3 s more for Sogou.
   Thread.Sleep(1000);
   if(search.IndexOf(this.lastSearch)!=-1)
   {
    Thread.Sleep(2000);
   }
   if(search.IndexOf("Sogou")!=-1)
   {
    Thread.Sleep(3000);
   }
   // "YahooCNBacklink" is stored as "Yahoo", so the CN and COM queries count as the same engine.
   lastSearch = search.Replace("COM","").Replace("CN","").Replace("Backlink","");
   
   string source = "";
   string tempData = "";
   
   // 抽取最抽数据 如已找到 4,610篇 中的4,610
   if(search.Equals("BaiduBacklink"))
   {
    string url = "http://www.baidu.com/s?wd=domain%3A"+domain+"&cl=3";
    if(!GetHtmlText(url,ref source,"gb2312",""))
    {
     return -2;
    }
    if(!GetStringInTwoKeyword(source,ref tempData,"找到相关网页","篇",0))
    {
     if(source.IndexOf("抱歉，没有找到与")!=-1)
     {
      return 0;
     }
     return -1;
    }
    // The approximate marker and thousands separators are removed before parsing, so "4,610" gives
    // 4610.
    tempData = tempData.Replace("约","").Replace(",","");
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }
   if(search.Equals("GoogleCNBacklink"))
   {
    string url = "http://www.google.cn/search?hl=zh-CN&q=link%3A"+domain+"&btnG=Google+%E6%90%9C%E7%B4%A2&meta=";
    if(!GetHtmlText(url,ref source,"utf-8",""))
    {
     return -2;
    }
    if(!GetStringInTwoKeyword(source,ref tempData,"<td align=right nowrap><font size=-1>","</b> 项链接到",0))
    {
     if(source.IndexOf("找不到和您的查询")!=-1)
     {
      return 0;
     }
     return -1;
    }
    // Google wraps the number in bold tags, so the prefix text and "<b>" are removed along with
    // commas.
    tempData = tempData.Replace("约有 <b>","").Replace("共有 <b>","").Replace(",","");
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }
   if(search.Equals("YahooCNBacklink"))
   {
    string url = "http://sitemap.cn.yahoo.com/search?&bwm=i&bwmo=d&bwmf=s&p=http%3A%2F%2F"+domain;
    if(!GetHtmlText(url,ref source,"utf-8",""))
    {
     return -2;
    }
    // Yahoo.cn count between its fixed text and "</strong> 条", e.g. "1,234" gives 1234.
    if(!GetStringInTwoKeyword(source,ref tempData,"链向该地址的网页： 共 <strong>","</strong> 条",0))
    {
     if(source.IndexOf("没有搜索到结果")!=-1)
     {
      return 0;
     }
     return -1;
    }
    tempData = tempData.Replace("约","").Replace(",","");
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }
   if(search.Equals("YodaoBacklink"))
   {
    string url = "http://www.yodao.com/search?q=link%3A"+domain+"&btnIndex=&ue=utf8&keyfrom=web.index";
    if(!GetHtmlText(url,ref source,"utf-8",""))
    {
     return -2;
    }
    // 取得最初匹配数据
    if(!GetStringInTwoKeyword(source,ref tempData,"<!-- RESULT_NO="," ",0))
    {
     if(source.IndexOf("抱歉，没有找到链接到")!=-1)
     {
      return 0;
     }
     return -1;
    }
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }
   if(search.Equals("SogouBacklink"))
   {
    // 当前页面不支持utf8页面 需要转换为gb2312
    string url = "http://www.sogou.com/web?query=link%3A"+domain;
    if(!GetHtmlText(url,ref source,"gb2312",""))
    {
     return -2;
    }
    if(!GetStringInTwoKeyword(source,ref tempData,"<div id=\"result-bar\" ><span>找到 "," 个网页",0))
    {
     if(source.IndexOf("抱歉，没有找到指向网页")!=-1)
     {
      return 0;
     }
     return -1;
    }
    tempData = tempData.Replace("约","").Replace(",","");
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }   
   if(search.Equals("GoogleCOMBacklink"))
   {
    string url = "http://www.google.com/search?hl=en&q=link%3A"+domain+"&btnG=Google+Search";
    if(!GetHtmlText(url,ref source,"utf-8",""))
    {
     return -2;
    }
    if(!GetStringInTwoKeyword(source,ref tempData,"</b> of ","</b>",0))
    {
     if(source.IndexOf("did not match any documents")!=-1)
     {
      return 0;
     }
     return -1;
    }
    tempData = tempData.Replace("about <b>","").Replace("<b>","").Replace(",","");
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }
   if(search.Equals("YahooCOMBacklink"))
   {
    string url = "http://siteexplorer.search.yahoo.com/advsearch?p=http%3A%2F%2F"+domain+"&bwm=i&bwmo=d&bwmf=u";
    if(!GetHtmlText(url,ref source,"utf-8",""))
    {
     return -2;
    }
    // Yahoo.com count from the "Inlinks (n)" heading; commas are removed.
    if(!GetStringInTwoKeyword(source,ref tempData,"<strong>Inlinks (",")</strong>",0))
    {
     if(source.IndexOf("URL not found")!=-1)
     {
      return 0;
     }
     return -1;
    }
    tempData = tempData.Replace(",","");
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }
   if(search.Equals("LiveBacklink"))
   {
    // For this engine the domain argument is fetched as the URL itself.
    string url = domain;
    if(!GetHtmlText(url,ref source,"utf-8",""))
    {
     return -2;
    }
    if(!GetStringInTwoKeyword(source,ref tempData,"找到相关网页","条",0))
    {
     if(source.IndexOf("对不起")!=-1)
     {
      return 0;
     }
     return -1;
    }
    tempData = tempData.Replace("约","").Replace(",","");
    int num = -1;
    try
    {
     num = int.Parse(tempData);
    }
    catch
    {
     return -1;
    }
    return num;
   }
   return -3;
  }
  
  /// <summary>
  /// 获取指定url的源代码
  /// </summary>
  public bool GetHtmlText(String url,ref string source,String encode,String referer)
  {
   // The name is uppercased so "utf-8" matches "UTF-8"; any other name, "gb2312" included, reads
   // with Encoding.Default, the system code page.
   encode = encode.ToUpper();
   HttpWebResponse objResponse = null;
   try
   {
    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create (url); 
    objRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; Maxthon; .NET CLR 1.1.4322)";
    objRequest.Referer = referer;
    
    // GetResponse throws for failed connections and for error status codes, so those end in the
    // catch and return false.
    objResponse =(HttpWebResponse) objRequest.GetResponse ();
    Stream objStream = objResponse.GetResponseStream ();
    StreamReader objStreamReader;
    if(encode.Equals("ASCII"))
    {
     objStreamReader = new StreamReader(objStream,System.Text.Encoding.ASCII);
    }
    else if(encode.Equals("UTF-8"))
    {
     objStreamReader = new StreamReader(objStream,System.Text.Encoding.UTF8);     
    }
    else
    {
     objStreamReader = new StreamReader(objStream,System.Text.Encoding.Default);

    }
    source = objStreamReader.ReadToEnd ();
    objStream.Close();
   }
   catch
   {
    // A response whose reading failed is closed too, so its connection is not kept.
    if(objResponse!=null)
    {
     objResponse.Close();
    }
    return false;
   }
   return true;
  }
  
  /// <summary>
  /// 获取url的源代码
  /// </summary>
  public bool GetHtmlText(String url,ref string source)
  {
   HttpWebResponse objResponse = null;
   try
   {
    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(url);
    // Each request may wait up to 240000 ms, four minutes, and follows redirects.
    objRequest.Timeout = 240000;
    objRequest.AllowAutoRedirect = true;

    objResponse = (HttpWebResponse)objRequest.GetResponse();
    Stream objStream = objResponse.GetResponseStream ();
    // First pass: read as gb2312 only to find the page's charset in its head; a page with no
    // "</head>" returns false even though source is already set.
    StreamReader objStreamReader = new StreamReader(objStream,System.Text.Encoding.GetEncoding("gb2312"));
    source = objStreamReader.ReadToEnd ();
    string head = "";
    // 销毁
    objStream.Close();
    
    // 根据encode进行编码操作
    if(!GetStringInTwoKeyword(source.ToLower(),ref head,"<head","</head>",0))
    {
     return false;
    }
    string encode = "";
    int pos1 = head.IndexOf("charset=");
    if(pos1==-1)
    {
     encode = "DEFAULT";
    }
    if(!encode.Equals("DEFAULT"))
    {
     int pos2 = head.IndexOf(">",pos1);
     // The charset runs up to the next ">" with spaces, quotes and slashes removed: `utf-8" />`
     // gives "utf-8".
     string charset = head.Substring(pos1+8,pos2-pos1-8).Replace(" ","").Replace("\"","").Replace("/","").Replace("\\","");
     if(charset.IndexOf("gb2312")==-1)
     {
      if(charset.IndexOf("utf-8")!=-1)
      {
       encode = "utf-8";
      }
      else if(charset.IndexOf("gbk")!=-1)
      {
       // A page declared as gbk is read as gb18030, which includes it.
       encode = "gb18030";
      }
      else
      {
       // Any other charset name goes to GetEncoding unchanged; a name it does not know throws, and
       // the method returns false.
       encode = charset;
      }
     }
     else
     {
      // A gb2312 page needs no second read, since the first pass already used that encoding.
      return true;
     }
    }
    // Second pass: the page is requested again and read with the detected encoding, or with
    // Encoding.Default when no charset was declared.
    objRequest = (HttpWebRequest)WebRequest.Create (url);
    objRequest.Timeout = 240000;
    objRequest.AllowAutoRedirect = true;
    objResponse =(HttpWebResponse) objRequest.GetResponse ();
    objStream = objResponse.GetResponseStream ();
    if(encode.Equals("DEFAULT"))
    {
     objStreamReader = new StreamReader(objStream,System.Text.Encoding.Default);
    }
    else
    {
     objStreamReader = new StreamReader(objStream,System.Text.Encoding.GetEncoding(encode));
    }
    source = objStreamReader.ReadToEnd ();
    // 销毁
    objStream.Close();
   }
   catch(Exception)
   {
    // A response whose reading failed is closed too, so its connection is not kept.
    if(objResponse!=null)
    {
     objResponse.Close();
    }
    return false;
   }
   return true;
  }
 }
}
