using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Text;

namespace OntConv
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.OpenFileDialog openFD;
		private System.Windows.Forms.TextBox tbSource;
		private System.Windows.Forms.Button bSource;
		private System.Windows.Forms.Button bTarget;
		private System.Windows.Forms.TextBox tbTarget;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button bConvert;
		private System.Windows.Forms.Button bExit;
		private System.Windows.Forms.StatusBar Status;
		private System.Windows.Forms.SaveFileDialog saveFD;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary> ArrayLists for the from and to lists </summary>
		private ArrayList alFrom = new ArrayList();
		private ArrayList alTo = new ArrayList();

		/// <summary> Hashtable for Key:Category ID Value:Category Name</summary>
		private Hashtable ht = new Hashtable();

		/// <summary> var for the overall XmlDocument </summary>
		private XmlDocument xmlDoc = new XmlDocument();

		/// <summary> Visio object </summary>
		private Visio.Application v;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.openFD = new System.Windows.Forms.OpenFileDialog();
			this.tbSource = new System.Windows.Forms.TextBox();
			this.bSource = new System.Windows.Forms.Button();
			this.bTarget = new System.Windows.Forms.Button();
			this.tbTarget = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.bConvert = new System.Windows.Forms.Button();
			this.bExit = new System.Windows.Forms.Button();
			this.Status = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.saveFD = new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// tbSource
			// 
			this.tbSource.Location = new System.Drawing.Point(96, 33);
			this.tbSource.Name = "tbSource";
			this.tbSource.Size = new System.Drawing.Size(280, 20);
			this.tbSource.TabIndex = 0;
			this.tbSource.Text = "";
			// 
			// bSource
			// 
			this.bSource.Location = new System.Drawing.Point(384, 32);
			this.bSource.Name = "bSource";
			this.bSource.Size = new System.Drawing.Size(24, 23);
			this.bSource.TabIndex = 1;
			this.bSource.Text = "...";
			this.bSource.Click += new System.EventHandler(this.bSource_Click);
			// 
			// bTarget
			// 
			this.bTarget.Location = new System.Drawing.Point(384, 72);
			this.bTarget.Name = "bTarget";
			this.bTarget.Size = new System.Drawing.Size(24, 23);
			this.bTarget.TabIndex = 3;
			this.bTarget.Text = "...";
			this.bTarget.Click += new System.EventHandler(this.bTarget_Click);
			// 
			// tbTarget
			// 
			this.tbTarget.Location = new System.Drawing.Point(96, 73);
			this.tbTarget.Name = "tbTarget";
			this.tbTarget.Size = new System.Drawing.Size(280, 20);
			this.tbTarget.TabIndex = 2;
			this.tbTarget.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 35);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Source (Visio):";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 75);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "Target (XML):";
			// 
			// bConvert
			// 
			this.bConvert.Location = new System.Drawing.Point(96, 112);
			this.bConvert.Name = "bConvert";
			this.bConvert.TabIndex = 6;
			this.bConvert.Text = "Convert!";
			this.bConvert.Click += new System.EventHandler(this.bConvert_Click);
			// 
			// bExit
			// 
			this.bExit.Location = new System.Drawing.Point(280, 112);
			this.bExit.Name = "bExit";
			this.bExit.TabIndex = 7;
			this.bExit.Text = "Exit";
			this.bExit.Click += new System.EventHandler(this.bExit_Click);
			// 
			// Status
			// 
			this.Status.Location = new System.Drawing.Point(0, 159);
			this.Status.Name = "Status";
			this.Status.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																					  this.statusBarPanel1});
			this.Status.Size = new System.Drawing.Size(424, 22);
			this.Status.TabIndex = 8;
			this.statusBarPanel1.Text = "statusBarPanel1";
			// 
			// saveFD
			// 
			this.saveFD.FileName = "doc1";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(424, 181);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.Status,
																		  this.bExit,
																		  this.bConvert,
																		  this.label2,
																		  this.label1,
																		  this.bTarget,
																		  this.tbTarget,
																		  this.bSource,
																		  this.tbSource});
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "OntConv - Ontology Converter (Visio -> XML)";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// Click event handler for the bExit button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Click event handler for the bSource button; to open a Visio file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bSource_Click(object sender, System.EventArgs e)
		{
			openFD.Title = "Select the Visio file to convert";
			openFD.Filter = "Visio Drawing (*.vsd)|*.vsd";
			// The dialog result is not checked; a cancel leaves the previous FileName in the text
			// box.
			openFD.ShowDialog();			
			tbSource.Text = openFD.FileName;
		}

		/// <summary>
		/// Click event handler for the bTarget button; to save an XML file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bTarget_Click(object sender, System.EventArgs e)
		{
			saveFD.Title = "Save as XML";
			saveFD.Filter = "XML Document (*.xml)|*.xml";
			saveFD.ShowDialog();
			tbTarget.Text = saveFD.FileName;
		}

		/// <summary>
		/// Click event handler for the bConvert button; load the Visio
		/// file, extract the data, convert to an XML file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bConvert_Click(object sender, System.EventArgs e)
		{
			Status.Text = "Loaded Visio application ...";
			Visio.Document doc;
			String strFrom, strTo;
			ArrayList alRoots = new ArrayList();

			try 
			{
				// Start from empty lists for each conversion
				alFrom.Clear();
				alTo.Clear();
				ht.Clear();
				// The lists, table and document are fields reused across clicks, so they are
				// emptied first or a second conversion would mix in the previous drawing.
				xmlDoc.RemoveAll();

				// Load the Visio application
				v = new Visio.Application();

				// Open the Visio document
				doc = v.Documents.Open(tbSource.Text);
				Status.Text = "Opened Visio document ...";

				/* Find the number of connections by counting the number of
				 * shapes that are NOT Category shapes; because the number of
				 * connections is equal to the number of shapes! */
				Status.Text = "Counting connections ...";
				int nCon = 0;
				// Only the active page is read; other pages of the drawing are ignored.
				foreach (Visio.Shape s in v.ActivePage.Shapes)
				{
					// A shape with no master (a text box, say) is neither a Category nor a
					// connector, and is passed over here and in the loops below.
					if (s.Master != null && !s.Master.Name.StartsWith("Category"))
					{
						nCon++;
					}
				}
				Status.Text = "Total count: " + nCon;

				// Increase the capacity of the list arrays, for efficiency
				// ~ this assumption is not predicated by any real use of Visio shapes
				alFrom.Capacity = nCon;
				alTo.Capacity = nCon;

				/* Build a hashtable of Categories by their Shape ID (Name in Visio) 
				 * Key : Shape ID (Name in Visio) 
				 * Value : Shape Text */
				Status.Text = "Building Hashtable ...";
				foreach (Visio.Shape s in v.ActivePage.Shapes)
				{
					if (s.Master != null && s.Master.Name.StartsWith("Category"))
					{
						// Add throws on a duplicate key, so every Category shape name must be
						// unique on the page.
						ht.Add(s.Name, s.Text);
					}
				}

				/* Build a string for each connection object; for starters, just print the text
				 * from each of the categories involved with the said connections */
				Status.Text = "Building connections ...";
				int iter = 0;
				foreach (Visio.Shape s in v.ActivePage.Shapes)
				{
					if (s.Master != null && !s.Master.Name.StartsWith("Category"))
					{
						// From History
						strFrom = s.Cells["BeginX"].Formula;						
						strTo = s.Cells["EndX"].Formula;
						// A connector with an end not glued to a category joins nothing; pass it over
						if (strFrom.IndexOf("Category") < 0 || strTo.IndexOf("Category") < 0)
						{
							continue;
						}
						// Add the IDs of the Categories to the Lists
						alFrom.Add(strFrom.Substring(strFrom.IndexOf("Category"), strFrom.IndexOf("!") - strFrom.IndexOf("Category")));
						alTo.Add(strTo.Substring(strTo.IndexOf("Category"), strTo.IndexOf("!") - strTo.IndexOf("Category")));
						// alFrom and alTo must stay index-aligned: entry iter in each list is the
						// two ends of the same connector, and every later step pairs them by
						// index.
						Status.Text = "Added FROM: " + ht[alFrom[iter]] + " TO: " + ht[alTo[iter]];
						iter ++;
					}
				}

				/* Find Roots:
				 * - For each From ID in the alFrom (Categories) 
				 * - check against all the To ID in alTo
				 * - if not found in alTo, it's a root! */
				Status.Text = "Looking for roots ...";
				// A root is a category that starts some connector but ends none; one that only
				// appears in alFrom is added once, guarded by Contains. Categories with no
				// connectors never become roots and are left out of the file.
				for (int i = 0; i < alFrom.Count; i++)
				{
					int count = 0;
					for (int j = 0; j < alTo.Count; j++)
					{
						if (alFrom[i].Equals(alTo[j]))
						{
							count ++;
						}
					}
					// if the count for [from_id] in the to list is 0, it's a root!
					if ((count == 0) && (!alRoots.Contains(alFrom[i])))
					{
						alRoots.Add(alFrom[i]);
						Status.Text = "Added root: " + alFrom[i];
					}
				}

				// Create the XML root node
				XmlElement xmlNew = xmlDoc.CreateElement("TREENODES");
				xmlDoc.AppendChild(xmlNew);

				// For each node in the alRoots, find alFrom such that from=root
				foreach(String strRoot in alRoots)
				{
					/* Note: The root elements are DIRECT descendents of the 
					 * XML Document route, the TREENODES element */
					XmlElement xmlCurRoot = xmlDoc.CreateElement("TreeNode");
					XmlAttribute xmlTitleRoot = xmlDoc.CreateAttribute("Text");
					XmlAttribute xmlIDRoot = xmlDoc.CreateAttribute("ID");
					xmlTitleRoot.Value = (string) ht[strRoot];
					xmlIDRoot.Value = strRoot;
					xmlCurRoot.SetAttributeNode(xmlTitleRoot);
					xmlCurRoot.SetAttributeNode(xmlIDRoot);
					// append the child to parent
					xmlNew.AppendChild(xmlCurRoot);
					// Add this to the xmlDoc
					xmlDoc.AppendChild(xmlNew);
					// Call the recursive function to generate each root node
					GenerateFromRoot(xmlCurRoot);

					// Build the XmlTextWriter
					XmlTextWriter writer = new XmlTextWriter(tbTarget.Text, System.Text.Encoding.UTF8);
					writer.Formatting = Formatting.Indented;
					writer.Indentation = 4;

					// Save the document to the file.
					xmlDoc.Save(writer);
					writer.Flush();
					writer.Close();
				}

				CleanUp();
				Status.Text = "Quit Visio.";
			} 
			catch(Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("EXCEPTION: " + ex.Message);
				Status.Text = "EXCEPTION: " + ex.Message;
				CleanUp();
			}
		}

		/// <summary>
		/// Recursive function to generate nodes from the lastRoot node so as to construct the
		/// XML nicely
		/// </summary>
		/// <param name="lastRoot"></param>
		void GenerateFromRoot(XmlElement lastRoot)
		{
			try 
			{
				/* Child Node List :
				 * find the Shape with ID (alFrom[i]) 
				 * if (this.ID == lastRoot.ID)
				 * make a node with ID alTo[i] with text = (string) ht[alTo[i]]
				 * else ignore it! */
				 
				for (int i = 0; i < alFrom.Count; i++)
				{
					// Children are matched by category ID; a connector back to this node or one of
					// its ancestors closes a cycle and is not followed.
					bool cycle = false;
					for (XmlNode n = lastRoot; n is XmlElement; n = n.ParentNode)
					{
						cycle = cycle || ((XmlElement) n).GetAttribute("ID") == (string) alTo[i];
					}
					if ((string) alFrom[i] == lastRoot.Attributes["ID"].Value && !cycle)
					{
						XmlElement xmlChild = xmlDoc.CreateElement("TreeNode");

						XmlAttribute xmlTitle = xmlDoc.CreateAttribute("Text");
						XmlAttribute xmlID = xmlDoc.CreateAttribute("ID");
						xmlTitle.Value = (string) ht[alTo[i]];
						xmlID.Value = (string) alTo[i];
						xmlChild.SetAttributeNode(xmlTitle);
						xmlChild.SetAttributeNode(xmlID);
						lastRoot.AppendChild(xmlChild);
						GenerateFromRoot(xmlChild);
					}
				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Debug.WriteLine("EXCEPTION: " + e.Message);
				// The exception does not escape, so recursion continues after a failed child and
				// the caller's CleanUp runs again later.
				CleanUp();
			}
		}

		// Clean up and exit
		void CleanUp()
		{
			// No instance when creating it failed, or when an earlier CleanUp quit it already
			if (v != null)
			{
				v.Quit();
				v = null;
			}
		}
	}
}
