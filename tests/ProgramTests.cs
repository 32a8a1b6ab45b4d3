/*
 * End-to-end tests that run the built program as a child process in a fresh temporary working
 * folder, after Install has laid out product configuration files beneath it. Run captures the
 * program's console output, and ConnectionString reads back the attribute the program may have
 * rewritten. Each test installs its products, runs the program once, then checks both the files
 * and the output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace EasyWebConfigUpdate.Tests
{
    // Off Windows the program reads the folder "\CSTechnologies" in its working folder, and for a
    // product P the file named "P\data\configuration.xml" inside it.
    public class ProgramTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty temporary
        /// folder.
        /// </summary>
        string work_folder = Directory.CreateTempSubdirectory().FullName;

        string Install(string product, string connection_string)
        {
            // The product folder must exist as a directory. Off Windows the backslashes are
            // ordinary name characters, so the configuration path below names a file beside this
            // folder, not inside it.
            Directory.CreateDirectory(Path.Combine(work_folder, @"\CSTechnologies", product));
            string config_file = Path.Combine(work_folder, @"\CSTechnologies", product + @"\data\configuration.xml");
            // Writes a minimal document holding only the element and attribute that
            // ConnectionString reads back.
            File.WriteAllText(config_file, "<c><centaur_connection connection_string=\"" + connection_string + "\" /></c>");
            return config_file;
        }

        static string ConnectionString(string config_file)
        {
            return XDocument.Load(config_file).Root.Element("centaur_connection").Attribute("connection_string").Value;
        }

        // Standard input is redirected, so the closing ReadKey throws once the work is done.
        string Run()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Program.dll"));
            start.WorkingDirectory = work_folder;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                // Standard error is drained in the background so a full error pipe cannot stall
                // the child while standard output is read to its end.
                process.StandardError.ReadToEndAsync();
                // ReadToEnd returns only when the child closes its output, so the test waits for
                // the whole run.
                return process.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void RewritesEachMatchingProductFromWcfToAsmx()
        {
            string shop = Install("EasyWebShop", "connection_type=wcf;url=http://host/Shop.svc;timeout=30");
            string desk = Install("EasyWebDesk", "connection_type=wcf;url=http://host/Desk.svc");
            // The test expects this product to stay unchanged, since its name does not begin with
            // EasyWeb.
            string other = Install("OtherApp", "connection_type=wcf;url=http://host/Other.svc");

            string output = Run();

            Assert.Equal("connection_type=asmx;url=http://host/Shop.asmx;timeout=30", ConnectionString(shop));
            Assert.Equal("connection_type=asmx;url=http://host/Desk.asmx", ConnectionString(desk));
            Assert.Equal("connection_type=wcf;url=http://host/Other.svc", ConnectionString(other));
            // The expected path joins the folder and the product with a forward slash and keeps
            // the backslash suffix verbatim.
            Assert.Contains(@"configuration file to change: \CSTechnologies/EasyWebShop\data\configuration.xml", output);
            Assert.Contains("new connection string: connection_type=asmx;url=http://host/Desk.asmx", output);
            Assert.Contains("new connection string has been set", output);
        }

        [Fact]
        public void ReportsABadFileGoesOnAndSkipsAUrlFirstString()
        {
            // Install creates the folder and the file, then the content is replaced so XML parsing
            // fails. The later asserts check that the run continues past it.
            File.WriteAllText(Install("EasyWebBad", ""), "not xml");
            string url_first = Install("EasyWebUrlFirst", "url=http://host/A.svc;connection_type=wcf");
            string good = Install("EasyWebGood", "connection_type=wcf;url=http://host/Good.svc");
            string upper_case = Install("EasyWebUpperCase", "connection_type=WCF;url=http://host/B.SVC");
            string spaced = Install("EasyWebSpaced", "connection_type = Wcf;url=http://host/C.svc");

            string output = Run();

            Assert.Contains("reading configuration XML error: ", output);
            Assert.Equal("connection_type=asmx;url=http://host/Good.asmx", ConnectionString(good));
            // A string that does not start with connection_type is expected to be left as it is.
            Assert.Equal("url=http://host/A.svc;connection_type=wcf", ConnectionString(url_first));
            // Matching ignores case, so WCF and .SVC are both rewritten, and the spacing around
            // the equals sign on the next line is kept.
            Assert.Equal("connection_type=asmx;url=http://host/B.asmx", ConnectionString(upper_case));
            Assert.Equal("connection_type = asmx;url=http://host/C.asmx", ConnectionString(spaced));
        }
    }
}
