// Stand-in for the weather RSS feed server that both programs load and that no longer exists.
// It listens on 127.0.0.1 at the port on its command line and is reached as a proxy (http_proxy),
// so it answers request lines such as
// GET http://weather.yahooapis.com/forecastrss?p=GMXX0007&u=f&d HTTP/1.1
// with an RSS 2.0 feed for that location from locations.xml, in °C or, for u=f, in °F, stamped
// with the location's local time now. For an unknown location the feed has no yweather:location.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Xml;

namespace WeatherFeed
{
  static class Program
  {
    const string Yweather = "http://xml.weather.yahoo.com/ns/rss/1.0";

    static void Main(string[] args)
    {
      XmlDocument locations = new XmlDocument();
      locations.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "locations.xml"));
      TcpListener listener = new TcpListener(IPAddress.Loopback, Int32.Parse(args[0]));
      listener.Start();
      while (true)
      {
        using (TcpClient client = listener.AcceptTcpClient())
        {
          try
          {
            Answer(client.GetStream(), locations);
          }
          catch (Exception)
          {
            // A request that can't be read or answered is dropped; the next one is served.
          }
        }
      }
    }

    static void Answer(Stream stream, XmlDocument locations)
    {
      StreamReader reader = new StreamReader(stream, Encoding.ASCII);
      string[] request = reader.ReadLine().Split(' ');
      while (!String.IsNullOrEmpty(reader.ReadLine())) { }
      Uri url = new Uri(request[1]);
      byte[] body = Feed(locations, Query(url, "p"), Query(url, "u"));
      byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: "
        + body.Length + "\r\nConnection: close\r\n\r\n");
      stream.Write(head, 0, head.Length);
      stream.Write(body, 0, body.Length);
    }

    static string Query(Uri url, string name)
    {
      foreach (string pair in url.Query.TrimStart('?').Split('&'))
      {
        if (pair.StartsWith(name + "=")) return Uri.UnescapeDataString(pair.Substring(name.Length + 1));
      }
      return null;
    }

    static byte[] Feed(XmlDocument locations, string id, string unit)
    {
      MemoryStream body = new MemoryStream();
      XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) });
      w.WriteStartElement("rss");
      w.WriteAttributeString("version", "2.0");
      w.WriteAttributeString("xmlns", "yweather", null, Yweather);
      w.WriteStartElement("channel");
      XmlElement location = Find(locations, id);
      if (location == null)
      {
        w.WriteElementString("title", "City not found");
      }
      else
      {
        CultureInfo en = CultureInfo.InvariantCulture;
        DateTime local = DateTime.UtcNow.AddHours(Double.Parse(location.GetAttribute("offset"), en));
        w.WriteElementString("title", "Weather - " + location.GetAttribute("city"));
        w.WriteStartElement("yweather", "location", Yweather);
        w.WriteAttributeString("city", location.GetAttribute("city"));
        w.WriteEndElement();
        w.WriteStartElement("yweather", "astronomy", Yweather);
        w.WriteAttributeString("sunrise", location.GetAttribute("sunrise"));
        w.WriteAttributeString("sunset", location.GetAttribute("sunset"));
        w.WriteEndElement();
        w.WriteStartElement("item");
        w.WriteStartElement("yweather", "condition", Yweather);
        w.WriteAttributeString("code", location.GetAttribute("code"));
        w.WriteAttributeString("temp", Temperature(location.GetAttribute("temp"), unit));
        // For example "Sun, 13 Dec 2026 2:05 pm CET": the programs read the time between the first
        // 17 characters and the last 4.
        w.WriteAttributeString("date", local.ToString("ddd, dd MMM yyyy h:mm ", en)
          + local.ToString("tt", en).ToLower() + " " + location.GetAttribute("zone"));
        w.WriteEndElement();
        int i = 0;
        foreach (XmlElement day in location.SelectNodes("day"))
        {
          w.WriteStartElement("yweather", "forecast", Yweather);
          w.WriteAttributeString("day", local.AddDays(i++).ToString("ddd", en));
          w.WriteAttributeString("low", Temperature(day.GetAttribute("low"), unit));
          w.WriteAttributeString("high", Temperature(day.GetAttribute("high"), unit));
          w.WriteAttributeString("code", day.GetAttribute("code"));
          w.WriteEndElement();
        }
        w.WriteEndElement();
      }
      w.WriteEndElement();
      w.WriteEndElement();
      w.Close();
      return body.ToArray();
    }

    static XmlElement Find(XmlDocument locations, string id)
    {
      foreach (XmlElement location in locations.DocumentElement.SelectNodes("location"))
      {
        if (location.GetAttribute("id") == id) return location;
      }
      return null;
    }

    /// <summary>A temperature in °C, converted to rounded °F for the unit "f".</summary>
    static string Temperature(string celsius, string unit)
    {
      int c = Int32.Parse(celsius);
      if (unit != "f") return c.ToString(CultureInfo.InvariantCulture);
      return ((int)Math.Round(c * 9 / 5.0 + 32, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    }
  }
}
