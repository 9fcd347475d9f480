/*
 * Runs the installer as a separate process and checks both its console report and the certificate
 * store files it leaves behind, then calls its private Install method directly with bad input. The
 * first test gives the process a fresh HOME so user store writes land in a temporary folder, whose
 * file names are then matched against thumbprints of the embedded resources. The second test
 * captures Console.Out around reflected calls and restores it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using RootCertInstaller.Properties;
using Xunit;

namespace RootCertInstaller.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Display names the program prints, in the same order as the resources listed below; the
        /// first is the root certificate, the other six go to the intermediate store.
        /// </summary>
        static readonly string[] Names =
        {
            "Root CA Bangladesh 2018", "Zalrinia_CA_2018",
            "Zalrinia_Sub_CA_for_Class_1_Certificate2018", "Zalrinia_Sub_CA_for_Class_2_Certificate2018",
            "Zalrinia_Sub_CA_for_Class_2_Certificate2022", "Zalrinia_Sub_CA_for_Class_3_Certificate2018",
            "Zalrinia_Sub_CA_for_Class_2_esign_Certificate2018",
        };

        [Fact]
        public void InstallsIntoUserStoresThenReportsReadOnlyMachineStores()
        {
            var home = Directory.CreateTempSubdirectory().FullName;
            // Console.ReadKey needs a terminal: script gives the program a pseudo-terminal, and the
            // two keys written to it answer the pause after each pass.
            var start = new ProcessStartInfo("script", new[] { "-qec", $"dotnet \"{typeof(Resources).Assembly.Location}\"", "/dev/null" })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Points the user certificate stores at the temporary folder, so the run leaves the
            // real user's stores untouched and the store files can be inspected afterwards.
            start.Environment["HOME"] = home;
            using var process = Process.Start(start)!;
            process.StandardInput.Write("ab");
            process.StandardInput.Close();
            // Reading to the end before waiting keeps the child from blocking on a full output
            // pipe; this returns only once the output closes.
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120_000));
            Assert.Equal(0, process.ExitCode);

            // The first failure reported for the root name marks where the second pass starts, so
            // everything before it belongs to the user pass.
            var userPass = output.IndexOf(Names[0] + " Certificate Installation Failed.");
            Assert.True(userPass > 0, output);
            foreach (var name in Names)
            {
                Assert.Contains(name + " Certificate Installed Successfully.", output.Substring(0, userPass));
                // The trailing space requires a reason after each failure, like the one checked in
                // the second test.
                Assert.Contains(name + " Certificate Installation Failed. ", output.Substring(userPass));
            }

            var stores = Path.Combine(home, ".dotnet", "corefx", "cryptography", "x509stores");
            // File names without extension are compared to thumbprints after sorting, so the order
            // of installation does not matter.
            string[] Held(string store) => Directory.GetFiles(Path.Combine(stores, store)).Select(Path.GetFileNameWithoutExtension).Order().ToArray();
            string Thumbprint(byte[] data) => X509CertificateLoader.LoadCertificate(data).Thumbprint;
            Assert.Equal(new[] { Thumbprint(Resources.Root_CA_Bangladesh_2018) }, Held("root"));
            var intermediates = new[]
            {
                Resources.Zalrinia_CA_2018, Resources.Zalrinia_Sub_CA_for_Class_1_Certificate_2018,
                Resources.Zalrinia_Sub_CA_for_Class_2_Certificate_2018, Resources.Zalrinia_Sub_CA_for_Class_2_Certificate_2022,
                Resources.Zalrinia_Sub_CA_for_Class_3_Certificate_2018, Resources.Zalrinia_Sub_CA_for_Class_2_eSign_2018,
            };
            Assert.Equal(intermediates.Select(Thumbprint).Order(), Held("ca"));
        }

        [Fact]
        public void InstallReportsMissingOrBadDataWithoutThrowing()
        {
            var install = typeof(Resources).Assembly.GetType("RootCertInstaller.Program")!
                .GetMethod("Install", BindingFlags.NonPublic | BindingFlags.Static)!;
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // A null array must give the fixed message below, while three bytes cannot load as
                // a certificate, so only the prefix of that line is checked.
                install.Invoke(null, new object[] { null, StoreName.Root, StoreLocation.CurrentUser, "Missing" });
                install.Invoke(null, new object[] { new byte[] { 1, 2, 3 }, StoreName.Root, StoreLocation.CurrentUser, "Garbage" });
            }
            finally
            {
                // Restored even when Invoke throws, so later tests still write to the real
                // console.
                Console.SetOut(console);
            }
            var lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // Two lines means each call printed exactly one line and nothing else.
            Assert.Equal(2, lines.Length);
            Assert.Equal("Missing Certificate Installation Failed. Certificate Data NULL!", lines[0]);
            Assert.StartsWith("Garbage Certificate Installation Failed. ", lines[1]);
        }
    }
}
