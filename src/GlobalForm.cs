using System.Windows.Forms;

namespace SimServerApp
{
    /// <summary>
    /// Shows the program's other forms for UniversalScript.Start.
    /// </summary>
    public class GlobalForm : Form
    {
        public void ShowForm(Form form)
        {
            form.Show();
        }
    }
}
