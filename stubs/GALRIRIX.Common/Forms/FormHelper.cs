// Stand-in for the maker's common library GALRIRIX.Forms: FormHelper.FixFormIcon, giving a form
// the program's own icon.
using System.Drawing;
using System.Windows.Forms;

namespace GALRIRIX.Forms
{
    public static class FormHelper
    {
        /// <summary>
        /// Sets the form's icon to the icon of the running program's executable.
        /// </summary>
        public static void FixFormIcon(Form form)
        {
            form.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }
    }
}
