using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using OntConv;
using Xunit;

namespace OntConv.Tests
{
	/// <summary> Each test drives a Form1 window as a user would: fill the fields, click. </summary>
	public class Form1Tests
	{
		/// <summary>
		/// The exact root element expected from the sample, compared as a single string, so nesting
		/// and attribute order must match.
		/// </summary>
		private const string AnimalsTree =
			"<TREENODES>" +
			"<TreeNode Text=\"Animal\" ID=\"Category\">" +
			"<TreeNode Text=\"Mammal\" ID=\"Category.2\"><TreeNode Text=\"Dog\" ID=\"Category.3\" /></TreeNode>" +
			"<TreeNode Text=\"Bird\" ID=\"Category.4\" />" +
			"</TreeNode>" +
			"<TreeNode Text=\"Plant\" ID=\"Category.5\"><TreeNode Text=\"Tree\" ID=\"Category.6\" /></TreeNode>" +
			"</TREENODES>";

		private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "animals.vsd");

		private static string NewPath(string extension)
		{
			// A fresh Guid name keeps tests from sharing or overwriting each other's files.
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
		}

		private static Form1 OpenWindow()
		{
			Form1 form = new Form1();
			form.Show();
			return form;
		}

		private static void Convert(Form1 form, string source, string target)
		{
			// The string indexer finds only top-level controls of the form; if no control has that
			// key it returns null and setting Text throws.
			form.Controls["tbSource"].Text = source;
			form.Controls["tbTarget"].Text = target;
			((Button) form.Controls["bConvert"]).PerformClick();
		}

		private static string ReadTree(string target)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(target);
			return doc.DocumentElement.OuterXml;
		}

		/// <summary> Converts a copy of the sample with one edit and reads the tree written </summary>
		private static string ConvertEdited(string oldText, string newText)
		{
			string source = NewPath(".vsd"), target = NewPath(".xml");
			// Replace changes every occurrence, so oldText should appear once; with "<Shapes>" the
			// new shape becomes the first one on the page.
			File.WriteAllText(source, File.ReadAllText(Sample).Replace(oldText, newText));
			using (Form1 form = OpenWindow())
			{
				Convert(form, source, target);
			}
			return ReadTree(target);
		}

		[Fact]
		public void ConvertWritesTheTreeOfTheSample()
		{
			string target = NewPath(".xml");
			using (Form1 form = OpenWindow())
			{
				Convert(form, Sample, target);
				// The status shown after a conversion that succeeds.
				Assert.Equal("Quit Visio.", form.Controls["Status"].Text);
			}
			Assert.Equal(AnimalsTree, ReadTree(target));
		}

		[Theory]
		// a master name shorter than Category
		[InlineData("ID=\"1\" Name=\"Connector\"", "ID=\"1\" Name=\"Line\"")]
		// a shape with no master
		[InlineData("<Shapes>", "<Shapes><Shape Name=\"Sheet.11\"><Text>Ontology</Text></Shape>")]
		// a connector with an end not glued
		[InlineData("<Shapes>", "<Shapes><Shape Name=\"Connector.11\" Master=\"1\"><XForm1D>" +
			"<BeginX F=\"PAR(PNT(Category.6!Connections.X1,Category.6!Connections.Y1))\"/><EndX F=\"5 in\"/></XForm1D></Shape>")]
		// a connector from Dog back to its parent Mammal
		[InlineData("<Shapes>", "<Shapes><Shape Name=\"Connector.11\" Master=\"1\"><XForm1D>" +
			"<BeginX F=\"PAR(PNT(Category.3!Connections.X1,Category.3!Connections.Y1))\"/>" +
			"<EndX F=\"PAR(PNT(Category.2!Connections.X1,Category.2!Connections.Y1))\"/></XForm1D></Shape>")]
		public void ConvertPassesOverWhatAddsNoBranch(string oldText, string newText)
		{
			Assert.Equal(AnimalsTree, ConvertEdited(oldText, newText));
		}

		[Fact]
		public void ChildrenFollowTheCategoryNotItsText()
		{
			// Only the node's Text changes; Tree stays under that node, so children follow the
			// shape, not its text.
			Assert.Equal(AnimalsTree.Replace("\"Plant\"", "\"Mammal\""), ConvertEdited("<Text>Plant</Text>", "<Text>Mammal</Text>"));
		}

		[Fact]
		public void ConvertWithNoSourceShowsTheErrorAndWritesNothing()
		{
			string target = NewPath(".xml");
			using (Form1 form = OpenWindow())
			{
				Convert(form, "", target);
				Assert.StartsWith("EXCEPTION: ", form.Controls["Status"].Text);
				Assert.True(form.Visible);
			}
			Assert.False(File.Exists(target));
		}

		[Fact]
		public void SecondConversionInOneWindowWritesTheSameFile()
		{
			string first = NewPath(".xml"), second = NewPath(".xml");
			using (Form1 form = OpenWindow())
			{
				Convert(form, Sample, first);
				Convert(form, Sample, second);
			}
			// Equal files show that nothing left from the first run alters the second.
			Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
		}

		[Fact]
		public void ExitEndsTheProgram()
		{
			Form1 form = new Form1();
			form.Shown += (sender, e) => ((Button) form.Controls["bExit"]).PerformClick();
			// Run returns once the form closes, and a main form is disposed by then.
			Application.Run(form);
			Assert.True(form.IsDisposed);
		}
	}
}
