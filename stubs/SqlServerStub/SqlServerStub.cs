// Stand-in for SQL Server (and the Backup Exec database on it), which this machine lacks. Not a
// database engine: a TDS server on loopback that Mono's managed SqlClient logs in to (PRELOGIN without
// encryption, LOGIN7 with a SQL login, SQL batches and the RPC call of sp_executesql), and that answers
// the statements eMonLib's SQL and Backup Exec polls send, each computed from the data file
// sqlserver.xml and the statement's parameters. Names are matched without regard to case, as with
// SQL Server's default collation. A wrong login answers error 18456; a statement it does not know
// answers error 102.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace SqlServerStub
{
    public class SqlServerStub
    {
        private TcpListener listener;
        private String dataFile;

        public SqlServerStub(int port, String dataFile)
        {
            this.dataFile = Path.GetFullPath(dataFile);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        static void Main(String[] args)
        {
            // The default port is 14330, where a default SQL Server instance listens on 1433;
            // --port sets another.
            int port = 14330;
            String data = "sqlserver.xml";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = Convert.ToInt32(args[i + 1]);
                }
                else if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
            }
            SqlServerStub stub = new SqlServerStub(port, data);
            stub.Start();
            Console.WriteLine("SqlServerStub listening on 127.0.0.1," + port + " data=" + stub.dataFile);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch
                    {
                        return;
                    }
                    Thread session = new Thread(() => Serve(client));
                    session.IsBackground = true;
                    session.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null)
                        {
                            return;
                        }
                        Tokens reply = new Tokens();
                        switch (type)
                        {
                            case 0x12:
                                reply.PreLogin();
                                break;
                            case 0x10:
                                Login(message, reply);
                                break;
                            case 0x01:
                                Batch(Encoding.Unicode.GetString(message, Headers(message), message.Length - Headers(message)), null, reply, false);
                                break;
                            case 0x03:
                                Rpc(message, reply);
                                break;
                            default:
                                reply.Done(0xFD, 0, 0);
                                break;
                        }
                        WriteMessage(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one marked end of message.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream payload = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(stream, header, 8))
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, body, body.Length))
                {
                    return null;
                }
                payload.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return payload.ToArray();
        }

        private static Boolean ReadFully(Stream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }

        /// <summary>
        /// Sends a tabular result in packets of at most 4096 bytes.
        /// </summary>
        private static void WriteMessage(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                // Packets are cut at 4096 bytes whatever packet size the client asked for in
                // LOGIN7, where SQL Server uses the size agreed at login; the packet-size
                // ENVCHANGE that LoginAck sends always reports 4096 to match.
                int size = Math.Min(4096 - 8, payload.Length - offset);
                Boolean last = offset + size == payload.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Array.Copy(payload, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < payload.Length);
        }

        private static int Headers(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private XmlElement Data()
        {
            XmlDocument data = new XmlDocument();
            data.Load(dataFile);
            return data.DocumentElement;
        }

        /// <summary>
        /// LOGIN7: the user name and password (UCS-2, the password with its nibbles swapped and
        /// XORed with 0xA5) must be those of the data file.
        /// </summary>
        private void Login(byte[] m, Tokens reply)
        {
            String user = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 40), BitConverter.ToUInt16(m, 42) * 2);
            byte[] secret = new byte[BitConverter.ToUInt16(m, 46) * 2];
            Array.Copy(m, BitConverter.ToUInt16(m, 44), secret, 0, secret.Length);
            for (int i = 0; i < secret.Length; i++)
            {
                int b = secret[i] ^ 0xA5;
                secret[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            XmlElement data = Data();
            // Only the one login of the data file is accepted, and the user name is compared with
            // case, unlike SQL Server, whose default collation matches login names without regard
            // to case.
            if (user != data.GetAttribute("login") || Encoding.Unicode.GetString(secret) != data.GetAttribute("password"))
            {
                reply.Error(18456, 14, "Login failed for user '" + user + "'.", data.GetAttribute("serverName"));
                reply.Done(0xFD, 0x02, 0);
                return;
            }
            reply.LoginAck();
            reply.Done(0xFD, 0, 0);
        }

        /// <summary>
        /// RPC: only sp_executesql (procedure id 10), whose parameters are the statement, the
        /// parameter list and the values, all as nvarchar.
        /// </summary>
        private void Rpc(byte[] m, Tokens reply)
        {
            int p = Headers(m);
            if (BitConverter.ToUInt16(m, p) != 0xFFFF || BitConverter.ToUInt16(m, p + 2) != 10)
            {
                // Only sp_executesql called by its procedure id passes; a procedure called by name
                // or any other id answers error 2812 here, where SQL Server runs any procedure
                // that exists.
                reply.Error(2812, 16, "Could not find stored procedure.", Data().GetAttribute("serverName"));
                reply.Done(0xFD, 0x02, 0);
                return;
            }
            p += 6;
            List<String> values = new List<String>();
            Dictionary<String, String> parameters = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            while (p < m.Length)
            {
                String name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                if (m[p] != 0xE7)
                {
                    // A parameter of any type but nvarchar throws an IOException, which Serve
                    // catches, so the connection closes without an answer; SQL Server accepts
                    // every parameter type.
                    throw new IOException("parameter type " + m[p] + " not served");
                }
                Boolean plp = BitConverter.ToUInt16(m, p + 1) == 0xFFFF;
                p += 1 + 2 + 5;
                StringBuilder value = new StringBuilder();
                if (plp)
                {
                    p += 8;
                    for (int chunk = BitConverter.ToInt32(m, p); chunk != 0; chunk = BitConverter.ToInt32(m, p))
                    {
                        value.Append(Encoding.Unicode.GetString(m, p + 4, chunk));
                        p += 4 + chunk;
                    }
                    p += 4;
                }
                else
                {
                    int length = BitConverter.ToUInt16(m, p);
                    value.Append(length == 0xFFFF ? null : Encoding.Unicode.GetString(m, p + 2, length));
                    p += 2 + (length == 0xFFFF ? 0 : length);
                }
                values.Add(value.ToString());
                parameters[name] = value.ToString();
            }
            Batch(values[0], parameters, reply, true);
        }

        /// <summary>
        /// Answers one statement: a result set, or error 102 for a statement it does not know.
        /// </summary>
        private void Batch(String sql, Dictionary<String, String> parameters, Tokens reply, Boolean rpc)
        {
            Console.WriteLine("SqlServerStub: " + sql.Replace("\n", " "));
            XmlElement data = Data();
            ResultSet result;
            try
            {
                result = Answer(data, sql, parameters ?? new Dictionary<String, String>());
            }
            catch (ArgumentException ex)
            {
                // An unknown statement and an undeclared @ variable (Param) both answer error 102
                // here, while SQL Server reports an undeclared variable as error 137.
                reply.Error(102, 15, ex.Message, data.GetAttribute("serverName"));
                reply.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
                return;
            }
            reply.Result(result);
            if (rpc)
            {
                reply.Done(0xFF, 0x11, result.Rows.Count);
                reply.ReturnStatus(0);
                reply.Done(0xFE, 0, 0);
            }
            else
            {
                reply.Done(0xFD, 0x10, result.Rows.Count);
            }
        }

        private static String Param(Dictionary<String, String> parameters, String name)
        {
            String value;
            if (!parameters.TryGetValue(name, out value))
            {
                throw new ArgumentException("Must declare the scalar variable \"" + name + "\".");
            }
            return value;
        }

        private static Boolean Same(String a, String b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<XmlElement> All(XmlElement data, String name)
        {
            return data.GetElementsByTagName(name).Cast<XmlElement>();
        }

        private static object Number(XmlElement e, String attribute)
        {
            String text = e.GetAttribute(attribute);
            return text.Length == 0 ? null : (object)Decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        private static object Date(XmlElement e, String attribute)
        {
            String text = e.GetAttribute(attribute);
            return text.Length == 0 ? null : (object)DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The statements of eMonLib's SqlInfoPoll, SqlDbPoll, SqlJobPoll and BuexPoll.
        /// </summary>
        private static ResultSet Answer(XmlElement data, String sql, Dictionary<String, String> parameters)
        {
            ResultSet r = new ResultSet();
            Match m;
            if (sql.IndexOf("SERVERPROPERTY('productversion')", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                r.Columns("productversion:s productlevel:s edition:s IsFullTextInstalled:i LicenseType:s NumLicenses:i serverName:s version:s servicename:s");
                r.Add(data.GetAttribute("productVersion"), data.GetAttribute("productLevel"), data.GetAttribute("edition"), Number(data, "isFullTextInstalled"),
                    data.GetAttribute("licenseType"), Number(data, "numLicenses"), data.GetAttribute("serverName"), data.GetAttribute("version"), data.GetAttribute("serviceName"));
            }
            else if (sql.IndexOf("master.dbo.sysaltfiles", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                r.Columns("dbid:h name:s compatibility_level:b recovery_model_desc:s db_size_in_mb:d log_size_in_mb:d");
                foreach (XmlElement db in All(data, "database").OrderBy(d => Int32.Parse(d.GetAttribute("dbid"))))
                {
                    r.Add(Number(db, "dbid"), db.GetAttribute("name"), Number(db, "cmptlevel"), db.GetAttribute("recovery"), Number(db, "dataMb"), Number(db, "logMb"));
                }
            }
            else if (sql.IndexOf("DATABASEPROPERTYEX(@dbName, 'STATUS')", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                XmlElement db = All(data, "database").FirstOrDefault(d => Same(d.GetAttribute("name"), Param(parameters, "@dbName")));
                r.Columns("status:s recovery:s");
                r.Add(db == null ? null : db.GetAttribute("status"), db == null ? null : db.GetAttribute("recovery"));
            }
            else if ((m = Regex.Match(sql, "from msdb\\.\\.backupset .*where type = '(\\w)' and database_name = @dbName", RegexOptions.IgnoreCase)).Success)
            {
                String type = m.Groups[1].Value;
                object last = All(data, "backup")
                    .Where(b => Same(b.GetAttribute("type"), type) && Same(b.GetAttribute("database"), Param(parameters, "@dbName")))
                    .Select(b => (DateTime?)Date(b, "finish")).Max();
                r.Columns("backup_finish_date:t");
                r.Add(last);
            }
            else if (Regex.IsMatch(sql, "^\\s*exec msdb\\.\\.sp_help_job @job_name = @jobName\\s*$", RegexOptions.IgnoreCase))
            {
                r.Columns("job_id:g originating_server:s name:s enabled:b description:s start_step_id:i category:s owner:s notify_level_eventlog:i notify_level_email:i notify_level_netsend:i notify_level_page:i "
                    + "notify_email_operator:s notify_netsend_operator:s notify_page_operator:s delete_level:i date_created:t date_modified:t version_number:i "
                    + "last_run_date:i last_run_time:i last_run_outcome:i next_run_date:i next_run_time:i");
                foreach (XmlElement job in All(data, "job").Where(j => Same(j.GetAttribute("name"), Param(parameters, "@jobName"))))
                {
                    XmlElement last = All(data, "history").Where(h => Same(h.GetAttribute("jobId"), job.GetAttribute("id")) && h.GetAttribute("step") == "0")
                        .OrderByDescending(h => Int64.Parse(h.GetAttribute("runDate")) * 1000000 + Int64.Parse(h.GetAttribute("runTime"))).FirstOrDefault();
                    // Enabled, start_step_id, the notify levels and operators and delete_level are
                    // fixed values here rather than read from the data file, while sp_help_job
                    // returns each job's own settings from msdb.
                    r.Add(new Guid(job.GetAttribute("id")), data.GetAttribute("serverName"), job.GetAttribute("name"), 1m, job.GetAttribute("description"), 1m,
                        job.GetAttribute("category"), job.GetAttribute("owner"), 2m, 0m, 0m, 0m, "(unknown)", "(unknown)", "(unknown)", 0m,
                        Date(job, "created"), Date(job, "modified"), Number(job, "version"),
                        last == null ? 0m : Number(last, "runDate"), last == null ? 0m : Number(last, "runTime"), last == null ? 5m : Number(last, "status"),
                        Number(job, "nextRunDate"), Number(job, "nextRunTime"));
                }
            }
            else if ((m = Regex.Match(sql, "from msdb\\.\\.sysjobhistory .*WHERE job_id = '([0-9a-f-]+)' and step_id='(\\d+)' and run_status = '(\\d+)' order by run_date desc, run_time desc", RegexOptions.IgnoreCase)).Success)
            {
                r.Columns("message:s run_status:i run_date:i run_time:i run_duration:i");
                foreach (XmlElement h in All(data, "history")
                    .Where(h => Same(h.GetAttribute("jobId"), m.Groups[1].Value) && h.GetAttribute("step") == m.Groups[2].Value && h.GetAttribute("status") == m.Groups[3].Value)
                    .OrderByDescending(h => Int64.Parse(h.GetAttribute("runDate")) * 1000000 + Int64.Parse(h.GetAttribute("runTime"))))
                {
                    r.Add(h.GetAttribute("message"), Number(h, "status"), Number(h, "runDate"), Number(h, "runTime"), Number(h, "duration"));
                }
            }
            else if (Regex.IsMatch(sql, "from BEDB\\.dbo\\.vwJobHistorySummary where IsJobActive = '0' and jobname = @jobName order by endtime desc", RegexOptions.IgnoreCase))
            {
                r.Columns("jobname:s endtime:t FinalJobStatus:i FinalErrorCode:i TotalDataSizeBytes:l TotalRateMBMin:f TotalNumberOfFiles:l TotalNumberOfDirectories:l "
                    + "TotalSkippedFiles:l TotalCorruptFiles:l TotalInUseFiles:l FinalErrorDescription:s");
                foreach (XmlElement j in All(data, "buexjob").Where(j => j.GetAttribute("isJobActive") == "0" && Same(j.GetAttribute("name"), Param(parameters, "@jobName")))
                    .OrderByDescending(j => (DateTime)Date(j, "endtime")))
                {
                    r.Add(j.GetAttribute("name"), Date(j, "endtime"), Number(j, "finalJobStatus"), Number(j, "finalErrorCode"), Number(j, "totalDataSizeBytes"), Number(j, "totalRateMBMin"),
                        Number(j, "totalNumberOfFiles"), Number(j, "totalNumberOfDirectories"), Number(j, "totalSkippedFiles"), Number(j, "totalCorruptFiles"), Number(j, "totalInUseFiles"),
                        j.GetAttribute("finalErrorDescription"));
                }
            }
            else if ((m = Regex.Match(sql, "^\\s*select versionNumber from BEDB\\.dbo\\.Version where versionName = '(\\w+)'\\s*$", RegexOptions.IgnoreCase)).Success)
            {
                r.Columns("versionNumber:f");
                foreach (XmlElement v in All(data, "buexversion").Where(v => Same(v.GetAttribute("versionName"), m.Groups[1].Value)))
                {
                    r.Add(Number(v, "versionNumber"));
                }
            }
            else
            {
                throw new ArgumentException("Incorrect syntax: the SQL Server stand-in does not know this statement.");
            }
            return r;
        }
    }

    /// <summary>
    /// Columns, each a name and a kind: s nvarchar, b tinyint, h smallint, i int, l bigint,
    /// f float, d decimal(38,2), t datetime, g uniqueidentifier; and rows of values.
    /// </summary>
    class ResultSet
    {
        public List<String> Names = new List<String>();
        public List<char> Kinds = new List<char>();
        public List<object[]> Rows = new List<object[]>();

        public void Columns(String list)
        {
            foreach (String column in list.Split(' '))
            {
                Names.Add(column.Split(':')[0]);
                Kinds.Add(column.Split(':')[1][0]);
            }
        }

        public void Add(params object[] row)
        {
            Rows.Add(row);
        }
    }

    /// <summary>
    /// The tokens of one tabular response, little-endian as TDS writes them.
    /// </summary>
    class Tokens
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private MemoryStream s = new MemoryStream();
        private BinaryWriter w;

        public Tokens()
        {
            w = new BinaryWriter(s);
        }

        public byte[] ToArray()
        {
            return s.ToArray();
        }

        private void BVarChar(String text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// PRELOGIN answer: version, encryption not supported, instance OK, no thread id, no MARS.
        /// </summary>
        public void PreLogin()
        {
            w.Write(new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF });
            w.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
        }

        public void LoginAck()
        {
            EnvChange(1, "master", "master");
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + Collation.Length + 1));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            EnvChange(4, "4096", "4096");
            String name = "eMonitor SQL Server stand-in";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(name);
            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        private void EnvChange(byte type, String newValue, String oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void Error(int number, byte severity, String message, String server)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write(severity);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(server);
            BVarChar("");
            w.Write(1);
        }

        public void Done(byte token, ushort status, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rows);
        }

        public void ReturnStatus(int value)
        {
            w.Write((byte)0x79);
            w.Write(value);
        }

        public void Result(ResultSet r)
        {
            w.Write((byte)0x81);
            w.Write((ushort)r.Names.Count);
            for (int i = 0; i < r.Names.Count; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                switch (r.Kinds[i])
                {
                    case 's': w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
                    case 'b': w.Write(new byte[] { 0x26, 1 }); break;
                    case 'h': w.Write(new byte[] { 0x26, 2 }); break;
                    case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                    case 'l': w.Write(new byte[] { 0x26, 8 }); break;
                    case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
                    case 'd': w.Write(new byte[] { 0x6A, 17, 38, 2 }); break;
                    case 't': w.Write(new byte[] { 0x6F, 8 }); break;
                    case 'g': w.Write(new byte[] { 0x24, 16 }); break;
                }
                BVarChar(r.Names[i]);
            }
            foreach (object[] row in r.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    Value(r.Kinds[i], row[i]);
                }
            }
        }

        private void Value(char kind, object v)
        {
            if (v == null)
            {
                if (kind == 's')
                {
                    w.Write((ushort)0xFFFF);
                }
                else
                {
                    w.Write((byte)0);
                }
                return;
            }
            switch (kind)
            {
                case 's':
                    byte[] text = Encoding.Unicode.GetBytes((String)v);
                    w.Write((ushort)text.Length);
                    w.Write(text);
                    break;
                case 'b': w.Write((byte)1); w.Write(Convert.ToByte(v)); break;
                case 'h': w.Write((byte)2); w.Write(Convert.ToInt16(v)); break;
                case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
                case 'l': w.Write((byte)8); w.Write(Convert.ToInt64(v)); break;
                case 'f': w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
                case 'd':
                    decimal d = Convert.ToDecimal(v);
                    byte[] magnitude = new BigInteger(Math.Round(Math.Abs(d) * 100m)).ToByteArray();
                    w.Write((byte)17);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(magnitude);
                    w.Write(new byte[16 - magnitude.Length]);
                    break;
                case 't':
                    DateTime t = (DateTime)v;
                    w.Write((byte)8);
                    w.Write((int)(t.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 300 / 1000));
                    break;
                case 'g':
                    w.Write((byte)16);
                    w.Write(((Guid)v).ToByteArray());
                    break;
            }
        }
    }
}
