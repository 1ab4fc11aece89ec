using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using AlteVia.Common;
using DorriTo.Options;
using FenroBex;

namespace AlteVia.Server
{
    /// <summary>
    /// Keeps the CA and the server certificate consistent with each other and with the Windows and
    /// Firefox trust stores. All certificate creation and store changes are done by the external
    /// tool.
    /// </summary>
    public class SecurityCertificate
    {
        private readonly string _certUtilPath;
        private readonly ICertificateAttribute _ca;
        private readonly ICertificateAttribute _ssl;

        private SecurityCertificate(ICertificateAttribute ca, ICertificateAttribute ssl)
        {
            // The helper tool must sit next to the application. Checking here makes the procedure
            // fail before any certificate file is created or deleted.
            _certUtilPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorriTo.exe");
            if (!File.Exists(_certUtilPath))
            {
                throw new FileNotFoundException("The security certificate installer is not exist.");
            }

            _ca = ca;
            _ssl = ssl;
        }

        /// <summary>
        /// Perform the procedure to examine the security certificates.
        /// </summary>
        public static void ExamineProcedure(ICertificateAttribute ca, ICertificateAttribute ssl)
        {
            // Each call builds a new instance, so the tool check in the constructor runs before
            // every examination.
            var securityCertificate = new SecurityCertificate(ca, ssl);
            securityCertificate.ExamineProcedure();
        }

        /// <summary>
        /// Perform the procedure to examine the security certificates.
        /// </summary>
        private void ExamineProcedure()
        {
            // Checks whether requires creating issue certificate.
            if (_ssl.GetCertificate() == null)
            {
                // If CA or issue certificate is not exist, then creates CA and issue certificates, it generate both certificate PKCS#12 files.
                GeneratePkcs12Certificates();

                // Extracts CA certificate from CA PKCS#12 file.
                var ca = ExtractCAFromCAPkcs12ThenDelete();

                // Restore CA certificate to windows.
                ReImportCAToWindows(ca);

                // Restore CA certificate to firefox.
                ReImportCAToFirefox(ca);

                // Once the import to firefox flow are completed, delete the CA PKCS#12 file.
                File.Delete(_ca.FileDefaultPath);

                // Now all of the certificate procedures has been done, just skips the following steps.
                return;
            }

            // Otherwise, issue certificate already exist, then tries to restroe CA certificate from windows.
            var restoredCa = RestoreCAFromWindows();

            // If retrieves resulted in an empty CA certificate, which means that the store was crashed or broken issue certificate,
            // then it requires to delete the issue certificate file and restart procedure again.
            if (restoredCa == null)
            {
                // Deletes the certificate file and restart the procedure from beginning. 
                File.Delete(_ssl.FileDefaultPath);

                // Restart the procedure again from beginning.
                ExamineProcedure();

                // Once the restarting procedure has finished, quits all steps of procedure.
                return;
            }

            // Once CA certificate are restored, then figures that it should reimport CA to Firefox or not.
            if (IsFirefoxImported(restoredCa))
            {
                // Firefox imported CA already, skips the next steps.
                return;
            }

            // In common case, user had removed CA certificate by mistake, simply imported CA to firefox.
            ReImportCAToFirefox(restoredCa);
        }

        /// <summary>
        /// Import CA certificate from existing issue certificate to windows.
        /// </summary>
        private void ReImportCAToWindows(X509Certificate2 ca)
        {
            // A null CA would leave nothing to write to the temp file. Throwing here stops the
            // procedure before the root store is changed.
            if (ca == null)
            {
                throw new InvalidOperationException("CA certificate is null.");
            }

            // The temp path depends only on the CA file name, so every call writes to the same
            // file and overwrites the previous one. The Firefox import uses the same name.
            var caFileName = "tmp_" + _ca.FileName + ".cer";
            var tmp = Path.Combine(Path.GetTempPath(), caFileName);
            File.WriteAllBytes(tmp, ca.GetRawCertData());
            var remove = new RemoveWindowsCertOptions
            {
                LoggerPath = Logger.DefaultLogPath,
                SubjectName = _ca.SubjectDN,
                StoreName = SourceType.Root,
                StoreLocation = StoreType.LocalMachine
            };
            var import = new ImportWindowsCertOptions()
            {
                LoggerPath = Logger.DefaultLogPath,
                StoreName = SourceType.Root,
                StoreLocation = StoreType.LocalMachine,
                CertificateFileName = tmp
            };

            // Each option set is quoted as one argument, and the tool takes them in order. The old
            // root entry with this subject is removed before the new one is imported, so a rerun
            // replaces it instead of adding a duplicate.
            var list = new List<string> { "\"" + remove.GetCommandLineArgs() + "\"", "\"" + import.GetCommandLineArgs() + "\"" };
            var commandLine = string.Join(" ", list.ToArray());
            var stdout = String.Empty;
            // A nonzero exit code from the combined remove and import run is raised with the
            // tool's output attached, so the cause shows up in the exception message.
            var ret = DorriTo.SystemUtil.RunExternalProgram(_certUtilPath, commandLine, true, out stdout);
            if (ret != 0)
            {
                throw new InvalidOperationException("Failed to reinstall CA certificate to windows(" + ret + ")." + stdout);
            }
        }

        /// <summary>
        /// Import CA certificate from existing issue certificate to firefox.
        /// </summary>
        private void ReImportCAToFirefox(X509Certificate2 ca)
        {
            if (ca == null)
            {
                throw new InvalidOperationException("CA certificate is null.");
            }

            var caFileName = "tmp_" + _ca.FileName + ".cer";
            var tmp = Path.Combine(Path.GetTempPath(), caFileName);
            File.WriteAllBytes(tmp, ca.GetRawCertData());
            var remove = new RemoveFirefoxCertOptions()
            {
                LoggerPath = Logger.DefaultLogPath,
                Nickname = _ca.FileName
            };
            var import = new ImportFirefoxCertOptions()
            {
                LoggerPath = Logger.DefaultLogPath,
                CertificateFileName = tmp,
                Nickname = _ca.FileName
            };

            // Removing by nickname before importing under the same nickname keeps exactly one
            // Firefox entry for this CA.
            var list = new List<string> { "\"" + remove.GetCommandLineArgs() + "\"", "\"" + import.GetCommandLineArgs() + "\"" };
            var commandLine = string.Join(" ", list.ToArray());
            var stdout = String.Empty;
            var ret = DorriTo.SystemUtil.RunExternalProgram(_certUtilPath, commandLine, false, out stdout);
            if (ret != 0)
            {
                throw new InvalidOperationException("Failed to reinstall CA certificate to firefox(" + ret + ")." + stdout);
            }
        }

        /// <summary>
        /// Creates the Pkcs12 certificates.
        /// </summary>
        private void GeneratePkcs12Certificates()
        {
            // Creates CA certificate at first.
            var createCa = new CreateCaOptions()
            {
                LoggerPath = Logger.DefaultLogPath,
                SubjectName = _ca.SubjectDN,
                OutputFileName = _ca.FileDefaultPath,
                Password = _ca.Password
            };

            // Using CA (wo/pass) to signing issue certificate to generate PKCS#12 signed certificate with private key file.
            var createIssue = new CreateIssueOptions()
            {
                LoggerPath = Logger.DefaultLogPath,
                SubjectName = _ssl.SubjectDN,
                OutputFileName = _ssl.FileDefaultPath,
                Password = _ssl.Password,
                CaFileName = _ca.FileDefaultPath,
                CaPassword = _ca.Password
            };

            // The CA command must come first, because the issue command signs with the CA PKCS#12
            // file that the CA command writes.
            var list = new List<string> { "\"" + createCa.GetCommandLineArgs() + "\"", "\"" + createIssue.GetCommandLineArgs() + "\"" };
            var commandLine = string.Join(" ", list.ToArray());
            var stdout = String.Empty;
            var ret = DorriTo.SystemUtil.RunExternalProgram(_certUtilPath, commandLine, false, out stdout);
            if (ret != 0)
            {
                throw new InvalidOperationException("Failed to create certificates(" + ret + ")." + stdout);
            }
        }


        private X509Certificate2 ExtractCAFromCAPkcs12ThenDelete()
        {
            // Loading the PKCS#12 file needs the CA password. Exporting as Cert keeps only the
            // public certificate, so the returned object does not depend on the file, and the file
            // can be deleted right after.
            var cert = new X509Certificate2(_ca.FileDefaultPath, _ca.Password);
            var caByteArray = cert.Export(X509ContentType.Cert);
            var ca = new X509Certificate2(caByteArray);
            File.Delete(_ca.FileDefaultPath);

            return ca;
        }

        /// <summary>
        /// Restores the CA certificate from existing issue certificate which was tagged as local machine.
        /// </summary>
        private X509Certificate2 RestoreCAFromWindows()
        {
            // This is checked again here, so the method also works when called on its own. A
            // missing server certificate means there is no chain to read the CA from.
            var cert = _ssl.GetCertificate();
            if (cert == null)
            {
                return null;
            }

            // Revocation checking is turned off so the build does not depend on revocation data,
            // which a locally generated CA cannot provide.
            var chain = new X509Chain();

            // No check the certificate revecation list.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

            // The X509Chain.ChainElements property contains the certificat chain that was created for the certificate represented by the system.security.cryptography. x509certificate object. 
            // The first element in the collection represents the object, and the last element in the collection represents the certificate authority at the root of the chain.
            if (chain.Build(cert) && chain.ChainElements.Count > 1)
            {
                // ChainElements[0] is the server certificate itself, so index 1 is its direct
                // issuer. The generated CA signs the server certificate directly, which makes this
                // the CA. A failed Build, for example because the CA is no longer in the trusted
                // root store, returns null and makes the caller regenerate both certificates.
                return chain.ChainElements[1].Certificate;
            }

            return null;
        }

        /// <summary>
        /// Determines the CA certificate has been imported to firefox.
        /// </summary>
        /// <param name="ca">By default, this parameter never be null.</param>
        /// <returns>true to import, false not import.</returns>
        private bool IsFirefoxImported(X509Certificate2 ca)
        {
            if (ca == null)
            {
                throw new InvalidOperationException("CA certificate is null.");
            }

            // The serial number is passed as well as the nickname, so an entry under the same
            // nickname but from an older CA does not count as imported.
            var isImported = new IsFirefoxCertImportedOptions()
            {
                LoggerPath = Logger.DefaultLogPath,
                Nickname = _ca.FileName,
                SerialNumber = ca.SerialNumber
            };

            var list = new List<string> { "\"" + isImported.GetCommandLineArgs() + "\"" };
            var commandLine = string.Join(" ", list.ToArray());
            // No initial value is needed, because the out parameter is always assigned by the
            // call.
            string stdout;
            var ret = DorriTo.SystemUtil.RunExternalProgram(_certUtilPath, commandLine, false, out stdout);

            // Only exit code 0 counts as imported. Any other code, including a tool failure, leads
            // the caller to reimport into Firefox.
            return ret == 0;
        }
    }
}
