// Stand-in for Google's Static Maps and Geocoding web services (maps.googleapis.com/maps/api/staticmap and
// /maps/api/geocode/json), which can't be had here. An HTTP proxy on 127.0.0.1 (a free port) answers them:
// - staticmap: a PNG of the size asked (size=WxH times scale), black with a one-bit grey noise, so it looks blank
//   yet does not compress to the few bytes by which a client tells Google's "no imagery here" picture;
// - geocode: an address written "lat,lon" gives that position as Google's JSON ({"results":[{"geometry":
//   {"location":{"lat":..,"lng":..}}}]}), any other address gives no result (ZERO_RESULTS);
// - any other URL: 404.
// Clients reach it as their HTTP proxy (absolute URLs in the request line), so the URLs they use stay Google's.
// A TcpListener rather than HttpListener: HttpListener bound to 127.0.0.1 refuses requests whose host is another.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GoogleMaps
{
	public static class GoogleMapsProxy
	{
		private static TcpListener s_Listener;
		private static readonly object s_Lock = new object();

		// Starts the proxy once per process; returns its address ("http://127.0.0.1:port").
		public static string Start()
		{
			lock (s_Lock)
			{
				if (s_Listener == null)
				{
					s_Listener = new TcpListener(IPAddress.Loopback, 0);
					s_Listener.Start();
					Task.Run(Accept);
				}
				return "http://127.0.0.1:" + ((IPEndPoint)s_Listener.LocalEndpoint).Port;
			}
		}

		private static async Task Accept()
		{
			while (true)
			{
				TcpClient client = await s_Listener.AcceptTcpClientAsync();
				_ = Task.Run(() => Serve(client));
			}
		}

		private static void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				// The request head: "GET http://host/path?query HTTP/1.1", headers, an empty line.
				StringBuilder head = new StringBuilder();
				while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
				{
					int b = stream.ReadByte();
					if (b < 0)
						return;
					head.Append((char)b);
				}
				string[] requestLine = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
				Uri uri;
				int status = 404;
				string type = "text/plain";
				byte[] body = Encoding.ASCII.GetBytes("Not Found");
				if (requestLine.Length >= 2 && Uri.TryCreate(requestLine[1], UriKind.Absolute, out uri))
				{
					string query = uri.Query.TrimStart('?');
					if (uri.AbsolutePath.EndsWith("/staticmap", StringComparison.Ordinal))
					{
						string[] size = (Parameter(query, "size") ?? "640x640").Split('x');
						int scale = int.Parse(Parameter(query, "scale") ?? "1", CultureInfo.InvariantCulture);
						body = Png(int.Parse(size[0], CultureInfo.InvariantCulture) * scale, int.Parse(size[1], CultureInfo.InvariantCulture) * scale);
						status = 200;
						type = "image/png";
					}
					else if (uri.AbsolutePath.EndsWith("/geocode/json", StringComparison.Ordinal))
					{
						body = Encoding.UTF8.GetBytes(Geocode(Parameter(query, "address") ?? ""));
						status = 200;
						type = "application/json";
					}
				}
				string response = string.Format(CultureInfo.InvariantCulture, "HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
					status, status == 200 ? "OK" : "Not Found", type, body.Length);
				byte[] header = Encoding.ASCII.GetBytes(response);
				stream.Write(header, 0, header.Length);
				stream.Write(body, 0, body.Length);
			}
		}

		private static string Parameter(string query, string name)
		{
			foreach (string pair in query.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && pair.Substring(0, eq) == name)
					return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
			}
			return null;
		}

		// "lat,lon" → that position, its coordinates written with a decimal point as the service writes them; anything else → no result.
		public static string Geocode(string address)
		{
			string[] parts = address.Split(',');
			double lat, lon;
			if (parts.Length == 2 && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
				&& double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon)
				&& Math.Abs(lat) <= 90d && Math.Abs(lon) <= 180d)
			{
				return string.Format(CultureInfo.InvariantCulture,
					"{{\"results\":[{{\"formatted_address\":\"{0}\",\"geometry\":{{\"location\":{{\"lat\":{1:0.0###############},\"lng\":{2:0.0###############}}}}}}}],\"status\":\"OK\"}}",
					address.Trim(), lat, lon);
			}
			return "{\"results\":[],\"status\":\"ZERO_RESULTS\"}";
		}

		// A grey-level PNG, width x height, of values 0 or 1 (a fixed noise).
		public static byte[] Png(int width, int height)
		{
			Random random = new Random(width * 31 + height);
			byte[] raw = new byte[(width + 1) * height];
			for (int i = 0; i < raw.Length; i++)
				raw[i] = i % (width + 1) == 0 ? (byte)0 : (byte)random.Next(2);
			using (MemoryStream png = new MemoryStream())
			{
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				byte[] ihdr = new byte[13];
				WriteBE(ihdr, 0, (uint)width);
				WriteBE(ihdr, 4, (uint)height);
				ihdr[8] = 8; // bit depth; colour type 0 (grey), compression, filter, interlace 0
				Chunk(png, "IHDR", ihdr);
				using (MemoryStream z = new MemoryStream())
				{
					using (ZLibStream zlib = new ZLibStream(z, CompressionLevel.Fastest, true))
						zlib.Write(raw, 0, raw.Length);
					Chunk(png, "IDAT", z.ToArray());
				}
				Chunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] length = new byte[4];
			WriteBE(length, 0, (uint)data.Length);
			s.Write(length, 0, 4);
			byte[] typed = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
			Array.Copy(data, 0, typed, 4, data.Length);
			s.Write(typed, 0, typed.Length);
			byte[] crc = new byte[4];
			WriteBE(crc, 0, Crc(typed));
			s.Write(crc, 0, 4);
		}

		private static uint Crc(byte[] data)
		{
			uint c = 0xFFFFFFFFu;
			foreach (byte b in data)
			{
				c ^= b;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFFu;
		}

		private static void WriteBE(byte[] b, int o, uint v)
		{
			b[o] = (byte)(v >> 24);
			b[o + 1] = (byte)(v >> 16);
			b[o + 2] = (byte)(v >> 8);
			b[o + 3] = (byte)v;
		}
	}
}
