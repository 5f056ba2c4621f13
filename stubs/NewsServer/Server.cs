// Replacement for the news server the app talks to (http://api.example/, and http://s.newsfeed.example/ for the
// background agent), which can't be had. An HTTP listener on loopback that takes the app's requests for any host
// (they arrive through http_proxy) and builds each reply from the request and its data file (news.xml), which it
// reads again on every request. The city each device (imei) last chose is kept beside the data file, so that it
// outlives the server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace NewsServer
{
    public class Server : IDisposable
    {
        private readonly string dataFile;
        private readonly string devicesFile;
        private readonly TcpListener listener;
        /// <summary>The device (imei) of each session id.</summary>
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private int lastSession;

        public Server(string dataFile, int port)
        {
            this.dataFile = dataFile;
            devicesFile = Path.ChangeExtension(dataFile, ".devices.xml");
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    string[] request = ReadLine(stream).Split(' ');
                    int length = 0;
                    string header;
                    while ((header = ReadLine(stream)).Length > 0)
                    {
                        if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header.Substring(15).Trim());
                    }
                    var body = new byte[length];
                    for (int read = 0; read < length;) read += stream.Read(body, read, length - read);
                    int status = 200;
                    byte[] reply;
                    string contentType = "text/xml; charset=utf-8";
                    if (request[0] == "POST")
                    {
                        reply = Encoding.UTF8.GetBytes(Answer(XElement.Parse(Encoding.UTF8.GetString(body))).ToString(SaveOptions.DisableFormatting));
                    }
                    else
                    {
                        reply = Get(request[1], out contentType);
                        if (reply == null)
                        {
                            status = 404;
                            reply = new byte[0];
                        }
                    }
                    string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + contentType +
                                  "\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    stream.Write(reply);
                }
                catch (Exception e)
                {
                    Console.WriteLine("news server: bad request: " + e.Message);
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') line.Add((byte)b);
            return Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
        }

        /// <summary>The reply to one of the app's POSTed commands.</summary>
        public XElement Answer(XElement request)
        {
            var data = XElement.Load(dataFile);
            string cmd = (string)request.Attribute("cmd");
            string session = (string)request.Attribute("sessionid") ?? "";
            long stamp = Stamp((string)request.Attribute("msgstamp"));
            Console.WriteLine("news server: " + cmd + (session.Length > 0 ? " sessionid=" + session : "") +
                              (request.Attribute("msgstamp") != null ? " msgstamp=" + (string)request.Attribute("msgstamp") : ""));
            var headlines = data.Element("msgs").Elements().ToList();
            string newest = headlines.Select(h => Stamp((string)h.Attribute("date"))).DefaultIfEmpty(0).Max().ToString();
            string device, city;
            switch (cmd)
            {
                case "reg":
                case "login":
                    lock (sessions)
                    {
                        session = "S" + (++lastSession) + DateTime.Now.Ticks.ToString("x");
                        device = (string)request.Attribute("imei") ?? "";
                        sessions[session] = device;
                        // a new install registers anew with the first city; a login keeps the one the device last chose
                        if (cmd == "reg") SaveCity(device, null);
                        city = CityOf(device, data);
                    }
                    return new XElement("resp", new XAttribute("ret", "0"), new XAttribute("sessionid", session),
                        new XAttribute("heartbeatspan", (string)data.Attribute("heartbeatspan")),
                        new XAttribute("tabid", (string)data.Element("tab").Elements().First().Attribute("id")),
                        new XAttribute("msgstamp", newest), new XAttribute("hisstamp", (string)data.Attribute("hisstamp")),
                        new XElement(data.Element("tab")),
                        Msgs(headlines.Where(h => cmd == "reg" || Stamp((string)h.Attribute("date")) > stamp), newest),
                        Weather(data, city), Imsgs(data));
                case "heartbeat":
                    lock (sessions)
                    {
                        if (!sessions.TryGetValue(session, out device)) return new XElement("resp", new XAttribute("ret", "-1"));
                        city = CityOf(device, data);
                    }
                    foreach (var opened in request.Descendants("item"))
                        Console.WriteLine("news server: opened " + (string)opened.Attribute("url") + " at " + (string)opened.Attribute("time"));
                    return new XElement("resp", new XAttribute("ret", "0"), new XAttribute("nextspan", (string)data.Attribute("nextspan")),
                        new XAttribute("tabid", (string)data.Element("tab").Elements().First().Attribute("id")),
                        new XAttribute("msgstamp", Math.Max(stamp, long.Parse(newest))),
                        Msgs(headlines.Where(h => Stamp((string)h.Attribute("date")) > stamp), newest),
                        Imsgs(data), Weather(data, city));
                case "preget":
                    return new XElement("resp", new XAttribute("ret", "0"),
                        new XElement("cnts", headlines.Select(h => new XElement("item", new XAttribute("url", (string)h.Attribute("url")), h.Value))));
                case "picnews":
                    long ver = Stamp((string)request.Attribute("ver"));
                    var pictures = data.Element("pictures").Elements().ToList();
                    return new XElement("resp", new XAttribute("ver", pictures.Select(p => Stamp((string)p.Attribute("ver"))).DefaultIfEmpty(ver).Max()),
                        pictures.Where(p => Stamp((string)p.Attribute("ver")) > ver)
                            .Select(p => new XElement("item", p.Attributes().Where(a => a.Name != "ver"))));
                case "updateweather":
                    string cityId = (string)request.Attribute("city");
                    lock (sessions)
                    {
                        if (sessions.TryGetValue(session, out device)) SaveCity(device, cityId);
                    }
                    return new XElement("resp", new XAttribute("ret", "0"), Weather(data, cityId));
                case "kb":
                    return new XElement("resp", new XAttribute("ret", "0"),
                        new XElement("msgs", data.Element("kb").Elements().Select(k => new XElement("item", new XAttribute("title", (string)k.Attribute("title"))))));
                default:
                    return new XElement("resp", new XAttribute("ret", "-1"));
            }
        }

        private static XElement Msgs(IEnumerable<XElement> headlines, string newest)
        {
            return new XElement("msgs", new XAttribute("cacheid", "c" + newest), headlines.Select(h => new XElement("item", h.Attributes())));
        }

        /// <summary>The city the device last chose; the first city of the data file for a device not seen before.</summary>
        private string CityOf(string device, XElement data)
        {
            string city;
            return LoadCities().TryGetValue(device, out city) ? city : (string)data.Element("weather").Elements().First().Attribute("id");
        }

        private Dictionary<string, string> LoadCities()
        {
            if (!File.Exists(devicesFile)) return new Dictionary<string, string>();
            return XElement.Load(devicesFile).Elements().ToDictionary(d => (string)d.Attribute("imei"), d => (string)d.Attribute("city"));
        }

        /// <summary>Keeps the device's city; null forgets the device.</summary>
        private void SaveCity(string device, string city)
        {
            var cities = LoadCities();
            if (city == null) cities.Remove(device);
            else cities[device] = city;
            new XElement("devices", cities.Select(c => new XElement("device", new XAttribute("imei", c.Key), new XAttribute("city", c.Value)))).Save(devicesFile);
        }

        private static XElement Weather(XElement data, string cityId)
        {
            var city = data.Element("weather").Elements().FirstOrDefault(c => (string)c.Attribute("id") == cityId);
            return city == null ? null : new XElement("weather", city.Elements());
        }

        private static XElement Imsgs(XElement data)
        {
            return new XElement("imsgs", data.Element("imsgs").Elements()
                .GroupBy(i => (string)i.Attribute("tid"))
                .Select(g => new XElement("item", new XAttribute("tid", g.Key), g.Select(i => new XElement("item", i.Attributes().Where(a => a.Name != "tid"))))));
        }

        private static long Stamp(string value)
        {
            long stamp;
            return long.TryParse(value, out stamp) ? stamp : 0;
        }

        /// <summary>A GET of a headline's page or of a picture: the page HTML, or bytes derived from the picture's URL.</summary>
        private byte[] Get(string target, out string contentType)
        {
            var data = XElement.Load(dataFile);
            contentType = "text/html; charset=utf-8";
            var page = data.Element("msgs").Elements().FirstOrDefault(h => (string)h.Attribute("url") == target);
            if (page != null) return Encoding.UTF8.GetBytes(page.Value);
            contentType = "image/jpeg";
            bool picture = data.Descendants().Attributes().Any(a => (a.Name == "img" || a.Name == "pimg") && a.Value == target);
            return picture ? Encoding.ASCII.GetBytes("JFIF").Concat(MD5.HashData(Encoding.UTF8.GetBytes(target))).ToArray() : null;
        }
    }
}
