namespace KineticaRT.Controls
{
	using System.Collections;
	using System.ComponentModel;

	public partial class Explorer
	{
		// ---------------------------------
		// ExtendedTreeNode: children
		// ---------------------------------

		partial class ExtNode
		{
			/// <summary>
			/// Adds one level of child nodes for the object: a dictionary's entries by key, another
			/// collection's elements by type, or an object's properties by name. A property that
			/// holds a string or a value type gets no node, since the grid shows it.
			/// </summary>
			public void AddChildren()
			{
				if( objObject == null )
					return;

				if( isDictionary )
				{
					foreach( DictionaryEntry entry in (IDictionary) objObject )
					{
						if( entry.Value != null )
							Nodes.Add( new ExtNode( entry.Key.ToString(), entry.Value ) );
					}
				}
				else if( isCollection )
				{
					foreach( object element in (IEnumerable) objObject )
					{
						if( element != null )
							Nodes.Add( new ExtNode( element.GetType().ToString(), element ) );
					}
				}
				else
				{
					foreach( PropertyDescriptor property in TypeDescriptor.GetProperties( objObject ) )
					{
						object value = property.GetValue( objObject );
						if( value != null && !(value is string) && !value.GetType().IsValueType )
							Nodes.Add( new ExtNode( property.Name, value ) );
					}
				}
			}
		}
	}
}
