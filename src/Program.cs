/*
 * Rewrites the connection string in the configuration.xml of each EasyWeb install found under the
 * 32-bit Program Files CSTechnologies folder, switching it from a WCF endpoint to an ASMX one. For
 * each matching subfolder it loads the XML, checks the centaur_connection element's
 * connection_string, rewrites and saves only when the string matches the WCF pattern, and prints
 * each step to the console. A failure in one folder is reported and the loop moves on to the next.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace EasyWebConfigUpdate
{
    class Program
    {
        static void Main(string[] args)
        {
            string base_folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\CSTechnologies";
            // This call sits outside the try, so an exception here, such as a missing
            // CSTechnologies folder, ends the program.
            string[] folders = Directory.GetDirectories(base_folder);
            foreach (string folder in folders)
            {
                // The match is case-insensitive, so a folder named EasyWeb2 or easyweb_test
                // qualifies.
                if (folder.ToLower().Contains("easyweb"))
                {
                    string config_file = folder + @"\data\configuration.xml";
                    try
                    {
                        // A missing or malformed file throws here and lands in the catch below, so
                        // that folder is skipped.
                        XDocument xconfig = XDocument.Load(config_file);

                        if (xconfig.Root.Element("centaur_connection") != null)
                        {
                            XElement centaur_connection_element = xconfig.Root.Element("centaur_connection");
                            if (centaur_connection_element.Attribute("connection_string") != null)
                            {
                                string connection_string = centaur_connection_element.Attribute("connection_string").Value;
                                string[] conn_att = connection_string.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                                if (conn_att.Length > 1 &&
                                    conn_att[0].ToLower().Contains("connection_type") &&
                                    conn_att[0].ToLower().Contains("wcf") &&
                                    conn_att[1].ToLower().StartsWith("url="))
                                {
                                    Console.WriteLine("configuration file to change: " + config_file);
                                    Console.WriteLine("connection_type attribute: " + conn_att[0]);
                                    Console.WriteLine("url attribute: " + conn_att[1]);
                                    // Replace over the whole connection string, ignoring case: every
                                    // ".svc" and every "=wcf" (spaces after the "=" allowed) anywhere
                                    // is rewritten, not only in the first two entries.
                                    connection_string = Regex.Replace(connection_string.Replace(".svc", ".asmx", StringComparison.OrdinalIgnoreCase), @"=(\s*)wcf", "=$1asmx", RegexOptions.IgnoreCase);
                                    Console.WriteLine("new connection string: " + connection_string);

                                    centaur_connection_element.Attribute("connection_string").Value = connection_string;
                                    // The file is written back only when the pattern matched;
                                    // non-matching files are never rewritten.
                                    xconfig.Save(config_file);

                                    Console.WriteLine("new connection string has been set");
                                    Console.WriteLine("---");
                                    Console.WriteLine();

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("reading configuration XML error: " + ex.Message);
                    }
                }
            }
            // Keeps the console window open until a key is pressed.
            Console.ReadKey();
        }

    }
}
