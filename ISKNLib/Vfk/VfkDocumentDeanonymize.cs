/*
 * Rewrites the document with personal data restored in pseudonymised blocks, meaning blocks whose
 * template definition has columns this document lacks. A first Read pass picks those blocks and
 * collects the distinct OS_ID values of the rows that will be written. The identifiers are then
 * fetched in batches from the service at DeanonymSetting.CtiOsUrl into a map of person fields. A
 * second pass writes the output, replacing the definitions and rows of those blocks. The second
 * pass depends on the block set that the first pass fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace RALRARIX.ISKNLib.Vfk
{
	public partial class VfkDocument
	{
		/// <summary>The most identifiers asked of the ctiOS service in one request.</summary>
		private const int CtiOsBatchSize = 100;

		/// <summary>
		/// Writes outPath/&lt;file name&gt;: every line as read, except the pseudonymised blocks (those whose columns the
		/// personal template has more of): their definition from the personal template, and each row with the personal
		/// values that the ctiOS service gives for its OS_ID. True when no row was refused.
		/// </summary>
		public bool Deanonymize(string outPath, string personalTemplate, ErrorProtocol errors, ResultProtocol results)
		{
			// The template is read with its own detected encoding, independent of this document's.
			VfkDocument template = new VfkDocument(personalTemplate);
			template.DetectEncoding();
			template.Load();
			// Blocks named here have their rows written whatever their STAV_DAT.
			List<string> ignored = new List<string>(ExportSettings.GetIgnoreAnonymStatesTblNames().Split(';'));
			Dictionary<string, VfkBlock> personal = new Dictionary<string, VfkBlock>();

			// The rows to de-anonymise: those of pseudonymised blocks that are current, or whose block is ignored.
			List<string> ids = new List<string>();
			Read(delegate(char kind, string name, string rest, uint lineNum, VfkBlock block)
			{
				if (kind == 'B')
				{
					VfkBlock other = template.Block(name);
					// A block counts as personal when the template has at least one column this
					// block lacks. Extra columns on this side do not count.
					if (other != null && other.Columns.Exists(c => block.ColumnIndex(c.Name) < 0)) personal[name] = other;
				}
				else if (kind == 'D' && personal.ContainsKey(name))
				{
					List<string> values = SplitValues(rest);
					string id = PersonId(block, values);
					// Each identifier is requested once, however many rows carry it.
					if (Written(block, values, ignored) && id != null && !ids.Contains(id)) ids.Add(id);
				}
			}, false);

			Dictionary<string, Dictionary<string, string>> persons = new Dictionary<string, Dictionary<string, string>>();
			for (int i = 0; i < ids.Count; i += CtiOsBatchSize)
				AskCtiOs(ids.GetRange(i, Math.Min(CtiOsBatchSize, ids.Count - i)), persons);

			bool refused = false;
			// The output takes the input's file name inside outPath, uses the input's encoding and
			// overwrites any existing file.
			using (StreamWriter writer = new StreamWriter(Path.Combine(outPath, Path.GetFileName(_filename)), false, _encoding))
			{
				Read(delegate(char kind, string name, string rest, uint lineNum, VfkBlock block)
				{
					VfkBlock other;
					// Headers, other blocks and any other line kinds are copied as Read joined
					// them.
					if (!personal.TryGetValue(name, out other) || (kind != 'B' && kind != 'D'))
						writer.WriteLine(_line);
					else if (kind == 'B')
						writer.WriteLine(other.Definition);
					else
					{
						List<string> values = SplitValues(rest);
						Dictionary<string, string> person;
						string id = PersonId(block, values);
						// Rows that are not written are left out of the output and counted as
						// missing.
						if (!Written(block, values, ignored))
							results.AddMissing(name);
						else if (id == null || !persons.TryGetValue(id, out person))
						{
							// A row whose person the service did not return is left out and makes
							// the method return false.
							AddError(errors, lineNum, "Služba ctiOS nevrátila údaje osoby " + id + ".", true);
							results.AddFail(name);
							refused = true;
						}
						else
						{
							writer.WriteLine("&D" + name + ";" + PersonalRow(block, values, other, person));
							results.AddSuccess(name, ResultOperation.Insert);
						}
					}
				}, false);
			}
			return !refused;
		}

		private bool Written(VfkBlock block, List<string> values, List<string> ignored)
		{
			int state = block.ColumnIndex("STAV_DAT");
			// Requires an unquoted "0", as SplitValues gives for a number. A missing column or a
			// short row counts as written.
			return ignored.Contains(block.Caption) || state < 0 || state >= values.Count || values[state] == "0";
		}

		private static string PersonId(VfkBlock block, List<string> values)
		{
			int i = block.ColumnIndex("OS_ID");
			// Strips the quote marker so that quoted and bare identifiers match the same key.
			return (i < 0 || i >= values.Count || values[i] == null) ? null : values[i].TrimStart('"');
		}

		/// <summary>A row in the columns of the personal template: the document's values, and the person's for the rest.</summary>
		private static string PersonalRow(VfkBlock block, List<string> values, VfkBlock template, Dictionary<string, string> person)
		{
			List<string> row = new List<string>();
			foreach (VfkColumn column in template.Columns)
			{
				// Columns present in the document keep its value. The others come from the person
				// by column name and are quoted unless the column is numeric.
				int i = block.ColumnIndex(column.Name);
				string value;
				if (i >= 0) value = (i < values.Count) ? values[i] : null;
				else if (person.TryGetValue(column.Name, out value) && value.Length > 0 && column.Kind != 'N') value = "\"" + value;
				// Values are encoded again for the file. Marker-quoted text gets doubled inner
				// quotes and enclosing quotes, so marker+a"b becomes "a""b". Null or empty values
				// write nothing between separators.
				if (value == null || value.Length == 0) row.Add("");
				else if (value[0] == '"') row.Add("\"" + value.Substring(1).Replace("\"", "\"\"") + "\"");
				else row.Add(value);
			}
			return string.Join(";", row.ToArray());
		}

		/// <summary>Asks the ctiOS service for the personal data of the identifiers; refused ones are left out.</summary>
		private void AskCtiOs(List<string> ids, Dictionary<string, Dictionary<string, string>> persons)
		{
			// Checked once per batch, so Abort stops between requests.
			if (_aborted) throw new EAbortException();
			StringBuilder body = new StringBuilder();
			// The body is a CtiOSRequest element holding the credentials and one OS_ID element per
			// identifier.
			using (XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement("CtiOSRequest");
				writer.WriteElementString("UserName", DeanonymSetting.UserName);
				writer.WriteElementString("Password", DeanonymSetting.Password);
				foreach (string id in ids) writer.WriteElementString("OS_ID", id);
				writer.WriteEndElement();
			}
			XmlDocument answer = new XmlDocument();
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(DeanonymSetting.CtiOsUrl);
				request.Method = "POST";
				request.ContentType = "text/xml; charset=utf-8";
				// UTF-8 without a byte order mark, matching the declared content type.
				byte[] data = new UTF8Encoding(false).GetBytes(body.ToString());
				using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
				using (WebResponse response = request.GetResponse())
					answer.Load(response.GetResponseStream());
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				// A 401 answer is reported as a failed login. Any other web failure is reported as
				// the service being unavailable.
				if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
					throw new EISKNError("Služba ctiOS odmítla přihlášení.", "Zkontrolujte jméno a heslo v Nástroje > Možnosti.");
				throw new EISKNError("Služba ctiOS není dostupná.", DeanonymSetting.CtiOsUrl + " : " + e.Message);
			}
			catch (UriFormatException e)
			{
				throw new EISKNError("Služba ctiOS není dostupná.", "Neplatná adresa \"" + DeanonymSetting.CtiOsUrl + "\" : " + e.Message);
			}
			// Each Osoba element maps its child element names to their text, keyed by its OS_ID
			// attribute. Identifiers without an element stay absent, and their rows are later
			// refused.
			foreach (XmlElement element in answer.DocumentElement.SelectNodes("Osoba"))
			{
				Dictionary<string, string> person = new Dictionary<string, string>();
				foreach (XmlElement value in element.ChildNodes) person[value.Name] = value.InnerText;
				persons[element.GetAttribute("OS_ID")] = person;
			}
		}
	}
}
