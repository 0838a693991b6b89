// A plain stand-in for Visio's automation interface. Visio is a host program that cannot run
// here, so this reads a drawing saved as XML in the layout of Visio's XML drawing format:
// Masters/Master (ID, Name), the first Page's Shapes/Shape (Name, Master = a master's ID,
// child Text) and cells as elements inside the shape (e.g. XForm1D/BeginX) with the formula
// in attribute F. Only the members that Form1 calls are here.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Visio
{
	public class Application
	{
		public Documents Documents;
		public Page ActivePage;

		public Application()
		{
			Documents = new Documents(this);
		}

		public void Quit()
		{
			ActivePage = null;
		}
	}

	public class Documents
	{
		private Application app;

		public Documents(Application app)
		{
			this.app = app;
		}

		/// <summary> Reads the drawing and makes its first page the active page </summary>
		public Document Open(string fileName)
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(fileName);
			app.ActivePage = new Page(xml);
			return new Document();
		}
	}

	public class Document
	{
	}

	public class Page
	{
		public List<Shape> Shapes = new List<Shape>();

		public Page(XmlDocument xml)
		{
			Dictionary<string, Master> masters = new Dictionary<string, Master>();
			foreach (XmlElement m in xml.SelectNodes("//Masters/Master"))
			{
				masters.Add(m.GetAttribute("ID"), new Master(m.GetAttribute("Name")));
			}
			foreach (XmlElement s in xml.SelectSingleNode("//Page").SelectNodes("Shapes/Shape"))
			{
				Master master = s.HasAttribute("Master") ? masters[s.GetAttribute("Master")] : null;
				Shapes.Add(new Shape(s, master));
			}
		}
	}

	public class Master
	{
		public string Name;

		public Master(string name)
		{
			Name = name;
		}
	}

	public class Shape
	{
		public Master Master;
		public string Name;
		public string Text;
		public Cells Cells;

		public Shape(XmlElement xml, Master master)
		{
			Master = master;
			Name = xml.GetAttribute("Name");
			Text = xml["Text"] == null ? "" : xml["Text"].InnerText;
			Cells = new Cells(xml);
		}
	}

	public class Cells
	{
		private XmlElement shape;

		public Cells(XmlElement shape)
		{
			this.shape = shape;
		}

		/// <summary> The cell of that name in any section of the shape </summary>
		public Cell this[string name]
		{
			get
			{
				XmlElement cell = (XmlElement) shape.SelectSingleNode("*/" + name);
				if (cell == null)
				{
					throw new ArgumentException("No cell " + name + " in shape " + shape.GetAttribute("Name"));
				}
				return new Cell(cell.GetAttribute("F"));
			}
		}
	}

	public class Cell
	{
		public string Formula;

		public Cell(string formula)
		{
			Formula = formula;
		}
	}
}
