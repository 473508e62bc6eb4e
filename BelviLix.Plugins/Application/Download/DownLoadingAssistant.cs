using System;
using System.IO;
using System.Linq;
using System.Net;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Application.Download
{
    /// <summary>
    /// Fetches the drawings (DXF) that the units of a project name from the dimensioning software's
    /// download address into the application's temp folder. A file already there is kept; without a
    /// download address there is nothing to fetch.
    /// </summary>
    public class DownLoadingAssistant
    {
        public string DownloadUri { get; set; }
        public string DownloadPath { get; set; }
        public AhuProject Project { get; set; }

        public void RunDownload()
        {
            if (string.IsNullOrEmpty(DownloadUri) || Project == null)
                return;
            var names = Project.Ahus.SelectMany(a => new[] { a }.Concat(a.Childs)).Select(a => a.DxfFileName)
                .Where(n => !string.IsNullOrEmpty(n)).Distinct();
            using (var client = new WebClient())
            {
                foreach (var name in names)
                {
                    var relative = name.Replace('\\', Path.DirectorySeparatorChar);
                    var target = Path.Combine(DownloadPath, relative);
                    if (File.Exists(target))
                        continue;
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        client.DownloadFile(DownloadUri.TrimEnd('/') + "/" + Path.GetFileName(relative), target);
                    }
                    catch (WebException)
                    {
                    }
                }
            }
        }
    }
}
