// Stand-in for the phone's soft keyboard (Microsoft.WindowsCE.Forms.InputPanel), a device that
// does not exist here. Settings only creates it.
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
  public class InputPanel
  {
    public InputPanel(IContainer container)
    {
    }
  }
}
