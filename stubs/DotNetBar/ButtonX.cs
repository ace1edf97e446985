// Stand-in for DotNetBar (DevComponents), a commercial control library that no registry serves:
// ButtonX is a plain Button with only the members the login window sets.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eButtonColor { BlueOrb }

    public class ButtonX : Button
    {
        private readonly ToolTip toolTip = new ToolTip();
        private eButtonColor colorTable;

        public eButtonColor ColorTable
        {
            get { return colorTable; }
            set
            {
                colorTable = value;
                BackColor = Color.FromArgb(49, 106, 197);
                ForeColor = Color.White;
            }
        }

        public string Tooltip
        {
            get { return toolTip.GetToolTip(this); }
            set { toolTip.SetToolTip(this, value); }
        }
    }
}
