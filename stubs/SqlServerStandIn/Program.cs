// Stand-in for Microsoft SQL Server, keeping its data in SQLite.
//   SqlServerStandIn --db FILE --port N          serves TDS on 127.0.0.1:N, one session per connection
//   SqlServerStandIn --db FILE --load a.sql ...  runs each file's batches (split on lines holding only GO) and exits
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Parses --db plus either --port, which hands off to TdsServer.Run, or --load, which runs
    /// every file's GO-separated batches through one session in order and exits with 1 at the first
    /// failing batch.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string db = null;
            int port = 0;
            List<string> files = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--db" && i + 1 < args.Length)
                {
                    db = args[++i];
                }
                else if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--load")
                {
                    files = new List<string>();
                }
                else if (files != null)
                {
                    files.Add(args[i]);
                }
            }
            if (db == null || (files == null) == (port == 0))
            {
                Console.Error.WriteLine("usage: SqlServerStandIn --db FILE (--port N | --load FILE.sql ...)");
                return 2;
            }
            if (files == null)
            {
                TdsServer.Run(db, port);
                return 0;
            }
            using (ISession session = Engine.Open(db))
            {
                foreach (string file in files)
                {
                    string[] batches = Regex.Split(File.ReadAllText(file), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    for (int i = 0; i < batches.Length; i++)
                    {
                        if (batches[i].Trim().Length == 0)
                        {
                            continue;
                        }
                        try
                        {
                            session.Execute(batches[i], new List<Parameter>());
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("{0}: batch {1}: {2}", file, i + 1, e.Message);
                            return 1;
                        }
                    }
                }
            }
            return 0;
        }
    }
}
