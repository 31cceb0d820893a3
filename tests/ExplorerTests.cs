/*
 * Tests for the Explorer that drive its tree view as a user would and check the results through
 * the tree's nodes, the property grid and the runtime objects. Each test builds a fresh form,
 * explorer and object graph in the constructor, and Dispose frees the form afterwards. The Tree,
 * Grid, Root and Motors helpers find the parts each test needs, and Handlers counts the
 * subscribers to a runtime object's PropertyChanged event, which shows whether the Explorer has
 * hooked or released that object. Reflection raises protected mouse and popup events, so no real
 * input or visible menu is needed.
 */
namespace KineticaRT.Controls.Tests
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using Xunit;

	//-----------------------------------------------------------------

	/// <summary>
	/// Each test hosts the Explorer as the example does: docked in a shown form, exploring two
	/// runtime objects and a colour.
	/// </summary>
	public class ExplorerTests: IDisposable
	{
		readonly Form              form     = new Form();
		readonly Explorer          explorer = new Explorer();
		/// <summary>
		/// The first motor is kept in a field so tests can count its PropertyChanged subscribers.
		/// </summary>
		readonly KineticaRT.Object motor    = new KineticaRT.Object();
		readonly Hashtable         root     = new Hashtable();

		public ExplorerTests()
		{
			root["Motors"] = new ArrayList { motor, new KineticaRT.Object() };
			root["Colour"] = Color.Red;
			explorer.Dock = DockStyle.Fill;
			form.Controls.Add( explorer );
			form.Show();
			explorer.RootObject = root;
		}

		public void Dispose()
		{
			form.Dispose();
		}

		/// <summary>
		/// The explorer is expected to hold exactly one TreeView and one PropertyGrid; Single
		/// throws if either is missing or doubled.
		/// </summary>
		TreeView     Tree   { get{ return explorer.Controls.OfType<TreeView>().Single(); } }
		PropertyGrid Grid   { get{ return explorer.Controls.OfType<PropertyGrid>().Single(); } }
		TreeNode     Root   { get{ return Tree.Nodes[0]; } }
		/// <summary>
		/// Index 1 works because the children are sorted: "Colour" comes before "Motors".
		/// </summary>
		TreeNode     Motors { get{ return Root.Nodes[1]; } }

		/// <summary>
		/// A field-like event is stored in a private field of the same name, so reflection reads
		/// the delegate; null means no subscribers, otherwise its invocation list gives the count.
		/// </summary>
		static int Handlers( KineticaRT.Object kobject )
		{
			FieldInfo field = typeof(KineticaRT.Object).GetField( "PropertyChanged", BindingFlags.NonPublic | BindingFlags.Instance );
			Delegate handler = (Delegate) field.GetValue( kobject );
			return handler == null ? 0 : handler.GetInvocationList().Length;
		}

		// ---------------------------------
		// One test a job
		// ---------------------------------

		[Fact]
		public void ShowsTheObjectGraphSorted()
		{
			Assert.Equal( "System.Collections.Hashtable", Root.Text );
			Assert.Equal( new[] { "Colour", "Motors" }, Root.Nodes.Cast<TreeNode>().Select( n => n.Text ) );
			Assert.Equal( Color.PaleTurquoise, Root.Nodes[0].BackColor );
			Assert.Equal( Color.PeachPuff, Motors.BackColor );

			// Setting the same root again must keep the existing root node rather than rebuild the
			// tree.
			TreeNode before = Root;
			explorer.RootObject = root;
			Assert.Same( before, Root );

			Root.Expand();
			Motors.Expand();
			// With both levels expanded the motor has a handler, so replacing the root must
			// release it.
			explorer.RootObject = new ArrayList { motor };
			Assert.Equal( 0, Handlers( motor ) );
			Assert.Equal( "System.Collections.ArrayList", Root.Text );
			Assert.Equal( "KineticaRT.Object (False)", Root.Nodes.Cast<TreeNode>().Single().Text );
		}

		[Fact]
		public void ExpandPreparesGrandchildrenAndCollapseRemovesThem()
		{
			Root.Expand();
			// Expanding Root alone already fills Motors with its two objects, one level ahead of
			// what is shown.
			Assert.Equal( 2, Motors.Nodes.Count );
			Motors.Expand();
			Motors.Collapse();
			Motors.Expand();
			// Collapsing and expanding again must not leave a second subscription on the motor.
			Assert.Equal( 1, Handlers( motor ) );

			// Collapsing the root removes the grandchildren and releases their handlers, and
			// expanding it again rebuilds them.
			Root.Collapse();
			Assert.Empty( Motors.Nodes );
			Assert.Equal( 0, Handlers( motor ) );
			Root.Expand();
			Assert.Equal( 2, Motors.Nodes.Count );
		}

		[Fact]
		public void SelectionShowsTheObjectInAGridFillingTheRest()
		{
			Tree.SelectedNode = Motors;
			Assert.True( Grid.Visible );
			Assert.Same( root["Motors"], Grid.SelectedObject );
			// The grid sits to the right of the tree, fills the remaining width and matches the
			// tree's height.
			Assert.Equal( new Rectangle( Tree.Width, 0, explorer.ClientSize.Width - Tree.Width, Tree.Height ), Grid.Bounds );

			explorer.Dock = DockStyle.None;
			explorer.Size = new Size( 700, 500 );
			// After undocking and resizing, the grid follows the new client size.
			Assert.Equal( new Size( explorer.ClientSize.Width - Tree.Width, explorer.ClientSize.Height ), Grid.Size );
		}

		[Fact]
		public void ATypesOwnEditorDropsItsControlInPlaceOfTheGrid()
		{
			// The Colour node holds a Color, whose type has its own editor, so a third control
			// takes the grid's place.
			Tree.SelectedNode = Root.Nodes[0];
			Assert.False( Grid.Visible );
			Assert.Equal( 3, explorer.Controls.Count );
			Assert.Equal( new Rectangle( Tree.Width, 0, explorer.ClientSize.Width - Tree.Width, explorer.ClientSize.Height ),
			              explorer.Controls[2].Bounds );

			// Moving to a node without such an editor removes that control and shows the grid
			// again.
			Tree.SelectedNode = Motors;
			Assert.Equal( 2, explorer.Controls.Count );
			Assert.True( Grid.Visible );
		}

		[Fact]
		public void TheContextMenuConnectsAndDisconnectsARuntimeObject()
		{
			Root.Expand();
			Motors.Expand();
			TreeNode node = Motors.Nodes[0];
			Menu.MenuItemCollection items = Tree.ContextMenu.MenuItems;

			RightClick( node );
			Assert.Same( node, Tree.SelectedNode );
			KineticaRT.Object kobject = (KineticaRT.Object) Grid.SelectedObject;
			Popup();
			// Items 0 and 1 act on a runtime object: item 0 connects it and item 1 disconnects it.
			Assert.True( items[0].Visible && items[1].Visible );
			items[0].PerformClick();
			Assert.True( kobject.Connected );
			items[1].PerformClick();
			Assert.False( kobject.Connected );

			RightClick( Root.Nodes[0] );
			Popup();
			// On a node that is not a runtime object, both items are hidden.
			Assert.False( items[0].Visible || items[1].Visible );
		}

		[Fact]
		public void ALabelFollowsItsObjectWhileItsParentIsExpanded()
		{
			Root.Expand();
			Motors.Expand();
			TreeNode node = Motors.Nodes[0];
			Assert.Equal( "KineticaRT.Object (False)", node.Text );

			foreach( KineticaRT.Object kobject in (ArrayList) root["Motors"] )
				kobject.Connect();
			Assert.Equal( "KineticaRT.Object (True)", node.Text );

			// Once Motors is collapsed its labels stop following, so the text keeps its last
			// value, True.
			Motors.Collapse();
			foreach( KineticaRT.Object kobject in (ArrayList) root["Motors"] )
				kobject.Disconnect();
			Assert.Equal( "KineticaRT.Object (True)", node.Text );
		}

		[Fact]
		public void DisposeLeavesNoHandlerOnARuntimeObject()
		{
			Root.Expand();
			Motors.Expand();
			Assert.Equal( 1, Handlers( motor ) );

			explorer.Dispose();
			Assert.Equal( 0, Handlers( motor ) );
		}

		[Fact]
		public void TheToolboxBitmapIsFound()
		{
			Image image = new ToolboxBitmapAttribute( typeof(Explorer) ).GetImage( typeof(Explorer) );
			Assert.Equal( new Size( 16, 16 ), image.Size );
		}

		// ---------------------------------
		// The rules the jobs rest on
		// ---------------------------------

		public class Holder
		{
			/// <summary>
			/// Each getter returns a new instance, so the tests can only check node texts and not
			/// object identity.
			/// </summary>
			public ArrayList List    { get{ return new ArrayList { null, "text" }; } }
			public Hashtable Table   { get{ return new Hashtable { { "None", null }, { "Some", 1 } }; } }
			public string    Name    { get{ return "name"; } }
			public int       Number  { get{ return 1; } }
			public object    Nothing { get{ return null; } }
		}

		[Fact]
		public void PropertiesStringsValueTypesAndNullsGetNoNode()
		{
			explorer.RootObject = new Holder();
			Assert.Equal( new[] { "List", "Table" }, Root.Nodes.Cast<TreeNode>().Select( n => n.Text ) );

			Root.Expand();
			// The collection's null element is skipped, but its string element still gets a node,
			// named by its type.
			Assert.Equal( new[] { "System.String" }, Root.Nodes[0].Nodes.Cast<TreeNode>().Select( n => n.Text ) );
			// The entry "None" holds null and gets no node.
			Assert.Equal( new[] { "Some" }, Root.Nodes[1].Nodes.Cast<TreeNode>().Select( n => n.Text ) );
		}

		[Editor( typeof(DialogEditor), typeof(UITypeEditor) )]
		public class Setting
		{
		}

		public class DialogEditor: UITypeEditor
		{
			/// <summary>
			/// Static fields record what the editor saw, so the test can read them after the
			/// Explorer has called EditValue.
			/// </summary>
			public static object Context, Other;
			public static Form   Owner;

			public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
			{
				Context = context.Instance;
				Other   = provider.GetService( typeof(IServiceProvider) );
				IWindowsFormsEditorService service =
					(IWindowsFormsEditorService) provider.GetService( typeof(IWindowsFormsEditorService) );
				using( Form dialog = new Form() )
				{
					// The dialog closes itself as soon as it is shown, so ShowDialog returns
					// without input, and its owner is recorded first.
					dialog.Shown += delegate { Owner = dialog.Owner; dialog.Close(); };
					service.ShowDialog( dialog );
				}
				return "edited";
			}
		}

		[Fact]
		public void AnEditorsDialogIsOwnedAndItsResultReplacesTheObject()
		{
			explorer.RootObject = new ArrayList { new Setting() };
			TreeNode node = Root.Nodes[0];
			Tree.SelectedNode = node;
			Assert.Same( explorer, DialogEditor.Context );
			Assert.Null( DialogEditor.Other );
			Assert.Same( form, DialogEditor.Owner );

			// Selecting another node and then this one again shows whether the editor's "edited"
			// result has replaced the Setting.
			Tree.SelectedNode = Root;
			Tree.SelectedNode = node;
			Assert.Equal( "edited", Grid.SelectedObject );
		}

		// ---------------------------------
		// Driving the tree as a user does
		// ---------------------------------

		void RightClick( TreeNode node )
		{
			// The click lands at the centre of the node's bounds, so the tree finds that node
			// under the mouse.
			Point centre = node.Bounds.Location + new Size( node.Bounds.Width / 2, node.Bounds.Height / 2 );
			typeof(Control).GetMethod( "OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance )
				.Invoke( Tree, new object[] { new MouseEventArgs( MouseButtons.Right, 1, centre.X, centre.Y, 0 ) } );
		}

		void Popup()
		{
			// OnPopup is protected, so reflection raises the menu's Popup handlers without opening
			// the menu.
			typeof(ContextMenu).GetMethod( "OnPopup", BindingFlags.NonPublic | BindingFlags.Instance )
				.Invoke( Tree.ContextMenu, new object[] { EventArgs.Empty } );
		}
	}
}
