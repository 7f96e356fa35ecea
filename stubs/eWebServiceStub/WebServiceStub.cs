// Stand-in for the monitoring web service that eMonLib's eWebService client calls: a small SOAP 1.1
// (document/literal) server on loopback. It is not the real service. It keeps its accounts and the
// settings it hands back in an XML data file (webservice.xml), reads the packets with eMonLib's own
// packet types (the wire contract), records each packet field by field in a text file, one line a
// packet, and answers from the data file; ClientUpdate hands out the files of an updates folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using eMonLib.eWebService;

namespace eWebServiceStub
{
    public class WebServiceStub
    {
        private const String Ns = "http://emonwebservice.com/";
        private const String SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        private HttpListener listener = new HttpListener();
        private String dataFile;
        private String recordFile;

        /// <summary>
        /// The folder of the update files that ClientUpdate hands out: "updates" beside the data file
        /// unless --updates names another.
        /// </summary>
        public String UpdatesFolder;

        public WebServiceStub(int port, String dataFile, String recordFile)
        {
            this.dataFile = Path.GetFullPath(dataFile);
            UpdatesFolder = Path.Combine(Path.GetDirectoryName(this.dataFile), "updates");
            this.recordFile = Path.GetFullPath(recordFile);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        static void Main(String[] args)
        {
            int port = 8731;
            String data = "webservice.xml";
            String record = "webservice-record.txt";
            String updates = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = Convert.ToInt32(args[i + 1]);
                        break;
                    case "--data":
                        data = args[i + 1];
                        break;
                    case "--record":
                        record = args[i + 1];
                        break;
                    case "--updates":
                        updates = args[i + 1];
                        break;
                }
            }
            WebServiceStub stub = new WebServiceStub(port, data, record);
            if (updates != null)
            {
                stub.UpdatesFolder = Path.GetFullPath(updates);
            }
            stub.Start();
            Console.WriteLine("eWebServiceStub listening on 127.0.0.1:" + port + " data=" + stub.dataFile + " record=" + stub.recordFile + " updates=" + stub.UpdatesFolder);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    return;
                }
                String reply;
                try
                {
                    reply = Answer(context.Request.InputStream);
                    context.Response.StatusCode = 200;
                }
                catch (Exception ex)
                {
                    reply = "<soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>"
                        + System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault></soap:Body></soap:Envelope>";
                    context.Response.StatusCode = 500;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Reads one SOAP request, records its packet and returns the response envelope.
        /// </summary>
        private String Answer(Stream input)
        {
            XmlDocument request = new XmlDocument();
            request.Load(input);
            XmlElement body = (XmlElement)request.GetElementsByTagName("Body", SoapNs)[0];
            XmlElement call = FirstElement(body);
            MethodInfo method = typeof(eWebService).GetMethod(call.LocalName);
            if (method == null)
            {
                throw new InvalidOperationException("Unknown call " + call.LocalName);
            }
            XmlSerializer reader = new XmlSerializer(method.GetParameters()[0].ParameterType, new XmlRootAttribute("packet") { Namespace = Ns });
            object packet = reader.Deserialize(new XmlNodeReader(FirstElement(call)));

            object answer;
            lock (this)
            {
                Record(call.LocalName, packet);
                answer = Reply(call.LocalName, packet, method.ReturnType);
            }

            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNs);
                writer.WriteStartElement("soap", "Body", SoapNs);
                writer.WriteStartElement(call.LocalName + "Response", Ns);
                new XmlSerializer(method.ReturnType, new XmlRootAttribute(call.LocalName + "Result") { Namespace = Ns }).Serialize(writer, answer);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        private static XmlElement FirstElement(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement)
                {
                    return (XmlElement)child;
                }
            }
            throw new InvalidOperationException("Missing element in " + node.Name);
        }

        /// <summary>
        /// Appends one line: the time, the call and each field of the packet as name=value, tab
        /// separated; tabs and line breaks inside a value are written as \t and \n.
        /// </summary>
        private void Record(String call, object packet)
        {
            StringBuilder line = new StringBuilder(DateTime.Now.ToString("s") + "\t" + call);
            foreach (PropertyInfo p in packet.GetType().GetProperties())
            {
                object value = p.GetValue(packet, null);
                String text;
                if (value is String[])
                {
                    text = String.Join("|", Array.FindAll((String[])value, s => s != null));
                }
                else if (value is DateTime)
                {
                    text = ((DateTime)value).ToString("s");
                }
                else
                {
                    text = Convert.ToString(value);
                }
                line.Append("\t" + p.Name + "=" + text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n"));
            }
            File.AppendAllText(recordFile, line + "\n");
        }

        /// <summary>
        /// Builds the answer from the data file: the status of the packet's account, and for an
        /// account that is OK the poll settings and update flags of the data file.
        /// </summary>
        private object Reply(String call, object packet, Type returnType)
        {
            XmlDocument data = new XmlDocument();
            data.Load(dataFile);
            XmlElement root = data.DocumentElement;
            object answer = Activator.CreateInstance(returnType);

            String status = AccountStatus(root, packet);
            SetField(answer, "status", status);
            if (status != "OK")
            {
                return answer;
            }
            SetField(answer, "poll", root.GetAttribute("poll"));
            SetField(answer, "changePoll", root.GetAttribute("changePoll"));
            SetField(answer, "changePercent", root.GetAttribute("changePercent"));
            SetField(answer, "newUrl", root.GetAttribute("newUrl"));
            SetField(answer, "bCheckUpdates", root.GetAttribute("checkUpdates"));
            SetField(answer, "bForceUpdates", root.GetAttribute("forceUpdates"));
            if (call == "EventLogsToPoll")
            {
                // Each <eventlog> element is one entry of the list; its attributes are the fields.
                List<EventLogsToMonitor> list = new List<EventLogsToMonitor>();
                foreach (XmlElement element in root.GetElementsByTagName("eventlog"))
                {
                    EventLogsToMonitor entry = new EventLogsToMonitor();
                    foreach (XmlAttribute attribute in element.Attributes)
                    {
                        SetField(entry, attribute.Name, attribute.Value);
                    }
                    list.Add(entry);
                }
                ((EventLogsToPollPacketRtn)answer).myList = list.ToArray();
            }
            if (call == "ClientUpdate")
            {
                Update((ClientUpdatePacket)packet, (ClientUpdatePacketRtn)answer);
            }
            return answer;
        }

        /// <summary>
        /// Offers the file of the updates folder named in the request: "FileNotFound" without one,
        /// "NoUpdate" when the client's version is not older than the file's (a major version of -1
        /// asks for the file whatever its version), else the bytes and their MD5 in upper-case hex.
        /// A file [name].md5 beside it holds the checksum published with it, which is sent instead.
        /// </summary>
        private void Update(ClientUpdatePacket request, ClientUpdatePacketRtn update)
        {
            String file = Path.Combine(UpdatesFolder, Path.GetFileName(request.file ?? ""));
            if (!File.Exists(file))
            {
                update.status = "FileNotFound";
                return;
            }
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(file);
            if (request.iVersionMajor != -1
                && (request.iVersionMajor > version.FileMajorPart || (request.iVersionMajor == version.FileMajorPart && request.iVersionMinor >= version.FileMinorPart)))
            {
                update.checksum = "NoUpdate";
                return;
            }
            update.bytestream = File.ReadAllBytes(file);
            update.checksum = File.Exists(file + ".md5")
                ? File.ReadAllText(file + ".md5").Trim()
                : BitConverter.ToString(MD5.Create().ComputeHash(update.bytestream)).Replace("-", String.Empty);
        }

        /// <summary>
        /// "Access Denied" unless an account of the data file has the packet's accountId,
        /// customerId and locationId; else that account's state, "OK" when it has none.
        /// </summary>
        private static String AccountStatus(XmlElement root, object packet)
        {
            foreach (XmlElement account in root.GetElementsByTagName("account"))
            {
                if (account.GetAttribute("accountId") == GetField(packet, "accountId")
                    && account.GetAttribute("customerId") == GetField(packet, "customerId")
                    && account.GetAttribute("locationId") == GetField(packet, "locationId"))
                {
                    String state = account.GetAttribute("state");
                    return state.Length == 0 ? "OK" : state;
                }
            }
            return "Access Denied";
        }

        private static String GetField(object o, String name)
        {
            PropertyInfo p = o.GetType().GetProperty(name);
            return p == null ? null : Convert.ToString(p.GetValue(o, null));
        }

        private static void SetField(object o, String name, String value)
        {
            PropertyInfo p = o.GetType().GetProperty(name);
            if (p != null && !String.IsNullOrEmpty(value))
            {
                p.SetValue(o, Convert.ChangeType(value, p.PropertyType), null);
            }
        }
    }
}
