namespace KineticaRT
{
	using System.ComponentModel;

	//-----------------------------------------------------------------

	/// <summary>
	/// The base class of the runtime's objects. The Explorer labels a node of one by its default
	/// property, through ToString, and refreshes that label on PropertyChanged.
	/// </summary>
	[DefaultProperty("Connected")]
	public class Object: Component
	{
		// ---------------------------------
		// Attributes
		// ---------------------------------
		private bool connected;

		public event PropertyChangedEventHandler PropertyChanged;


		// ---------------------------------
		// Operation
		// ---------------------------------

		public bool Connected
		{
			get{ return connected; }
		}

		public void Connect()
		{
			SetConnected( true );
		}

		public void Disconnect()
		{
			SetConnected( false );
		}

		/// <summary>
		/// The text of the default property's value, looked up on the actual type so that a
		/// subclass naming another default property is labelled by that one.
		/// </summary>
		public override string ToString()
		{
			return TypeDescriptor.GetDefaultProperty( this ).GetValue( this ).ToString();
		}

		void SetConnected( bool value )
		{
			connected = value;
			if( PropertyChanged != null )
				PropertyChanged( this, new PropertyChangedEventArgs( "Connected" ) );
		}
	}
}
