// Stand-in for the ctiOS web service, which gives the personal data of the owners (OPSUB) whose identifiers
// (OS_ID) a pseudonymised VFK file carries. Written for ISKN Studio from its caller; not the real service.
//
//   mono CtiOS.exe <port> <user name> <password> <data file>
//
// serves http://127.0.0.1:<port>/ until it is stopped. The data file is a tab-separated table whose first
// line names the columns: OS_ID first, then the personal columns as named in the template's OPSUB.
// A request is a POST of <CtiOSRequest><UserName/><Password/><OS_ID/>...</CtiOSRequest>; the answer is
// <CtiOSResponse> with <Osoba OS_ID="..."><COLUMN>value</COLUMN>...</Osoba> for each known identifier and
// <Chyba OS_ID="...">text</Chyba> for each unknown one. A wrong user name or password gets 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace CtiOS
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("Usage: CtiOS.exe <port> <user name> <password> <data file>");
				return 2;
			}
			string[] lines = File.ReadAllLines(args[3], Encoding.UTF8);
			string[] columns = lines[0].Split('\t');
			Dictionary<string, string[]> persons = new Dictionary<string, string[]>();
			for (int i = 1; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length == 0) continue;
				string[] values = lines[i].Split('\t');
				persons[values[0].Trim()] = values;
			}

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
			listener.Start();
			Console.WriteLine("ctiOS stand-in listening on http://127.0.0.1:" + args[0] + "/");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Answer(context, args[1], args[2], columns, persons);
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 400;
					Console.Error.WriteLine(e.Message);
				}
				context.Response.Close();
			}
		}

		private static void Answer(HttpListenerContext context, string userName, string password, string[] columns,
			Dictionary<string, string[]> persons)
		{
			XmlDocument request = new XmlDocument();
			request.Load(context.Request.InputStream);
			XmlElement root = request.DocumentElement;
			if (root["UserName"] == null || root["UserName"].InnerText != userName ||
				root["Password"] == null || root["Password"].InnerText != password)
			{
				context.Response.StatusCode = 401;
				return;
			}
			context.Response.ContentType = "text/xml; charset=utf-8";
			using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				writer.WriteStartElement("CtiOSResponse");
				foreach (XmlNode node in root.SelectNodes("OS_ID"))
				{
					string id = node.InnerText.Trim();
					string[] values;
					if (persons.TryGetValue(id, out values))
					{
						writer.WriteStartElement("Osoba");
						writer.WriteAttributeString("OS_ID", id);
						for (int i = 1; i < columns.Length && i < values.Length; i++)
							writer.WriteElementString(columns[i].Trim(), values[i]);
						writer.WriteEndElement();
					}
					else
					{
						writer.WriteStartElement("Chyba");
						writer.WriteAttributeString("OS_ID", id);
						writer.WriteString("Osoba s identifikátorem " + id + " neexistuje.");
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
		}
	}
}
