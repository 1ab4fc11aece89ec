using System;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace AlteVia.Common
{
    public static class Helper
    {
        private static readonly ResourceManager Messages = new ResourceManager("AlteVia.Common.Messages", typeof(Helper).Assembly);

        /// <summary>
        /// The culture of the server's messages: invariant (English), zh-TW or zh-CN.
        /// </summary>
        public static CultureInfo ServerLanguage { get; set; } = CultureInfo.InvariantCulture;

        /// <summary>
        /// The message of that key in the server's language; the key itself where there is none.
        /// </summary>
        public static string GetLocalMsg(string key) => Messages.GetString(key, ServerLanguage) ?? key;

        /// <summary>
        /// "#RRGGBB" to a colour; an empty or malformed value gives Color.Empty.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            try
            {
                return string.IsNullOrEmpty(hex) ? Color.Empty : ColorTranslator.FromHtml(hex);
            }
            catch (Exception)
            {
                return Color.Empty;
            }
        }
    }
}
