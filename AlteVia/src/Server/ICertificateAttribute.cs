/*
 * Declares read-only file name, default path, password and subject DN strings, plus GetCertificate
 * returning an X509Certificate2.
 */
using System.Security.Cryptography.X509Certificates;

namespace AlteVia.Server
{
    public interface ICertificateAttribute
    {
        string FileName { get; }
        string FileDefaultPath { get; }
        string Password { get; }
        string SubjectDN { get; }
        X509Certificate2 GetCertificate();
    }
}
