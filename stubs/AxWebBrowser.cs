// Stand-in for Internet Explorer's ActiveX web browser control (AxSHDocVw.AxWebBrowser), which has no COM
// to run on here. It renders no page: it shows the address it was sent to.
namespace AxSHDocVw
{
 using System.ComponentModel;
 using System.Windows.Forms;

 public class AxWebBrowser : Label, ISupportInitialize
 {
  private AxHost.State ocxState;

  public AxWebBrowser()
  {
   // The address is shown as it is, so "&" is not taken as a mnemonic.
   UseMnemonic = false;
  }

  public AxHost.State OcxState
  {
   get
   {
    return ocxState;
   }
   set
   {
    ocxState = value;
   }
  }

  public void BeginInit()
  {
  }

  public void EndInit()
  {
  }

  /// <summary>
  /// 显示访问的地址（如同 ActiveX 控件的调用，在控件所在的线程上执行）
  /// </summary>
  public void Navigate(string URL,ref object Flags,ref object TargetFrameName,ref object PostData,ref object Headers)
  {
   Invoke(new MethodInvoker(delegate { Text = URL; }));
  }
 }
}
