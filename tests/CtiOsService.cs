/*
 * Starts the CtiOS.exe service under mono for one test and kills it on Dispose. The constructor
 * writes a tab-separated UTF-8 file of persons, without a byte-order mark, into the test's folder.
 * It then picks a free loopback port and passes port, user, password and file on the command line.
 * Finally it tries to connect up to 100 times, 100 ms apart, returning at the first success or
 * after about ten seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>The ctiOS stand-in, started on a free loopback port with a data file of a few persons, user "uzivatel", password "heslo".</summary>
	public class CtiOsService : IDisposable
	{
		private readonly Process _process;
		public readonly string Url;

		public CtiOsService(VfkFiles files)
		{
			StringBuilder data = new StringBuilder("OS_ID\tJMENO\tPRIJMENI\tRODNE_CISLO\n501\tJiří\tDvořák\t8001011234\n502\tEva\tNováková\t\n");
			// Persons 1000 to 1149 give the 150 identifiers used by the test of more than a
			// hundred identifiers.
			for (int i = 1000; i < 1150; i++) data.Append(i + "\tJan\tNovák" + i + "\t\n");
			string dataFile = Path.Combine(files.Dir, "osoby.tsv");
			File.WriteAllText(dataFile, data.ToString(), new UTF8Encoding(false));
			int port = FreePort();
			Url = "http://127.0.0.1:" + port + "/ctios";
			_process = Process.Start(new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CtiOS.exe") + "\" " + port + " uzivatel heslo \"" + dataFile + "\"")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			for (int i = 0; i < 100; i++)
			{
				try { using (new TcpClient("127.0.0.1", port)) return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
		}

		public void Dispose()
		{
			_process.Kill();
			_process.WaitForExit();
		}

		/// <summary>
		/// Port 0 lets the system pick a free port. The listener is stopped again, so the returned
		/// port is only free, not held.
		/// </summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
