// A plain stand-in for DaisyImlxConverter.exe, the real EPUB/DAISY to IMLX converter, which is a
// separate program that is not part of this code. It converts nothing: for an existing .epub file or
// folder it writes the destination as a plain text naming the source and what it holds.
using System;
using System.Collections.Generic;
using System.IO;

namespace DaisyImlxConverter
{
    public static class Converter
    {
        // DaisyImlxConverter.exe [-l] [-d] source destination
        public static int Main(string[] args)
        {
            List<string> paths = new List<string>(args);
            bool logging = paths.Remove("-l");
            bool debug = paths.Remove("-d");
            // An empty box reaches here as an empty argument; it names no path.
            paths.RemoveAll(path => path == "");
            using (TextWriter log = logging ? new StreamWriter("DaisyImlxConverter.log", true) : Console.Error)
            {
                if (debug)
                {
                    log.WriteLine("arguments: " + String.Join(" | ", args));
                }
                if (paths.Count != 2)
                {
                    log.WriteLine("error: a source and a destination are needed, got " + paths.Count + " paths");
                    return 1;
                }
                string src = paths[0];
                string dst = paths[1];
                List<string> lines = new List<string>();
                lines.Add("source: " + Path.GetFullPath(src));
                if (File.Exists(src) && src.EndsWith(".epub", StringComparison.OrdinalIgnoreCase))
                {
                    lines.Add("EPUB file: " + Path.GetFileName(src) + " (" + new FileInfo(src).Length + " bytes)");
                }
                else if (Directory.Exists(src))
                {
                    foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                    {
                        lines.Add("DAISY file: " + file.Substring(src.Length).TrimStart('/', '\\'));
                    }
                }
                else
                {
                    log.WriteLine("error: not an existing .epub file or folder: " + src);
                    return 1;
                }
                log.WriteLine("converting " + src + " to " + dst);
                try
                {
                    File.WriteAllLines(dst, lines);
                }
                catch (Exception e)
                {
                    log.WriteLine("error: cannot write " + dst + ": " + e.Message);
                    return 1;
                }
                log.WriteLine("done: " + dst);
                return 0;
            }
        }
    }
}
