// Stand-in for the outside SBControl assembly: the editor's main form, which plugins are handed at the
// start of a test play (PluginDef.OnStartTestPlay). Nothing of it is called beyond being a Form.
using System.Windows.Forms;

namespace SBControl
{
    public class SBEditorForm : Form
    {
    }
}
