/*
 * Checks that the tray icon resource loads at 32 by 32 and that the About box shows product,
 * version and description, then is disposed once OK is clicked.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WpfApplication1
{
	public class LidLockerTests
	{
		[Fact]
		public void TrayIconResourceLoads()
		{
			// The MainWindow constructor puts this icon on the tray icon.
			System.Drawing.Icon icon = Properties.Resources.Main;

			Assert.Equal(new System.Drawing.Size(32, 32), icon.Size);
		}

		[Fact]
		public void AboutBoxShowsNameAndVersionAndOkClosesIt()
		{
			// As AboutMenuItem_Click opens it.
			AboutBox1 ab1 = new AboutBox1();
			ab1.Show();
			string[] texts = ab1.Controls.Cast<Control>().Select(c => c.Text).ToArray();
			string version = typeof(AboutBox1).Assembly.GetName().Version.ToString();

			Assert.Equal("About LidLocker", ab1.Text);
			Assert.Contains("LidLocker", texts);
			// The version label prefixes "Version ", so a substring match is needed.
			Assert.Contains(texts, t => t.Contains(version));
			Assert.Contains("Lock your laptop on lid close.", texts);

			// A form opened with Show(), not as a dialog, is disposed on Close, which makes
			// IsDisposed true.
			ab1.Controls.OfType<Button>().Single().PerformClick();
			Assert.True(ab1.IsDisposed);
		}
	}
}
