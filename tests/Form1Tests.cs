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

		[Fact]
		public void ConvertWritesTheTreeOfTheSample()
		{
			string target = NewPath(".xml");
			using (Form1 form = OpenWindow())
			{
				Convert(form, Sample, target);
				Assert.Equal("Quit Visio.", form.Controls["Status"].Text);
			}
			Assert.Equal(AnimalsTree, ReadTree(target));
		}

		[Fact]
		public void ConvertTakesAMasterNameShorterThanCategory()
		{
			string source = NewPath(".vsd"), target = NewPath(".xml");
			File.WriteAllText(source, File.ReadAllText(Sample).Replace("ID=\"1\" Name=\"Connector\"", "ID=\"1\" Name=\"Line\""));
			using (Form1 form = OpenWindow())
			{
				Convert(form, source, target);
			}
			Assert.Equal(AnimalsTree, ReadTree(target));
		}

		[Fact]
		public void ConvertWithNoSourceWritesNothingAndTheWindowGoesOn()
		{
			string target = NewPath(".xml");
			using (Form1 form = OpenWindow())
			{
				Convert(form, "", target);
				Assert.Equal("Loaded Visio application ...", form.Controls["Status"].Text);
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
			Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
		}

		[Fact]
		public void ExitEndsTheProgram()
		{
			Form1 form = new Form1();
			form.Shown += (sender, e) => ((Button) form.Controls["bExit"]).PerformClick();
			Application.Run(form);
			Assert.True(form.IsDisposed);
		}
	}
}
