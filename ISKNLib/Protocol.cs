using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace RALRARIX.ISKNLib
{
	/// <summary>
	/// Řádek protokolu: text, obrázek ve stromu a podřízené řádky
	/// </summary>
	public class ProtocolLine
	{
		protected ArrayList _children = new ArrayList();
		/// <summary>Whether ToStream writes this line.</summary>
		public bool WriteLines;

		public virtual string Text { get; set; }

		public ProtocolLine Child(int index)
		{
			return (ProtocolLine)_children[index];
		}

		public int Count
		{
			get { return _children.Count; }
		}

		public void SetWriteLinesToChildren(bool value)
		{
			foreach (ProtocolLine child in _children)
			{
				child.WriteLines = value;
				child.SetWriteLinesToChildren(value);
			}
		}

		/// <summary>Image of the line in a tree, from the image indexes of the protocol that shows it.</summary>
		protected internal virtual int ImageIndex(Protocol owner)
		{
			return 0;
		}

		internal void Add(ProtocolLine line)
		{
			_children.Add(line);
		}

		internal void ClearChildren()
		{
			_children.Clear();
		}

		internal void AddNode(TreeNodeCollection nodes, Protocol owner)
		{
			TreeNode node = nodes.Add(Text);
			node.ImageIndex = node.SelectedImageIndex = ImageIndex(owner);
			foreach (ProtocolLine child in _children) child.AddNode(node.Nodes, owner);
		}

		internal void ToStream(StreamWriter writer, string indent)
		{
			foreach (ProtocolLine child in _children)
			{
				if (child.WriteLines) writer.WriteLine(indent + child.Text);
				child.ToStream(writer, indent + "\t");
			}
		}
	}

	/// <summary>
	/// Kořen řádků protokolu: jeho text je titulek protokolu
	/// </summary>
	public class ProtocolLines : ProtocolLine
	{
		private readonly Protocol _owner;

		internal ProtocolLines(Protocol owner)
		{
			_owner = owner;
		}

		/// <summary>Adds a root node with the caption and a child node per item.</summary>
		public void AddNode(TreeNodeCollection nodes)
		{
			AddNode(nodes, _owner);
		}
	}

	/// <summary>
	/// Protokol: titulek a řádky
	/// </summary>
	public class Protocol
	{
		protected ProtocolLines _lines;

		public Protocol(string caption)
		{
			_lines = new ProtocolLines(this);
			_lines.Text = caption;
		}

		public string Caption
		{
			get { return _lines.Text; }
			set { _lines.Text = value; }
		}

		public ProtocolLines Lines
		{
			get { return _lines; }
		}

		public virtual void Clear()
		{
			_lines.ClearChildren();
		}

		/// <summary>Copies the caption, the items and the counts of another protocol.</summary>
		public virtual void AssignItems(Protocol source)
		{
			Caption = source.Caption;
			_lines.WriteLines = source._lines.WriteLines;
			_lines.ClearChildren();
			for (int i = 0; i < source._lines.Count; i++) _lines.Add(source._lines.Child(i));
		}

		/// <summary>Writes the caption and the lines whose WriteLines is set, children indented.</summary>
		public void ToStream(StreamWriter writer)
		{
			writer.WriteLine(Caption);
			_lines.ToStream(writer, "\t");
		}
	}

	/// <summary>
	/// Položka protokolu chyb: chyba nebo varování na řádku dokumentu
	/// </summary>
	public class ErrorProtocolItem : ProtocolLine
	{
		/// <summary>1-based line of the document.</summary>
		public readonly uint LineNum;
		public readonly string Message;
		public readonly bool IsError;

		public ErrorProtocolItem(uint lineNum, string message, bool isError)
		{
			LineNum = lineNum;
			Message = message;
			IsError = isError;
			Text = (isError ? "Chyba" : "Varování") + " na řádku " + lineNum + " : " + message;
		}

		protected internal override int ImageIndex(Protocol owner)
		{
			ErrorProtocol protocol = (ErrorProtocol)owner;
			return IsError ? protocol.ErrorImageIndex : protocol.WarningImageIndex;
		}
	}

	/// <summary>
	/// Protokol chyb a varování
	/// </summary>
	public class ErrorProtocol : Protocol
	{
		private int _errorsCount;
		private int _warningsCount;
		/// <summary>Items past this count are counted, not listed.</summary>
		public int MaxItemsCount = int.MaxValue;
		public int ErrorImageIndex;
		public int WarningImageIndex;

		public ErrorProtocol(string caption)
			: base(caption)
		{
		}

		public int ErrorsCount
		{
			get { return _errorsCount; }
		}

		public int WarningsCount
		{
			get { return _warningsCount; }
		}

		/// <summary>Counts an error or a warning at a line of the document, and lists it below MaxItemsCount.</summary>
		public void AddItem(uint lineNum, string message, bool isError)
		{
			if (isError) _errorsCount++;
			else _warningsCount++;
			if (_lines.Count < MaxItemsCount) _lines.Add(new ErrorProtocolItem(lineNum, message, isError));
		}

		public override void Clear()
		{
			base.Clear();
			_errorsCount = _warningsCount = 0;
		}

		public override void AssignItems(Protocol source)
		{
			base.AssignItems(source);
			ErrorProtocol protocol = (ErrorProtocol)source;
			_errorsCount = protocol._errorsCount;
			_warningsCount = protocol._warningsCount;
		}
	}

	/// <summary>
	/// Operace s řádkem v cílové tabulce
	/// </summary>
	public enum ResultOperation
	{
		Insert,
		Update,
		Delete
	}

	/// <summary>
	/// Položka protokolu výsledků: počty jedné tabulky nebo třídy prvků
	/// </summary>
	public class ResultProtocolItem : ProtocolLine
	{
		public readonly string Name;
		public int SuccessCount, FailCount, MissingCount, InsertCount, UpdateCount, DeleteCount;

		public ResultProtocolItem(string name)
		{
			Name = name;
		}

		public override string Text
		{
			get
			{
				return Name + " : " + SuccessCount + " úspěšně (" + InsertCount + " vkladů, " + UpdateCount + " změn, " +
					DeleteCount + " výmazů), " + FailCount + " odmítnuto, " + MissingCount + " chybí";
			}
			set { }
		}

		protected internal override int ImageIndex(Protocol owner)
		{
			ResultProtocol protocol = (ResultProtocol)owner;
			if (FailCount == 0 && SuccessCount == 0) return protocol.NoDataImageIndex;
			if (FailCount == 0 && MissingCount == 0) return protocol.SuccessImageIndex;
			if (SuccessCount == 0 && MissingCount == 0) return protocol.FailImageIndex;
			return protocol.WithErrorsImageIndex;
		}
	}

	/// <summary>
	/// Protokol výsledků importu, exportu a vektorizace
	/// </summary>
	public class ResultProtocol : Protocol
	{
		private ResultProtocolItem _totals = new ResultProtocolItem("");
		public int SuccessImageIndex;
		public int FailImageIndex;
		public int WithErrorsImageIndex;
		public int NoDataImageIndex;

		public ResultProtocol(string caption)
			: base(caption)
		{
		}

		public int SuccessCount { get { return _totals.SuccessCount; } }
		public int FailCount { get { return _totals.FailCount; } }
		public int MissingCount { get { return _totals.MissingCount; } }
		public int InsertCount { get { return _totals.InsertCount; } }
		public int UpdateCount { get { return _totals.UpdateCount; } }
		public int DeleteCount { get { return _totals.DeleteCount; } }

		/// <summary>The item of a table or feature class, added when it is not there yet.</summary>
		public ResultProtocolItem Item(string name)
		{
			for (int i = 0; i < _lines.Count; i++)
			{
				ResultProtocolItem item = (ResultProtocolItem)_lines.Child(i);
				if (item.Name == name) return item;
			}
			ResultProtocolItem added = new ResultProtocolItem(name);
			_lines.Add(added);
			return added;
		}

		public void AddSuccess(string name, ResultOperation operation)
		{
			foreach (ResultProtocolItem item in new ResultProtocolItem[] { Item(name), _totals })
			{
				item.SuccessCount++;
				if (operation == ResultOperation.Insert) item.InsertCount++;
				else if (operation == ResultOperation.Update) item.UpdateCount++;
				else item.DeleteCount++;
			}
		}

		public void AddFail(string name)
		{
			Item(name).FailCount++;
			_totals.FailCount++;
		}

		public void AddMissing(string name)
		{
			Item(name).MissingCount++;
			_totals.MissingCount++;
		}

		public override void Clear()
		{
			base.Clear();
			_totals = new ResultProtocolItem("");
		}

		public override void AssignItems(Protocol source)
		{
			base.AssignItems(source);
			ResultProtocolItem totals = ((ResultProtocol)source)._totals;
			_totals = new ResultProtocolItem("");
			_totals.SuccessCount = totals.SuccessCount;
			_totals.FailCount = totals.FailCount;
			_totals.MissingCount = totals.MissingCount;
			_totals.InsertCount = totals.InsertCount;
			_totals.UpdateCount = totals.UpdateCount;
			_totals.DeleteCount = totals.DeleteCount;
		}
	}
}
