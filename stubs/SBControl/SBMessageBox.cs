// Stand-in for the outside SBControl assembly (the editor's Windows Forms controls, not part of this
// project): written from its callers in src/, the message box hands on to the Windows Forms one.
using System.Windows.Forms;

namespace SBControl
{
    public static class SBMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
