// Replacement for the outside PRCrack PageRank library: it asks the page-rank service of the stub server
// (stubs/web.py, reached as the program's HTTP proxy) for the rank of a page.
namespace PRCrack
{
 using System;
 using System.IO;
 using System.Net;

 public class PageRank
 {
  /// <summary>
  /// 获取页面的PR值，无法获取时返回空字符串
  /// </summary>
  public static string CheckPR(string url)
  {
   try
   {
    WebRequest request = WebRequest.Create("http://pagerank.example/rank?url="+Uri.EscapeDataString(url));
    using(StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
    {
     return reader.ReadToEnd().Trim();
    }
   }
   catch
   {
    return "";
   }
  }
 }
}
