/*
 * Fetches a launcher and its DLL dependencies from a web base address into the current working
 * directory, then starts the launcher. Dependencies are fetched only when missing locally, but the
 * launcher is downloaded on every run and replaces any existing copy. Every fetch goes through
 * DownloadFile, which reads the shared base address.
 */
using System;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

namespace sao_updater
{
    class Program
    {
        static string app = "SAOLauncher.exe";
        /// <summary>
        /// This is the base address that each file name is appended to. It ends with a slash so the
        /// names join directly.
        /// </summary>
        static string website = "https://github.com/example-dev/SAOLauncher/blob/master/";

        static void Main(string[] args)
        {
            if (args.Length > 0)
                website = args[0];
            // dependencies
            List<string> files = new List<string>
            {
                "libwinpthread-1.dll",

                "libstdc++-6.dll",
                "libcurl.dll",
                "libeay32.dll",
                "libidn-11.dll",
                "ssleay32.dll",

                "icudt52.dll",
                "icuin52.dll",
                "icuuc52.dll",
                "libgcc_s_dw2-1.dll",
                "Qt5Core.dll",
                "Qt5Gui.dll",
                "Qt5Widgets.dll",
                "Qt5Multimedia.dll",
                "Qt5Network.dll",
                "zlib1.dll",
                "Qt5WebKitWidgets.dll",
                "Qt5OpenGL.dll",
                "Qt5PrintSupport.dll",
                "Qt5MultimediaWidgets.dll",
                "Qt5Sensors.dll",
                "Qt5WebKit.dll",
                "Qt5Sql.dll",
                "Qt5Qml.dll",
                "Qt5Quick.dll",
                "Qt5Positioning.dll"
            };
            Thread.Sleep(3000);
            // download files
            Console.WriteLine("Download files ...");
            foreach (string fname in files)
            {
                Console.Write("check {0}\t... ", fname);
                // The only check is whether the file exists, so a DLL that is present but outdated
                // is kept.
                if (!File.Exists(fname))
                {
                    Console.Write(" download ... ");
                    DownloadFile(fname);
                }
                Console.WriteLine("OK");
            }
            // The folder must exist before the download, because the save path keeps the
            // "platforms/" prefix.
            if (!Directory.Exists("platforms"))
                Directory.CreateDirectory("platforms");
            Console.Write("check platforms/qwindows.dll\t... ");
            if (!File.Exists("platforms/qwindows.dll"))
            {
                Console.Write(" download ... ");
                DownloadFile("platforms/qwindows.dll");
            }
            Console.WriteLine("OK");
            // update application
            Console.WriteLine("download application {0}\t... ", app);
            DownloadFile(app);
            Console.WriteLine("OK");
            Console.WriteLine("Done!");
            // exec app
            Console.WriteLine("Run program");
            // If the download left no file, Main prints a not-found message and ends.
            if (File.Exists(app))
            {
                Process p = new Process();
                p.StartInfo.FileName = app;
                p.Start();
                Thread.Sleep(2000);
                return;
            }
            Console.WriteLine("{0} not found!", app);
        }

        static private void DownloadFile(string fname)
        {
            // The URL is the base address, then the name, then "?raw=true". For example,
            // "Qt5Core.dll" becomes website + "Qt5Core.dll?raw=true". The same name is the save
            // path. Nothing catches exceptions, so a failed download ends the program.
            using (WebClient wc = new WebClient())
                wc.DownloadFile(website + fname + "?raw=true", fname);
        }
    }
}
