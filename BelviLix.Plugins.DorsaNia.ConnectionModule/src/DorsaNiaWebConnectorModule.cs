/*
 * Starts a local helper program that opens the customer's web application for the air handling
 * unit (AHU) dimensioning software, then turns the XML it leaves behind into an AhuProject. The
 * query string is built from the input project's flow and pressure-drop values and the connection
 * mode. The calling thread waits until the helper exits. A project is built only when the exit
 * code is 1 and an XML file is found in the session's temp folder. The new AHUs then get the
 * customer data, connection systems and a confirmed project file name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.Download;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.DorsaNia.ConnectionModule
{
    public class DorsaNiaWebConnectorModule : WebConnectorModule
    {
        public DorsaNiaWebConnectorModule(string dimensioningProgramName, List<Type> knownTypes) 
            : base(knownTypes)
        {
        }

        /// <summary>
        /// Returns null, with retVal false, when the helper is missing, fails to start or exits
        /// with a code other than 1, or when no XML text was read.
        /// </summary>
        public override AhuProject OpenDimensioningSoftware(AhuProject projectIn, ConnectionMode mode, out bool? retVal,
            string specialName = "", string specialValue = "", string downloadExtension = ".xml")
        {
            retVal = false;

            // The URI is the base URL, then the session GUID, then the extension. For a base "X/",
            // a GUID G and ".xml", this gives "X/G.xml".
            var downloadUri = CustomerSpecificData.XMLDownloadUrl + CustomerSpecificData.SessionGuid.ToString() + downloadExtension;

            GetFlowAndPressureDropValues(projectIn, out string airFlowSupply_ls, out string airFlowExtract_ls,
                out string pressureDropSupply_Pa, out string pressureDropExtract_Pa, out string pressureDropOutdoor_Pa, out string pressureDropExhaust_Pa);
            // PostAction is "open", "new" or empty. In Open mode, First() needs projectIn to hold
            // at least one AHU, or it throws before anything is launched.
            var viewModel = new WebApplicationViewModel()
            {
                DownloadUri = downloadUri,
                SpecialName = specialName,
                SpecialValue = specialValue,
                AirFlowSupply_ls = airFlowSupply_ls,
                AirFlowExtract_ls = airFlowExtract_ls,
                PressureDropSupply_Pa = pressureDropSupply_Pa,
                PressureDropExtract_Pa = pressureDropExtract_Pa,
                PressureDropOutdoor_Pa = pressureDropOutdoor_Pa,
                PressureDropExhaust_Pa = pressureDropExhaust_Pa,
                PostAction = mode == ConnectionMode.Open ? "open" : mode == ConnectionMode.New ? "new" : string.Empty,
                ProjectID = mode == ConnectionMode.Open ? projectIn.Ahus.First().ParentID : string.Empty,
                AhuID = mode == ConnectionMode.Open ? projectIn.Ahus.First().ID : string.Empty,
            };
            connectionMode = mode;

            // An empty post body leaves the bare application URL. Otherwise "?cadLogin=true&" and
            // the decoded body are appended.
            var querystring = Encoding.UTF8.GetString(viewModel.GetPostData(false));
            if (string.IsNullOrEmpty(querystring))
                viewModel.Address = CustomerSpecificData.WebApplicationUrl;
            else
                viewModel.Address = CustomerSpecificData.WebApplicationUrl + $"?cadLogin=true&" + querystring;

            viewModel.LogOutAddress = CustomerSpecificData.LogOutAddress;
            // If no file exists at this path, the whole launch and parse block is skipped, so the
            // method returns null.
            string uiPath = GetPluginUiPath();
            bool downloadedFile = false;

            if (File.Exists(uiPath))
            {
                // Builds temp root / session GUID / file name of the download URI, e.g.
                // ".../G/G.xml". The helper receives this as its target path.
                var localDataFilePath = Path.Combine(CustomerSpecificData.GetApplicationTempFilePath(string.Empty),
                    CustomerSpecificData.SessionGuid.ToString(), Path.GetFileName(viewModel.DownloadUri));

                if (Directory.Exists(Path.GetDirectoryName(localDataFilePath)))
                {
                    try
                    {
                        Directory.Delete(localDataFilePath, true);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Makes sure the session folder exists before the helper writes into it.
                Directory.CreateDirectory(Path.GetDirectoryName(localDataFilePath));

                // The helper gets "Continue" unless ServerInvokes is exactly true.
                string argument = CustomerSpecificData.ServerInvokes == true ? string.Empty : "Continue";
                // The helper gets nine quoted arguments in fixed order: run, address, app name and
                // version, the argument above, download URI, local path, manufacturer, "none" and
                // platform version.
                var startInfo = new ProcessStartInfo
                {
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    FileName = uiPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = "run" + " \"" + viewModel.Address + "\" \"" +
                    CustomerSpecificData.ApplicationNameAndVersion + "\" \"" + argument + "\" \"" +
                    viewModel.DownloadUri + "\" \"" + localDataFilePath +
                    "\" \"" + CustomerSpecificData.ManufacturerName + "\" \"" + "none" + "\" \"" + PlatformSettings.Get().PlatformVersion + "\""
                };

                // Poll until the dimensioning application has exited.
                try
                {
                    // Checks every 500 ms whether the process has exited, so this call blocks for
                    // the helper's whole lifetime. An exception while starting leaves retVal
                    // false.
                    using (var exeProcess = Process.Start(startInfo))
                    {
                        while (!exeProcess.HasExited)
                        {
                            System.Threading.Thread.Sleep(500);
                        }

                        // An exit code of 1 means success. Any other code makes the method return
                        // null.
                        retVal = exeProcess.ExitCode == 1;
                    }
                }
                catch
                {
                }


                // Parse file
                try
                {
                    string foundXmlFilePath = string.Empty;

                    // Takes the first file in the session folder whose lowercased name ends in
                    // ".xml".
                    foreach (string file in Directory.GetFiles(Path.GetDirectoryName(localDataFilePath)))
                    {
                        // When the extension is not ".xml" and the folder holds any file,
                        // downloadedFile becomes true, which later skips the DownLoadingAssistant
                        // run.
                        if ((downloadExtension != ".xml") && (downloadedFile == false))
                        {
                            downloadedFile = true;
                        }


                        if (file.ToLower().EndsWith(".xml"))
                        {
                            foundXmlFilePath = file;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(foundXmlFilePath) && File.Exists(foundXmlFilePath))
                    {
                        // The XML text is decoded with code page 1252, not UTF-8.
                        viewModel.DownloadingResults = File.ReadAllText(foundXmlFilePath, Encoding.GetEncoding(1252));
                    }
                }
                catch (Exception)
                {
                }
            }

            if (retVal == false || string.IsNullOrEmpty(viewModel.DownloadingResults))
            {
                return null;
            }
            else
            {
                var project = AhuProject.DeserializeAhusAndComponents(viewModel.DownloadingResults, knownTypes);
                // Prefixes DXF names with the session GUID and a backslash, e.g. "a.dxf" becomes
                // "G\a.dxf". Empty names stay empty. Only the first AHU's own name is changed, but
                // every AHU's children are changed.
                string newPath = CustomerSpecificData.SessionGuid.ToString() + "\\";
                project.Ahus.First().DxfFileName = project.Ahus.First().DxfFileName == string.Empty ? string.Empty : newPath + project.Ahus.First().DxfFileName;
                project.Ahus.ForEach(ahu => ahu.Childs.ForEach(child => child.DxfFileName = child.DxfFileName == string.Empty ? string.Empty : newPath + child.DxfFileName));

                if (project != null)
                {
                    foreach (var ahu in project.Ahus)
                    {
                        if (projectIn?.Ahus?.Count > 0)
                        {
                            // Connection systems always come from the first AHU of the input
                            // project.
                            ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                        }
                        ahu.CustomerData = CustomerSpecificData; // Otherwise customer data wouldn't be available in AHU-objects when freshly opened.

                        ahu.Childs.ForEach(child => child.CustomerData = CustomerSpecificData);

                        // Vendor is read from the customer data assigned just above.
                        ahu.Vendor = ahu.CustomerData.ManufacturerName;
                    }
                }

                foreach (var ahu in project.Ahus) //Complete missing min and max 
                {
                    // Fills in each AHU's minimum and maximum pressure-drop limits.
                    ahu.CalculateDpMinMaxLimits();
                }

                string projectFileName = project.ID;
                // projectFileName starts as the deserialized ID and is passed by ref, so the
                // confirmation step can replace it.
                ConfirmProjectFileSaving(Path.GetFileName(project.ID), CustomerSpecificData, ref projectFileName);

                // The confirmed name is applied to the project ID and each AHU's ParentID only
                // when the input project has AHUs.
                if (project != null && projectIn?.Ahus?.Count > 0)
                {
                    project.ID = projectFileName;
                    foreach (var ahu in project.Ahus)
                    {
                        // Take the connections:
                        ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                        ahu.CustomerData = CustomerSpecificData;
                        ahu.ParentID = projectFileName;
                        ahu.Childs.ForEach(child => child.CustomerData = CustomerSpecificData);
                    }
                }


                // This runs only when the ".xml" path was used or the folder was empty. It uses
                // the base download URL and the temp root, not the session-specific URI.
                if (!downloadedFile)
                {
                    var download = new DownLoadingAssistant()
                    {
                        DownloadUri = CustomerSpecificData.XMLDownloadUrl,
                        DownloadPath = CustomerSpecificData.GetApplicationTempFilePath(string.Empty),
                        Project = project
                    };

                    download.RunDownload();
                }
                return project;
            }
        }
    }
}
