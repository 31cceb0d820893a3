namespace KineticaRT.Controls
{
	using System;
    using System.Drawing;
	using System.Drawing.Design;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

    //-----------------------------------------------------------------

    [ToolboxBitmap(typeof(Explorer))]
	public partial class Explorer: UserControl, IWindowsFormsEditorService, ITypeDescriptorContext, IServiceProvider
	{

	    // ---------------------------------
		// Attributes
        // ---------------------------------
		private TreeView    treeView;
		private object      rootObject;
        private PropertyGrid propertyGrid;
		private System.ComponentModel.Container components = null;

		// ---------------------------------
		// Construction
		// ---------------------------------

		public Explorer()
		{
            InitializeComponent();
            
            treeView.AfterSelect       += new TreeViewEventHandler( OnTreeAfterSelect );
            treeView.BeforeExpand      += new TreeViewCancelEventHandler(this.OnTreeBeforeExpand);
            treeView.AfterCollapse     += new TreeViewEventHandler( OnTreeAfterCollapse );
            treeView.MouseDown         += new MouseEventHandler( OnTreeMouseDown );

            treeView.ContextMenu = new ContextMenu( new MenuItem[]
            {  
               new MenuItem( "&Connect",     new EventHandler(OnMenuConnect) ),
               new MenuItem( "&Disconnect",  new EventHandler(OnMenuDisconnect) ),
            });
            this.treeView.ContextMenu.Popup += new EventHandler( OnMenuPopup );
        }


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Collapsing before disposal lets OnTreeAfterCollapse unhook the nodes'
				// PropertyChanged handlers from runtime objects before the control goes away.
				treeView.CollapseAll();
			    if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


        // -----------------------------------
        // Designer Interface
        // -----------------------------------
        private void InitializeComponent()
        {
            this.treeView = new System.Windows.Forms.TreeView();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeView.ImageIndex = -1;
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = -1;
            this.treeView.Size = new System.Drawing.Size(200, 272);
            this.treeView.Sorted = true;
            this.treeView.TabIndex = 1;
            // 
            // propertyGrid
            // 
            this.propertyGrid.CommandsVisibleIfAvailable = true;
            this.propertyGrid.LargeButtons = false;
            this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid.Location = new System.Drawing.Point(200, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.TabIndex = 2;
            this.propertyGrid.Text = "propertyGrid1";
            this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
            this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
            this.propertyGrid.Visible = false;
            // 
            // Explorer
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.propertyGrid,
                                                                          this.treeView});
            this.Name = "Explorer";
            this.Size = new System.Drawing.Size(448, 272);
            this.ResumeLayout(false);

        }


		// ---------------------------------
		// Operation
		// ---------------------------------

		[Description("Gets or sets the object that is at the root of the Explorer")]
		public object RootObject
		{
			set
			{
				// Setting the same reference again does nothing. A different value rebuilds the
				// whole tree, and it must not be null because GetType is called on it.
				if( rootObject != value )
				{
					rootObject = value;
                    // Collapsing first lets OnTreeAfterCollapse unhook the old nodes'
                    // PropertyChanged handlers from runtime objects.
                    treeView.CollapseAll();
                    // Remove all the tree nodes
                    while( treeView.Nodes.Count > 0 )
                        treeView.Nodes.RemoveAt( 0 );

                    // Add new root node
				    ExtNode rootNode = new ExtNode( rootObject.GetType().ToString(), rootObject );
				    treeView.Nodes.Add( rootNode );
                    // The root node is never passed to Connect, so its label does not follow
                    // property changes.
                    rootNode.AddChildren();
                }
			}

			get
			{
   				return rootObject;
			}
		}
		
		
		// --------------------------------------------------
		// Event Handlers
		// --------------------------------------------------
		void OnTreeAfterSelect( Object Sender, TreeViewEventArgs e )
		{
		    // Handle custom editors differently
            ExtNode node = (ExtNode)e.Node;
		    object Object = node.Object;

            // Remove any components that we may have added from drop down or dialog editors
		    if( Controls.Count > 2 )		// first two is the propertyGrid and TreeView
		    {
		        // The break is required. Removing from Controls while enumerating it would
		        // invalidate the enumerator. Only one extra control, the one added by
		        // DropDownControl, is expected.
		        foreach( Control control in Controls )
		        {
		            if( control != treeView && control != propertyGrid )
		            {
		                Controls.Remove(control);
                        break;
		            }
		        }
		    }
		   
            // Try custom editor
		    if( node.SpecialEditor )
		    {
		        AttributeCollection attributes = TypeDescriptor.GetAttributes( Object );
		        EditorAttribute editorAttribute;
		        Type editorType;
		        UITypeEditor editor;

                editorAttribute = (EditorAttribute) attributes[ typeof(EditorAttribute) ];
		        if( editorAttribute != null )
		        {
		            editorType = Type.GetType( editorAttribute.EditorTypeName );
		            editor = (UITypeEditor) Activator.CreateInstance( editorType );
		            this.propertyGrid.Visible = false;

		            // This should bring up the specialized editor (or not, depending on EditorStyle )
		            node.Object = editor.EditValue(this, this, Object);
		            return;
		        }
		        else
                {
                    // Editor failed, don't try again
                    node.SpecialEditor = false;
		        }
		    }

            // Show in property grid
		    this.propertyGrid.Location = new System.Drawing.Point(treeView.Width,0);
		    // The grid starts hidden with no size of its own, so it is laid out each time it is
		    // shown.
		    this.propertyGrid.Size = new System.Drawing.Size( this.ClientRectangle.Width - treeView.Width, treeView.Height );
		    this.propertyGrid.Visible = true;
		    this.propertyGrid.SelectedObject = Object;

		    return;
		}
    	
		void OnTreeBeforeExpand( Object Sender, TreeViewCancelEventArgs e )
		{
		    // Only the children of the expanding node are prepared here: the node itself was
		    // prepared when its own parent expanded, or when RootObject was set for the root. So
		    // the children gain their own children one level ahead of what is shown.
		    foreach( ExtNode node in e.Node.Nodes )
		    {
		        node.Connect();
		        node.AddChildren();
            }
		}

		void OnTreeAfterCollapse( Object Sender, TreeViewEventArgs e )
		{
		    // This undoes OnTreeBeforeExpand for the same children. The collapsed node keeps its
		    // own children so it can be expanded again. Connect and Disconnect must stay paired,
		    // or a handler is added twice and the label is refreshed twice per change.
		    foreach( ExtNode node in e.Node.Nodes )
		    {
		        node.Disconnect();
		        node.RemoveChildren();
		    }
        }
    	
        /// <summary>
        /// A right click does not move the tree's selection by itself. Selecting the node under the
        /// pointer makes the context menu act on that node.
        /// </summary>
        void OnTreeMouseDown( object sender, MouseEventArgs e)
        {
            // manually determine where the click occured so we can select
            // the node that would otherwise be not selected because it was
            // outside of the text portion of the node.
            Point pt = new Point(e.X, e.Y);

            for( TreeNode node = treeView.TopNode; node != null; node = node.NextVisibleNode )
            {
                if( node.Bounds.Contains(pt) )
                {
                    treeView.SelectedNode = node;
                    return;
                }
            }
        }
    	
        void OnMenuPopup( object sender, EventArgs e )
        {
            ExtNode node = this.treeView.SelectedNode as ExtNode;
            if( node != null  &&  node.Object is KineticaRT.Object )
            {
                // Indexes 0 and 1 follow the order of the items built in the constructor.
                this.treeView.ContextMenu.MenuItems[0].Visible = true;
                this.treeView.ContextMenu.MenuItems[1].Visible = true;
            }
            else
            {
                this.treeView.ContextMenu.MenuItems[0].Visible = false;
                this.treeView.ContextMenu.MenuItems[1].Visible = false;
            }
        }

        void OnMenuConnect( object sender, EventArgs e )
        {
            ExtNode node = this.treeView.SelectedNode as ExtNode;
            if( node != null  &&  node.Object is KineticaRT.Object )
            {
                KineticaRT.Object kobject = (KineticaRT.Object) node.Object;
                kobject.Connect();
            }
        }

        void OnMenuDisconnect( object sender, EventArgs e )
        {
            ExtNode node = this.treeView.SelectedNode as ExtNode;
            if( node != null  &&  node.Object is KineticaRT.Object )
            {
                KineticaRT.Object kobject = (KineticaRT.Object) node.Object;
                kobject.Disconnect();
            }
        }
        
		protected override void OnResize( EventArgs e )
		{
            if( this.propertyGrid.Visible )
            {
			    this.propertyGrid.Height = ClientRectangle.Height;
			    this.propertyGrid.Width  = ClientRectangle.Width - treeView.Width;
            }
            if( this.Controls.Count > 2 ) // first two are propertyGrid and treeView
            {
			    // Index 2 is the control added by DropDownControl, after the grid and tree added
			    // in InitializeComponent.
			    this.Controls[2].Height = ClientRectangle.Height;
			    this.Controls[2].Width  = ClientRectangle.Width - treeView.Width;
            }

            base.OnResize (e);
        }



        // --------------------------------
        // IWindowsFormsEditorService
        // --------------------------------
        public object Instance
        {
            // The context reports this control as the instance, not the object being edited.
            get{ return this; }
        }

        public PropertyDescriptor PropertyDescriptor
        {
            // No property is being edited, so editors that read this get null.
            get{ return null; }
        }

        public void OnComponentChanged()
        { }
        
        public bool OnComponentChanging()
        {
            return true; 
        }
        
        public object GetService( Type serviceType )
        {
            // This seems to allow us to pass any type to IServiceProvider, 
            // so we should only respond to those types that are appropriate.
            // Namely the IWindowsFormsEditorService.
            if( serviceType == typeof( IWindowsFormsEditorService ) )
                return this;

            // The editor will then create an instance of the stand-alone form
            // if it needs to, or it may need to display a drop-down control.
            return null;
        }
        
        public void CloseDropDown()
        {}

        /// <summary>
        /// This returns at once instead of blocking. The control stays in place of the grid until
        /// the next selection removes it, because CloseDropDown does nothing.
        /// </summary>
        public void DropDownControl( Control control )
        {
            this.Controls.Add( control );
            // An editor's control may come docked (Mono's ColorEditor fills), which would lay it
            // under the tree. It is placed and sized here instead.
            control.Dock = DockStyle.None;
            control.Location = new System.Drawing.Point( this.treeView.Width, 0 );
            OnResize( EventArgs.Empty );
        }
        
        public DialogResult ShowDialog( Form form )
        {
            // Passing this makes the control the dialog's owner.
            return form.ShowDialog(this);
        }

        IContainer ITypeDescriptorContext.Container
        {
            get { return this.Container; }
        }


        // ---------------------------------
		// ExtendedTreeNode
        // ---------------------------------

		partial class ExtNode: TreeNode
		{
		    private object                     objObject;			// The object on which we are notating
		    private bool                       isCollection;		// Whether the object implements ICollection
		    private bool                       isDictionary;		// Whether the object implements IDictionary
		    private bool                       isSpecialEditor;		// Whether the object wants a special editor displayed
		    private PropertyDescriptor         defaultProperty;		// This object's Default Property
		    private string                     objectName;			// The display name of the object
		    private PropertyChangedEventHandler propertyHandler;	// The method to handle property changes
		    private string                     propertyValue;		// The last known value of the default property 


			public ExtNode( string name, object Object )
			{
			    objObject       = Object;
			    // This is cleared in OnTreeAfterSelect when the object has no EditorAttribute.
			    isSpecialEditor = true; // always try the custom editor the first time

				if( objObject != null &&
				    ( objObject is ICollection || objObject.GetType().GetInterface("ICollection") != null ) )
				{
				    isCollection  = true;
				    this.BackColor = System.Drawing.Color.PeachPuff;
					
					// The dictionary check is only reached for collections, so a non-collection is
					// never marked as a dictionary.
					if( objObject  != null && objObject is IDictionary || 
					    objObject.GetType().GetInterface("IDictionary") != null )
					    isDictionary = true;
					else
					    isDictionary = false;

				}
				else
				{
				    isCollection  = false;
				    isDictionary    = false;
				    this.BackColor = System.Drawing.Color.PaleTurquoise;
				}

			    objectName      = name;
			    defaultProperty = TypeDescriptor.GetDefaultProperty( objObject );
			    
                this.Text = objectName;

                // If we don't have a default property, we don't most likely don't
                // have a Kinetica object.  In that case we don't have to listen
                // to property changes.
			    if( defaultProperty != null )
			    {
			        SetText();
			        // The handler exists only when there is a default property. Connect and
			        // Disconnect check the same condition, so a null handler is never attached.
			        propertyHandler = new PropertyChangedEventHandler( OnPropertyChanged );
			    }
			    
			}
			
			
			public object Object
			{
				get{ return objObject; }
				set{ objObject = value; }
			}
			
            public bool IsCollection
            {
                get{ return isCollection;}
            }

            public bool SpecialEditor
            {
                get{ return isSpecialEditor; }
                set{ isSpecialEditor = value; }
            }


            public void RemoveChildren()
            {
                // This method is called when the node is collapsed.
                // We want to remove any child nodes which may have
                // changed and would need to be re-examined.
                if( IsExpanded )
                    Collapse();

                while( Nodes.Count > 0 )
                    Nodes.RemoveAt( 0 );
            }

            public void Connect()
            {
                // Only KineticaRT.Object instances raise the change events listened to here.
                if( defaultProperty != null &&  objObject is KineticaRT.Object )
                {
                    ((KineticaRT.Object)objObject).PropertyChanged += propertyHandler;
                }
            }

            public void Disconnect()
            {
                if( defaultProperty != null  &&  objObject is KineticaRT.Object )
                {
                    ((KineticaRT.Object)objObject).PropertyChanged -= propertyHandler;
                }
            }
            

            void OnPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
            {
                SetText();
            }
            

            void SetText()
            {
                // Assuming we are a Component with a Kinetica object,
                // we will use the visible property as the TreeNode text.
                string text = objObject.ToString();

                // If the text hasn't changed, don't fiddle with it
                if( text != propertyValue )
                {
                    // propertyValue starts as null, so the first call always sets the text.
                    propertyValue = text;
                    base.Text = objectName + " (" + propertyValue + ")";
                }
            }
        }
    }
}
