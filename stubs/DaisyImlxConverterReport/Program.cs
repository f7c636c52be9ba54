// A plain stand-in for DaisyImlxConverterReport.exe, the real problem-file uploader, which is a
// separate program that is not part of this code. Instead of uploading, it copies the file or
// folder at the given path into a "reports" folder in the working folder.
using System;
using System.IO;

namespace DaisyImlxConverterReport
{
    public static class Reporter
    {
        // DaisyImlxConverterReport.exe path
        public static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "";
            string target = Path.Combine("reports", Path.GetFileName(path.TrimEnd('/', '\\')));
            if (File.Exists(path))
            {
                Directory.CreateDirectory("reports");
                File.Copy(path, target, true);
            }
            else if (Directory.Exists(path))
            {
                CopyFolder(path, target);
            }
            else
            {
                Console.Error.WriteLine("error: no such file or folder: " + path);
                return 1;
            }
            Console.WriteLine("reported " + path + " as " + target);
            return 0;
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }
    }
}
