/*
 * Installs a fixed set of embedded certificates into the Windows certificate stores. The root
 * certificate goes into the trusted root store and the others go into the intermediate authority
 * store. Main runs the same set twice, first for the current user and then for the local machine.
 * Each certificate passes through Install, which loads the bytes, opens the target store for
 * writing, adds the certificate and reports the outcome on the console.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace RootCertInstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            // The current-user pass runs first, so its results are printed and it waits for a key
            // press before the machine-wide pass starts.
            InstallAll2018CurrentUser();
            InstallAll2018();
        }       
        /// <summary>
        /// Install catches every failure and prints it, so one bad certificate never stops the rest
        /// of a pass, and nothing is returned to the caller. The name argument is only used in
        /// console messages.
        /// </summary>
        private static void Install(byte[] certData, StoreName storeName, StoreLocation storeLocation, string name)
        {

            try
            {
                if (certData != null)
                {
                    var cert = new X509Certificate2(certData);

                    // The using declaration disposes the store when the if block ends, even if Add
                    // throws before the explicit Close runs.
                    using var store = new X509Store(storeName,storeLocation);
                    // The store must be opened with ReadWrite for Add to work. Opening the local
                    // machine store this way can fail without elevated rights, and that failure is
                    // reported by the catch below.
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(cert);
                    store.Close();
                    Console.WriteLine(name + " Certificate Installed Successfully.");
                }
                else
                {
                    // Missing resource data is raised as an exception so it is reported through
                    // the same catch and message format as load or store errors.
                    throw new Exception("Certificate Data NULL!");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is printed, not the stack trace.
                Console.WriteLine(name + " Certificate Installation Failed. " + ex.Message);
            }
        }
        private static void InstallAll2018()
        {
            Install(RootCertInstaller.Properties.Resources.Root_CA_Bangladesh_2018, StoreName.Root, StoreLocation.LocalMachine, "Root CA Bangladesh 2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_CA_2018, StoreName.CertificateAuthority, StoreLocation.LocalMachine, "Zalrinia_CA_2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_1_Certificate_2018, StoreName.CertificateAuthority, StoreLocation.LocalMachine, "Zalrinia_Sub_CA_for_Class_1_Certificate2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_2_Certificate_2018, StoreName.CertificateAuthority, StoreLocation.LocalMachine, "Zalrinia_Sub_CA_for_Class_2_Certificate2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_2_Certificate_2022, StoreName.CertificateAuthority, StoreLocation.LocalMachine, "Zalrinia_Sub_CA_for_Class_2_Certificate2022");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_3_Certificate_2018, StoreName.CertificateAuthority, StoreLocation.LocalMachine, "Zalrinia_Sub_CA_for_Class_3_Certificate2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_2_eSign_2018, StoreName.CertificateAuthority, StoreLocation.LocalMachine, "Zalrinia_Sub_CA_for_Class_2_esign_Certificate2018");
            // Pauses until a key is pressed, so a full run waits for the user twice.
            Console.ReadKey();
        }

        /// <summary>
        /// Mirrors InstallAll2018 with the same certificates and stores, but targets the current
        /// user's stores instead of the machine's.
        /// </summary>
        private static void InstallAll2018CurrentUser()
        {
            Install(RootCertInstaller.Properties.Resources.Root_CA_Bangladesh_2018, StoreName.Root, StoreLocation.CurrentUser, "Root CA Bangladesh 2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_CA_2018, StoreName.CertificateAuthority, StoreLocation.CurrentUser, "Zalrinia_CA_2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_1_Certificate_2018, StoreName.CertificateAuthority, StoreLocation.CurrentUser, "Zalrinia_Sub_CA_for_Class_1_Certificate2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_2_Certificate_2018, StoreName.CertificateAuthority, StoreLocation.CurrentUser, "Zalrinia_Sub_CA_for_Class_2_Certificate2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_2_Certificate_2022, StoreName.CertificateAuthority, StoreLocation.CurrentUser, "Zalrinia_Sub_CA_for_Class_2_Certificate2022");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_3_Certificate_2018, StoreName.CertificateAuthority, StoreLocation.CurrentUser, "Zalrinia_Sub_CA_for_Class_3_Certificate2018");
            Install(RootCertInstaller.Properties.Resources.Zalrinia_Sub_CA_for_Class_2_eSign_2018, StoreName.CertificateAuthority, StoreLocation.CurrentUser, "Zalrinia_Sub_CA_for_Class_2_esign_Certificate2018");
            Console.ReadKey();
        }
    }
}
