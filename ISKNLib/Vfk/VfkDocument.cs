/*
 * Parses a VFK exchange file. VfkColumn and VfkBlock hold the column layout of each &B line, and
 * VfkDocument streams the file through Read, which joins continued lines, tracks the current block
 * and passes each line to a handler delegate. Load, Validate and the export and de-anonymising
 * methods are all handlers over Read, so each of them reads the file again from disk. Read decodes
 * with _encoding, so DetectEncoding has to run first for a file whose header names another code
 * page. Rows are split by SplitValues, converted by ParseValue and checked as a whole by CheckRow.
 * Problems go to an ErrorProtocol and raise OnError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using RALRARIX.ISKNLib.Geodatabase;
using RALRARIX.ISKNLib.Settings;

namespace RALRARIX.ISKNLib.Vfk
{
	/// <summary>
	/// Sloupec bloku VFK: název a typ (N délka.desetiny, T délka, D)
	/// </summary>
	public class VfkColumn
	{
		public string Name;
		public string TypeText;
		/// <summary>
		/// Kind is the type letter N, T or D. Length and Decimals are 0 when the type text has no
		/// digits.
		/// </summary>
		public char Kind;
		public int Length;
		public int Decimals;

		public VfkColumn(string definition)
		{
			// Splits only at the first run of spaces, so "CENA N10.2" gives Name CENA and TypeText
			// N10.2. An empty definition leaves parts empty, and parts[0] then throws.
			string[] parts = definition.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			Name = parts[0];
			TypeText = parts.Length > 1 ? parts[1].Trim() : "";
			// Trace for N10.2: group 1 is N, group 2 is 10 and group 3 is 2. For a bare D, groups
			// 2 and 3 are empty, so Length and Decimals become 0. A missing type text does not
			// match and throws.
			Match m = Regex.Match(TypeText, @"^([NTD])(\d*)(?:\.(\d+))?$");
			if (!m.Success) throw new FormatException("Neplatný typ sloupce \"" + definition + "\".");
			Kind = m.Groups[1].Value[0];
			Length = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 0;
			Decimals = m.Groups[3].Value.Length > 0 ? int.Parse(m.Groups[3].Value) : 0;
		}
	}

	/// <summary>
	/// Blok VFK (definice &amp;B)
	/// </summary>
	public class VfkBlock
	{
		/// <summary>
		/// Caption is the name after &amp;B. LineNum and Definition are the line number and the
		/// full joined text of the &amp;B line. A block made up for &amp;D rows that have no
		/// definition has only Caption set.
		/// </summary>
		public string Caption;
		public uint LineNum;
		public string Definition;
		public List<VfkColumn> Columns = new List<VfkColumn>();

		public int ColumnIndex(string name)
		{
			// Exact, case-sensitive match. It returns -1 when no column has the name, and callers
			// treat that as an absent column.
			return Columns.FindIndex(c => c.Name == name);
		}
	}

	public class VfkDocumentEventArgs : EventArgs
	{
		/// <summary>
		/// Percentage runs from 0 to 100. Element is the current block, or null for the final
		/// progress event.
		/// </summary>
		public readonly double Percentage;
		public readonly VfkBlock Element;

		public VfkDocumentEventArgs(double percentage, VfkBlock element)
		{
			Percentage = percentage;
			Element = element;
		}
	}

	/// <summary>
	/// Dokument výměnného formátu ISKN (VFK)
	/// </summary>
	public partial class VfkDocument
	{
		public delegate void VfkDocumentEventHandler(object sender, VfkDocumentEventArgs args);

		public event VfkDocumentEventHandler OnProgress;
		public event VfkDocumentEventHandler OnEndBlock;
		public event EventHandler OnError;

		private readonly string _filename;
		/// <summary>
		/// Stays windows-1250 until DetectEncoding finds another code page.
		/// </summary>
		private Encoding _encoding = Encoding.GetEncoding(1250);
		private List<VfkBlock> _blocks;
		/// <summary>
		/// Volatile so that a call to Abort from another thread is seen by the loops in Read and
		/// FormatGdb.
		/// </summary>
		private volatile bool _aborted;
		/// <summary>
		/// Read starts this at -CallbackPercents, so the first line read always raises OnProgress.
		/// </summary>
		private double _lastPercentage;
		/// <summary>The line (continued lines joined) that Read hands to its handler.</summary>
		private string _line;

		public ExportSettings ExportSettings = new ExportSettings();
		public DeanonymSettings DeanonymSetting = new DeanonymSettings();
		/// <summary>OnProgress is raised each time the read part of the file grows by this many percent.</summary>
		public double CallbackPercents = 1;

		public VfkDocument(string filename)
		{
			_filename = filename;
		}

		public string Filename
		{
			get { return _filename; }
		}

		public Encoding DocumentEncoding
		{
			get { return _encoding; }
		}

		/// <summary>The encoding named by the &amp;HCODEPAGE header; windows-1250 when there is none.</summary>
		public void DetectEncoding()
		{
			// Reset first, so a second call on a file without the header goes back to
			// windows-1250.
			_encoding = Encoding.GetEncoding(1250);
			// ASCII is enough here because only header keys and the code page name are compared.
			using (StreamReader reader = new StreamReader(_filename, Encoding.ASCII))
			{
				string line;
				// Scans only the leading &H and blank lines, and the first other line ends the
				// search. Only WE8ISO8859P2 changes the encoding; any other CODEPAGE value keeps
				// windows-1250.
				while ((line = reader.ReadLine()) != null && (line.StartsWith("&H") || line.Length == 0))
				{
					if (line.StartsWith("&HCODEPAGE;"))
					{
						if (line.Contains("WE8ISO8859P2")) _encoding = Encoding.GetEncoding("iso-8859-2");
						return;
					}
				}
			}
		}

		public void Abort()
		{
			// Only sets the flag. A running Read, AskCtiOs or FormatGdb throws EAbortException at
			// its next check. Read and FormatGdb clear the flag when they start, so an Abort made
			// before they start has no effect.
			_aborted = true;
		}

		/// <summary>Reads the block definitions.</summary>
		public void Load()
		{
			List<VfkBlock> blocks = new List<VfkBlock>();
			// Keeps every &B block in file order. The blocks are built by Read, so the handler
			// only collects them.
			Read(delegate(char kind, string name, string rest, uint lineNum, VfkBlock block)
			{
				if (kind == 'B') blocks.Add(block);
			}, false);
			// Assigned only after the whole read. An abort or error therefore leaves _blocks
			// unset, and the next caller loads again.
			_blocks = blocks;
		}

		public ArrayList GetDataBlocksNames()
		{
			// Loads lazily on first use.
			if (_blocks == null) Load();
			ArrayList names = new ArrayList();
			foreach (VfkBlock block in _blocks) names.Add(block.Caption);
			return names;
		}

		internal VfkBlock Block(string caption)
		{
			if (_blocks == null) Load();
			// Returns the first block with this exact caption, or null. With duplicate definitions
			// the earlier one wins.
			return _blocks.Find(b => b.Caption == caption);
		}

		#region Reading
		private delegate void LineHandler(char kind, string name, string rest, uint lineNum, VfkBlock block);

		/// <summary>
		/// Reads the file line by line (joining continued lines), raising OnProgress and, with endBlocks,
		/// OnEndBlock after the rows of each block. The handler gets the kind (H, B, D, K), the name, the rest
		/// of the line after the first ';', the line number and the current block definition.
		/// </summary>
		private void Read(LineHandler handler, bool endBlocks)
		{
			// Clears any earlier abort so that each pass starts fresh.
			_aborted = false;
			_lastPercentage = -CallbackPercents;
			// Maps block names to their latest &B so that &D rows find their column layout.
			// current and currentData track the block whose rows are being read.
			Dictionary<string, VfkBlock> definitions = new Dictionary<string, VfkBlock>();
			VfkBlock current = null;
			string currentData = null;
			using (StreamReader reader = new StreamReader(_filename, _encoding))
			{
				// At least 1, so an empty file does not divide by zero.
				long length = Math.Max(1, reader.BaseStream.Length);
				uint lineNum = 0;
				long read = 0;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (_aborted) throw new EAbortException();
					uint start = ++lineNum;
					// Counts characters plus two for a CR LF line end. The percentage is therefore
					// an estimate of the position and is capped at 100 below.
					read += line.Length + 2;
					while (line.EndsWith("\u00a4"))
					{
						string next = reader.ReadLine();
						if (next == null) break;
						lineNum++;
						read += next.Length + 2;
						line = line.Substring(0, line.Length - 1) + next;
					}
					// Lines shorter than two characters or not starting with '&' are skipped and
					// reach neither the handler nor the progress events.
					if (line.Length < 2 || line[0] != '&') continue;
					char kind = line[1];
					int semicolon = line.IndexOf(';');
					// For "&DPAR;1;2", kind is D, name is PAR and rest is "1;2". A line without
					// ';' takes everything after the kind as its name.
					string name = (semicolon < 0) ? line.Substring(2) : line.Substring(2, semicolon - 2);
					string rest = (semicolon < 0) ? "" : line.Substring(semicolon + 1);
					// A run of rows ends when a &D line names another block, or when a non-D line
					// follows rows. OnEndBlock then fires for the finished block before current
					// switches.
					if (kind == 'D' && name != currentData || kind != 'D' && currentData != null)
					{
						if (endBlocks && currentData != null) RaiseEndBlock(current);
						currentData = (kind == 'D') ? name : null;
						if (kind == 'D')
						{
							// Rows without an earlier &B get a bare block with no Definition,
							// which CheckRow refuses.
							definitions.TryGetValue(name, out current);
							if (current == null) current = new VfkBlock { Caption = name };
						}
					}
					if (kind == 'B')
					{
						// A &B line replaces current and overwrites any earlier definition of the
						// same name for the rows that follow.
						current = new VfkBlock { Caption = name, LineNum = start, Definition = line };
						foreach (string column in SplitValues(rest)) current.Columns.Add(new VfkColumn(column));
						definitions[name] = current;
					}
					// Lets handlers copy the joined line unchanged.
					_line = line;
					handler(kind, name, rest, start, current);
					Progress(Math.Min(100.0, 100.0 * read / length), current);
				}
				// Closes the last run of rows at the end of the file.
				if (endBlocks && currentData != null) RaiseEndBlock(current);
				// Forces the final 100 percent event, with a null block.
				Progress(100, null);
			}
		}

		private void Progress(double percentage, VfkBlock block)
		{
			// Reports only after a rise of at least CallbackPercents, except that the first
			// arrival at 100 always reports and 100 is never reported twice. With CallbackPercents
			// 1 and a last value of 3.4, 4.2 is skipped and 4.5 is reported.
			if (percentage - _lastPercentage < CallbackPercents && (percentage < 100 || _lastPercentage >= 100)) return;
			_lastPercentage = percentage;
			if (OnProgress != null) OnProgress(this, new VfkDocumentEventArgs(Math.Min(100, percentage), block));
		}

		private void RaiseEndBlock(VfkBlock block)
		{
			// Passes the last reported percentage, not the current position.
			if (OnEndBlock != null) OnEndBlock(this, new VfkDocumentEventArgs(_lastPercentage, block));
		}

		/// <summary>Splits a line into values: text in double quotes (a doubled quote stands for one), empty = null.</summary>
		internal static List<string> SplitValues(string text)
		{
			List<string> values = new List<string>();
			StringBuilder value = new StringBuilder();
			bool quoted = false, wasQuoted = false;
			// Runs one step past the end so the last value is emitted. A trailing ';' therefore
			// yields a final null, and an empty text yields a single null.
			for (int i = 0; i <= text.Length; i++)
			{
				if (i == text.Length || (text[i] == ';' && !quoted))
				{
					// Quoted values keep a leading '"' as a marker, so a quoted empty value gives
					// "\"" while an unquoted empty one gives null. For 1;"a""b"; the values are
					// "1", "\"a\"b" and null.
					values.Add(wasQuoted || value.Length > 0 ? (wasQuoted ? "\"" : "") + value.ToString() : null);
					value.Length = 0;
					wasQuoted = false;
				}
				else if (text[i] == '"')
				{
					// Inside quotes, a doubled quote is one literal quote. Any other quote toggles
					// the quoted state, which keeps a ';' inside quotes as part of the value.
					if (quoted && i + 1 < text.Length && text[i + 1] == '"') { value.Append('"'); i++; }
					else { quoted = !quoted; wasQuoted = true; }
				}
				else value.Append(text[i]);
			}
			return values;
		}
		#endregion

		#region Values
		/// <summary>
		/// Day and month have 1–2 digits and the year 1–4, with an optional h:m:s time after one
		/// space.
		/// </summary>
		private static readonly Regex DateRegex = new Regex(@"^(\d{1,2})\.(\d{1,2})\.(\d{1,4})(?: (\d{1,2}):(\d{1,2}):(\d{1,2}))?$");

		/// <summary>
		/// The value of a column, from its text as SplitValues gives it (quoted text starts with '"'): null,
		/// a string, a double or a DateTime. Throws FormatException when the value does not fit the type.
		/// </summary>
		internal object ParseValue(VfkColumn column, string text)
		{
			if (text == null) return null;
			// The marker from SplitValues tells quoted text apart from a bare number.
			bool quoted = text.StartsWith("\"");
			string value = quoted ? text.Substring(1) : text;
			switch (column.Kind)
			{
				case 'T':
					// Text must be quoted and no longer than the declared length. A Length of 0
					// means no limit.
					if (!quoted || (column.Length > 0 && value.Length > column.Length))
						throw new FormatException("Hodnota " + text + "\" neodpovídá typu " + column.TypeText + " sloupce " + column.Name + ".");
					// A quoted empty value becomes null only when FormatZeroStringtoNull is set.
					return (value.Length == 0 && ExportSettings.FormatZeroStringtoNull) ? null : value;
				case 'D':
					Match m = DateRegex.Match(value);
					if (!quoted || !m.Success)
						throw new FormatException("Hodnota \"" + value + "\" není datum (sloupec " + column.Name + ").");
					int year = int.Parse(m.Groups[3].Value);
					// With CorrectMistypedDates, a year below 100 is moved into 2000–2099; for
					// example, year 7 becomes 2007.
					if (year < 100 && ExportSettings.CorrectMistypedDates) year += 2000;
					try
					{
						// The groups are day, month, year, hour, minute and second, and missing
						// time parts are 0. Out-of-range parts such as month 13 make DateTime
						// throw, which is rethrown as a FormatException.
						return new DateTime(year, int.Parse(m.Groups[2].Value), int.Parse(m.Groups[1].Value),
							m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0, m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0,
							m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0);
					}
					catch (ArgumentOutOfRangeException)
					{
						throw new FormatException("Hodnota \"" + value + "\" není platné datum (sloupec " + column.Name + ").");
					}
				default:
					// A number is an optional minus, integer digits and an optional fraction, and
					// it must not be quoted.
					Match n = Regex.Match(value, @"^-?(\d*)(?:\.(\d*))?$");
					int digits = n.Groups[1].Length + n.Groups[2].Length;
					// Length limits the total digits and Decimals limits the fraction digits. For
					// N10.2, 12345678.90 passes (10 digits, 2 decimals) and 1.234 fails. A lone
					// "-" or "." has no digits and is refused.
					if (quoted || !n.Success || digits == 0 || (column.Length > 0 && digits > column.Length) || n.Groups[2].Length > column.Decimals)
						throw new FormatException("Hodnota \"" + value + "\" neodpovídá typu " + column.TypeText + " sloupce " + column.Name + ".");
					// Uses the invariant culture because the pattern above only accepts '.' as the
					// separator, whatever the system locale.
					return double.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		private void AddError(ErrorProtocol protocol, uint lineNum, string message, bool isError)
		{
			protocol.AddItem(lineNum, message, isError);
			// OnError carries no details; listeners read them from the protocol.
			if (OnError != null) OnError(this, EventArgs.Empty);
		}

		/// <summary>Checks a row against its block definition; the error of a row that is refused, or null.</summary>
		private string CheckRow(VfkBlock block, List<string> values, object[] parsed)
		{
			// Rows of a block without a &B definition are refused.
			if (block == null || block.Definition == null) return "Blok nemá definici.";
			if (values.Count != block.Columns.Count)
				return "Počet hodnot (" + values.Count + ") neodpovídá definici bloku " + block.Caption + " (" + block.Columns.Count + ").";
			// Stops at the first bad value. parsed is filled up to that value, and completely when
			// null is returned.
			for (int i = 0; i < values.Count; i++)
			{
				try { parsed[i] = ParseValue(block.Columns[i], values[i]); }
				catch (FormatException e) { return e.Message; }
			}
			return null;
		}
		#endregion

		#region Validate
		/// <summary>Checks the document against a template document.</summary>
		public void Validate(VfkDocument template, ErrorProtocol protocol, bool onlyErrors)
		{
			// Lists this block's columns that the template lacks or types differently, then the
			// template's columns missing here. Returning null means the template has no such
			// block.
			Validate(delegate(VfkBlock block)
			{
				VfkBlock other = template.Block(block.Caption);
				if (other == null) return null;
				List<string> differences = new List<string>();
				foreach (VfkColumn column in block.Columns)
				{
					int i = other.ColumnIndex(column.Name);
					if (i < 0 || other.Columns[i].TypeText != column.TypeText) differences.Add(column.Name + " " + column.TypeText);
				}
				foreach (VfkColumn column in other.Columns)
					if (block.ColumnIndex(column.Name) < 0) differences.Add(column.Name + " " + column.TypeText);
				return differences;
			}, "šabloně", protocol, onlyErrors);
		}

		/// <summary>Checks the document against the tables and fields of a geodatabase.</summary>
		public void Validate(IWorkspace workspace, ErrorProtocol protocol, bool onlyErrors)
		{
			// Table names match case-insensitively. Unlike the template check, extra fields in the
			// table are not reported.
			Dictionary<string, ITable> tables = Tables(workspace);
			Validate(delegate(VfkBlock block)
			{
				ITable table;
				if (!tables.TryGetValue(block.Caption, out table)) return null;
				IFields fields = table.Fields;
				List<string> differences = new List<string>();
				foreach (VfkColumn column in block.Columns)
				{
					int i = fields.FindField(column.Name);
					if (i < 0 || !FieldFits(fields.get_Field(i), column)) differences.Add(column.Name + " " + column.TypeText);
				}
				return differences;
			}, "geodatabázi", protocol, onlyErrors);
		}

		private delegate List<string> BlockComparer(VfkBlock block);

		private void Validate(BlockComparer compare, string where, ErrorProtocol protocol, bool onlyErrors)
		{
			// Column differences are warnings and are skipped with onlyErrors. A block missing
			// from the target, and each refused row, is an error.
			Read(delegate(char kind, string name, string rest, uint lineNum, VfkBlock block)
			{
				if (kind == 'B')
				{
					List<string> differences = compare(block);
					if (differences == null)
						AddError(protocol, lineNum, "Blok " + name + " není definován v " + where + ".", true);
					else if (differences.Count > 0 && !onlyErrors)
						AddError(protocol, lineNum, "Sloupce bloku " + name + " se liší od definice v " + where + ": " + string.Join(", ", differences.ToArray()) + ".", false);
				}
				else if (kind == 'D')
				{
					List<string> values = SplitValues(rest);
					// The parsed values are discarded; only the check matters.
					string error = CheckRow(block, values, new object[values.Count]);
					if (error != null) AddError(protocol, lineNum, error, true);
				}
			}, false);
		}

		private static bool FieldFits(IField field, VfkColumn column)
		{
			switch (column.Kind)
			{
				// A text field must be at least as long as the column. A number column accepts any
				// of four numeric field types, without checking precision.
				case 'T': return field.Type == esriFieldType.esriFieldTypeString && field.Length >= column.Length;
				case 'D': return field.Type == esriFieldType.esriFieldTypeDate;
				default:
					return field.Type == esriFieldType.esriFieldTypeDouble || field.Type == esriFieldType.esriFieldTypeInteger ||
						field.Type == esriFieldType.esriFieldTypeSmallInteger || field.Type == esriFieldType.esriFieldTypeSingle;
			}
		}

		private static Dictionary<string, ITable> Tables(IWorkspace workspace)
		{
			// Case-insensitive keys, so a later dataset whose name differs only in case replaces
			// the earlier one.
			Dictionary<string, ITable> tables = new Dictionary<string, ITable>(StringComparer.OrdinalIgnoreCase);
			IEnumDataset datasets = workspace.get_Datasets(esriDatasetType.esriDTTable);
			datasets.Reset();
			for (IDataset dataset = datasets.Next(); dataset != null; dataset = datasets.Next())
				tables[dataset.Name] = (ITable)dataset;
			return tables;
		}
		#endregion
	}
}
