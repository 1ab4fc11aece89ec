using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace AlteVia.Api
{
    public static class ApiCommon
    {
        /// <summary>
        /// The PKCS#11 and eToken wrappers by driver path, kept across requests.
        /// </summary>
        public static Dictionary<string, object> JalterioP11Dic { get; } = new Dictionary<string, object>();

        public static string GetWinErrorMsg(int code) => $"({code}) {new Win32Exception(code).Message}";

        public static string GetP11ErrorMsg(int code) => $"(0x{code:X8}) {Enum.GetName(typeof(P11.CK_RV), code) ?? "CKR_VENDOR_DEFINED"}";

        /// <summary>
        /// Shows a dialog on an STA thread of its own and waits for it; "" when cancelled.
        /// </summary>
        private static string ShowOnStaThread(Func<string> dialog)
        {
            var result = string.Empty;
            var thread = new Thread(() => result = dialog());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }

        public static string GetFilePathName(string filter) => ShowOnStaThread(() =>
        {
            using (var dialog = new OpenFileDialog { Filter = filter })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : string.Empty;
        });

        public static string GetSaveForderPathName() => ShowOnStaThread(() =>
        {
            using (var dialog = new FolderBrowserDialog())
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
        });
    }
}
