namespace Example
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using KineticaRT.Controls;

	//-----------------------------------------------------------------

	/// <summary>
	/// A host of the Explorer: a form with the control docked to fill it, exploring two runtime
	/// objects and a colour, which carries its own editor.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Hashtable root = new Hashtable();
			root["Motors"] = new ArrayList( new object[] { new KineticaRT.Object(), new KineticaRT.Object() } );
			root["Colour"] = Color.Red;

			Explorer explorer = new Explorer();
			explorer.Dock = DockStyle.Fill;
			explorer.RootObject = root;

			Form form = new Form();
			form.Text = "Explorer";
			form.Controls.Add( explorer );
			Application.Run( form );
		}
	}
}
