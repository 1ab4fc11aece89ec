using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace AlteVia.Forms
{
    /// <summary>
    /// Choices of the white list form on whether to give the request the access right or not
    /// </summary>
    public enum WhiteListChoice
    {
        /// <summary>
        /// Always allows the request and adds to the persistent white list
        /// </summary>
        AlwaysAllowed,

        /// <summary>
        /// Allows the request once
        /// </summary>
        AllowedOnce,

        /// <summary>
        /// Denies the request
        /// </summary>
        Deny
    }
}
