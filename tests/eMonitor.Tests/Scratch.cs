using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Microsoft.Win32;
using Xunit;

// The tests share one scratch registry, one event log and one web service stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eMonitor.Tests
{
    /// <summary>
    /// A scratch Mono registry loaded from the shipped settings sample, and the web service
    /// stand-in on a free loopback port with its own copy of the data file.
    /// </summary>
    static class Scratch
    {
        public static readonly String Dir = Path.Combine(Path.GetTempPath(), "emonitor-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly String DataFile = Path.Combine(Dir, "webservice.xml");
        public static readonly String RecordFile = Path.Combine(Dir, "record.txt");
        public static readonly String SqlDataFile = Path.Combine(Dir, "sqlserver.xml");
        public static readonly int Port;
        public static readonly int SqlPort;

        static Scratch()
        {
            String here = AppDomain.CurrentDomain.BaseDirectory;
            CopyTree(Path.Combine(here, "settings"), Path.Combine(Dir, "reg"));
            File.Copy(Path.Combine(here, "webservice.xml"), DataFile);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "reg"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Dir, "events"));
            Port = FreePort();
            new eWebServiceStub.WebServiceStub(Port, DataFile, RecordFile).Start();
            File.Copy(Path.Combine(here, "sqlserver.xml"), SqlDataFile);
            SqlPort = FreePort();
            new SqlServerStub.SqlServerStub(SqlPort, SqlDataFile).Start();
        }

        private static void CopyTree(String from, String to)
        {
            Directory.CreateDirectory(to);
            foreach (String file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (String dir in Directory.GetDirectories(from))
            {
                CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        public static String Url
        {
            get { return "http://127.0.0.1:" + Port + "/eWebService.asmx"; }
        }

        /// <summary>
        /// Software\eMonitor\[path], made when missing.
        /// </summary>
        public static RegistryKey Key(String path)
        {
            return Registry.LocalMachine.CreateSubKey(@"Software\eMonitor\" + path);
        }

        /// <summary>
        /// Puts back the sample's account and SQL login, points webUrl and the SQL connections at
        /// the stand-ins, then makes the
        /// monitor as eMonSvc's Program makes it.
        /// </summary>
        public static eMonLib.monitor Monitor()
        {
            using (RegistryKey settings = Key("Settings"))
            {
                settings.SetValue("accountId", "A100");
                settings.SetValue("customerId", "C100");
                settings.SetValue("locationId", "L100");
                settings.SetValue("webUrl", Url);
                settings.SetValue("loop", 0, RegistryValueKind.DWord);
            }
            foreach (String sql in new String[] { @"SQL\mssqlserver", "BUEX" })
            {
                using (RegistryKey key = Key(sql))
                {
                    key.SetValue("connectionString", "127.0.0.1," + SqlPort);
                    key.SetValue("password", "emon-secret");
                }
            }
            return new eMonLib.monitor("emonsrvc.log", "");
        }

        /// <summary>
        /// Sets an attribute of the stand-in's data file (read again on every call).
        /// </summary>
        public static void SetData(String attribute, String value)
        {
            XmlDocument data = new XmlDocument();
            data.Load(DataFile);
            data.DocumentElement.SetAttribute(attribute, value);
            data.Save(DataFile);
        }

        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        /// <summary>
        /// The fields of every packet the stand-in recorded for a call, oldest first.
        /// </summary>
        public static List<Dictionary<String, String>> Records(String call)
        {
            List<Dictionary<String, String>> found = new List<Dictionary<String, String>>();
            if (!File.Exists(RecordFile))
            {
                return found;
            }
            foreach (String line in File.ReadAllLines(RecordFile))
            {
                String[] parts = line.Split('\t');
                if (parts[1] != call)
                {
                    continue;
                }
                Dictionary<String, String> fields = new Dictionary<String, String>();
                for (int i = 2; i < parts.Length; i++)
                {
                    int eq = parts[i].IndexOf('=');
                    fields[parts[i].Substring(0, eq)] = parts[i].Substring(eq + 1);
                }
                found.Add(fields);
            }
            return found;
        }
    }
}
