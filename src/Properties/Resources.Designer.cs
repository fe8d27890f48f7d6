namespace WpfApplication1.Properties
{
	/// <summary>
	/// Strongly typed access to Resources.resx.
	/// </summary>
	internal class Resources
	{
		internal static System.Resources.ResourceManager ResourceManager { get; } =
			new System.Resources.ResourceManager("WpfApplication1.Properties.Resources", typeof(Resources).Assembly);

		/// <summary>
		/// The tray icon.
		/// </summary>
		internal static System.Drawing.Icon Main
		{
			get { return (System.Drawing.Icon)ResourceManager.GetObject("Main"); }
		}
	}
}
