// Stand-in for DevComponents DotNetBar, a commercial Windows Forms control library that no
// registry serves. Only the form base class that the wait dialogs derive from; it draws the
// plain Windows Forms form and adds nothing.
namespace DevComponents.DotNetBar
{
    public class Office2007Form : System.Windows.Forms.Form
    {
    }
}
