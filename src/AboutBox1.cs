using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WpfApplication1
{
	/// <summary>
	/// The About box that the tray menu opens.
	/// </summary>
	public class AboutBox1 : Form
	{
		private Label ProductLabel;
		private Label VersionLabel;
		private Label DescriptionLabel;
		private Button OkButton;

		public AboutBox1()
		{
			// Read from this program's own assembly: Application.ProductName names whatever
			// program is the entry assembly.
			Assembly assembly = Assembly.GetExecutingAssembly();
			string product = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;

			this.ProductLabel = new Label { Text = product, Location = new Point(12, 12), AutoSize = true };
			this.VersionLabel = new Label { Text = "Version " + assembly.GetName().Version, Location = new Point(12, 36), AutoSize = true };
			this.DescriptionLabel = new Label
			{
				Text = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description,
				Location = new Point(12, 60),
				AutoSize = true
			};
			this.OkButton = new Button { Text = "OK", Location = new Point(197, 90) };
			// The box is opened with Show(), not as a dialog, so OK closes it itself.
			this.OkButton.Click += (sender, e) => this.Close();

			this.Text = "About " + product;
			this.ClientSize = new Size(284, 125);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.AcceptButton = this.OkButton;
			this.Controls.AddRange(new Control[] { this.ProductLabel, this.VersionLabel, this.DescriptionLabel, this.OkButton });
		}
	}
}
