using System.Windows.Forms;

namespace RainClassroom
{
    public class HelpForm : Form
    {
    }
}
