/*
 * Tests check how ErrorProtocol and ResultProtocol count, copy with AssignItems, clear, build tree
 * nodes and write to a stream. The tree view is made inside Ui.Run. The stream goes to a temporary
 * file that is read back and then deleted.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;
using RALRARIX.ISKNLib;
using Xunit;

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>The counting, copying, saving and showing rules of the protocols.</summary>
	public class ProtocolTests
	{
		[Fact]
		public void ErrorProtocolCountsPastMaxItemsAndClears()
		{
			ErrorProtocol protocol = new ErrorProtocol("Kontrola");
			protocol.MaxItemsCount = 2;
			protocol.AddItem(3, "a", true);
			protocol.AddItem(5, "b", false);
			protocol.AddItem(7, "c", true);
			// MaxItemsCount caps the kept lines but not the counts. Three items give 2 errors and
			// 1 warning but only 2 lines, the first two, as line number 5 on the second shows.
			Assert.Equal(2, protocol.ErrorsCount);
			Assert.Equal(1, protocol.WarningsCount);
			Assert.Equal(2, protocol.Lines.Count);
			Assert.Equal(5u, ((ErrorProtocolItem)protocol.Lines.Child(1)).LineNum);

			ErrorProtocol copy = new ErrorProtocol("");
			copy.AssignItems(protocol);
			Assert.Equal("Kontrola", copy.Caption);
			Assert.Equal(2, copy.ErrorsCount);
			Assert.Equal(1, copy.WarningsCount);
			Assert.Equal(2, copy.Lines.Count);

			protocol.Clear();
			Assert.Equal(0, protocol.ErrorsCount + protocol.WarningsCount + protocol.Lines.Count);
			// The test expects the copy to keep its two lines after the original is cleared.
			Assert.Equal(2, copy.Lines.Count);
		}

		[Fact]
		public void ResultProtocolCountsPerTableAndInTotal()
		{
			ResultProtocol protocol = new ResultProtocol("Import");
			protocol.AddSuccess("PAR", ResultOperation.Insert);
			protocol.AddSuccess("PAR", ResultOperation.Update);
			protocol.AddSuccess("SOBR", ResultOperation.Delete);
			protocol.AddFail("PAR");
			protocol.AddMissing("HP");
			// Every success counts once in the total and once under its operation, so the three
			// successes split into one insert, one update and one delete.
			Assert.Equal(new[] { 3, 1, 1, 1, 1, 1 }, new[] { protocol.SuccessCount, protocol.FailCount, protocol.MissingCount,
				protocol.InsertCount, protocol.UpdateCount, protocol.DeleteCount });
			ResultProtocolItem par = protocol.Item("PAR");
			Assert.Equal(new[] { 2, 1, 1, 1 }, new[] { par.SuccessCount, par.FailCount, par.InsertCount, par.UpdateCount });
			// There is one line per table name: PAR, SOBR and HP.
			Assert.Equal(3, protocol.Lines.Count);

			ResultProtocol copy = new ResultProtocol("");
			copy.AssignItems(protocol);
			Assert.Equal(3, copy.SuccessCount);
			protocol.Clear();
			Assert.Equal(0, protocol.SuccessCount + protocol.FailCount + protocol.Lines.Count);
			Assert.Equal(1, copy.FailCount);
		}

		[Fact]
		public void AddNodeGivesCaptionRootAndItemImages()
		{
			ErrorProtocol errors = new ErrorProtocol("Chyby");
			errors.ErrorImageIndex = 2;
			errors.WarningImageIndex = 3;
			errors.AddItem(1, "e", true);
			errors.AddItem(2, "w", false);
			TreeView tree = null;
			Ui.Run(() => tree = new TreeView());
			errors.Lines.AddNode(tree.Nodes);
			Assert.Single(tree.Nodes);
			Assert.Equal("Chyby", tree.Nodes[0].Text);
			Assert.Equal(new[] { 2, 3 }, new[] { tree.Nodes[0].Nodes[0].ImageIndex, tree.Nodes[0].Nodes[1].ImageIndex });

			ResultProtocol results = new ResultProtocol("Import");
			results.SuccessImageIndex = 4;
			results.FailImageIndex = 5;
			results.WithErrorsImageIndex = 3;
			results.NoDataImageIndex = 6;
			results.AddSuccess("OK", ResultOperation.Insert);
			results.AddFail("BAD");
			results.AddSuccess("MIXED", ResultOperation.Insert);
			results.AddFail("MIXED");
			// Item on an unknown name adds an empty entry for it, which gets the no-data image.
			results.Item("EMPTY");
			tree.Nodes.Clear();
			results.Lines.AddNode(tree.Nodes);
			TreeNodeCollection items = tree.Nodes[0].Nodes;
			// The image follows the outcome of each entry: success only gives 4, failure only 5,
			// both success and failure 3, and nothing 6.
			Assert.Equal(new[] { 4, 5, 3, 6 }, new[] { items[0].ImageIndex, items[1].ImageIndex, items[2].ImageIndex, items[3].ImageIndex });
		}

		[Fact]
		public void ToStreamWritesCaptionAndMarkedLinesIndented()
		{
			ErrorProtocol protocol = new ErrorProtocol("Kontrola dokumentu");
			protocol.AddItem(4, "Neznámý blok", true);
			string path = Path.GetTempFileName();
			using (StreamWriter writer = new StreamWriter(path)) protocol.ToStream(writer);
			// Without WriteLines only the caption is written.
			Assert.Equal("Kontrola dokumentu\n", File.ReadAllText(path).Replace("\r", ""));

			protocol.Lines.WriteLines = true;
			// With WriteLines set on the list and on its children, each item follows the caption
			// on a tab-indented line that holds its line number and text.
			protocol.Lines.SetWriteLinesToChildren(true);
			using (StreamWriter writer = new StreamWriter(path)) protocol.ToStream(writer);
			string[] lines = File.ReadAllText(path, Encoding.UTF8).Replace("\r", "").Split('\n');
			Assert.Equal("Kontrola dokumentu", lines[0]);
			Assert.StartsWith("\t", lines[1]);
			Assert.Contains("4", lines[1]);
			Assert.Contains("Neznámý blok", lines[1]);
			File.Delete(path);
		}
	}
}
