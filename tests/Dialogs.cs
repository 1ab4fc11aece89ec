using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Tests
{
    internal static class Dialogs
    {
        /// <summary>
        /// Answers the first dialog of that type the program shows, as a person would.
        /// </summary>
        public static Task Answer<TForm>(Action<TForm> answer) where TForm : Form => Task.Run(async () =>
        {
            for (var i = 0; i < 400; i++)
            {
                var form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    form.Invoke((Action)(() => answer(form)));
                    return;
                }
                await Task.Delay(50);
            }
        });
    }
}
