// Stand-in for the maker's plug-in UI program, which hosts its web configurator (outside program, can't be had): not
// that program. The plug-ins start it as
//   PluginUi run "<address>" "<application>" "<Continue|>" "<download uri>" "<data file path>" "<manufacturer>" "none" "<version>"
// In place of the configurator at <address> it asks, in an open-file dialog titled with that address, for the selection
// file that the user prepared (the plug-in's own model XML of the product). It copies that file to the data file path,
// and beside it every file next to the selection that the selection names (a product database, a DXF drawing, ...),
// and exits 1. Cancel leaves everything as it was and exits 0. The environment variable BELVILIX_PLUGIN_UI_FILE, when
// set, gives the user's answer up front, as the host's --pick does: the selection file, or "cancel".
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace PluginUi
{
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length < 6 || args[0] != "run")
			{
				Console.Error.WriteLine("usage: PluginUi run \"<address>\" \"<application>\" \"<Continue|>\" \"<download uri>\" \"<data file path>\" \"<manufacturer>\" \"none\" \"<version>\"");
				return 2;
			}
			string address = args[1], dataFilePath = args[5];
			string selection = Environment.GetEnvironmentVariable("BELVILIX_PLUGIN_UI_FILE");
			if (string.IsNullOrEmpty(selection))
				using (OpenFileDialog dialog = new OpenFileDialog { Title = address, Filter = "Selection files (*.xml)|*.xml|All files (*.*)|*.*" })
					selection = dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "cancel";
			if (selection == "cancel")
				return 0;
			selection = Path.GetFullPath(selection);
			string dataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFilePath));
			Directory.CreateDirectory(dataFolder);
			File.Copy(selection, dataFilePath, true);
			foreach (string name in NamedFiles(selection))
				File.Copy(Path.Combine(Path.GetDirectoryName(selection), name), Path.Combine(dataFolder, name), true);
			return 1;
		}

		/// <summary>The files beside the selection whose names an attribute or a text of the selection holds.</summary>
		private static string[] NamedFiles(string selection)
		{
			XDocument xml = XDocument.Load(selection);
			string folder = Path.GetDirectoryName(selection);
			return xml.Descendants().SelectMany(e => e.Attributes().Select(a => a.Value).Concat(e.HasElements ? new string[0] : new[] { e.Value }))
				.Select(value => value.Trim().Replace('\\', '/'))
				.Where(value => value.Length > 0 && value.IndexOfAny(Path.GetInvalidPathChars()) < 0)
				.Select(Path.GetFileName)
				.Where(name => name.Length > 0 && File.Exists(Path.Combine(folder, name)) && !string.Equals(Path.Combine(folder, name), selection, StringComparison.OrdinalIgnoreCase))
				.Distinct().ToArray();
		}
	}
}
