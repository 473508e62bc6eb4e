using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using Welvidor.RevitCommonUtils;

namespace Welvidor.Braritec
{
    /// <summary>
    /// This is the main entry point for the Braritec add-in. The Menu is in here.
    /// </summary>
    public class CAppBraritec : IExternalApplication
    {
        // Flag is true, if BelviLix is loaded correctly
        public static bool belviLixLoaded = false;

        /// <summary>
        /// This is called, when revit app is starting up
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public virtual Result OnStartup(UIControlledApplication app)
        {
            // check for BelviLix
            belviLixLoaded = isBelviLixLoaded(app.ControlledApplication.VersionNumber);

            // Unused here; the executing assembly below supplies both the command path and the
            // embedded images.
            var thisAssembly = GetType().Module.Assembly;
            var assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly();

            try
            {
                // The tab may already have been created by another add-in sharing "BelviLix
                // Connect", which raises ArgumentException here.
                app.CreateRibbonTab("BelviLix Connect");
            } catch (Autodesk.Revit.Exceptions.ArgumentException)
            { 
                // Tab exists already, no need for further admin
            }
            // Stays null if the panel name is taken but the lookup fails; AddItem below would then
            // throw.
            RibbonPanel ribbonPanel = null;
            try
            {
                // This is the main Ribbon panel where the Hood module import happens.
                ribbonPanel = app.CreateRibbonPanel("BelviLix Connect", "43c9b41a-a6a5-472a-a868-43073c03660f");
                ribbonPanel.Title = "Braritec";
            } catch(Autodesk.Revit.Exceptions.ArgumentException)
            {
                // Panel exists already, check for a Braritec panel
                var panels = app.GetRibbonPanels("BelviLix Connect");
                foreach (var panel in panels)
                {
                    // Panels are matched by the internal name passed to CreateRibbonPanel, not by
                    // the "Braritec" title, so a panel made by an earlier load is found again.
                    if (panel.Name.Equals("43c9b41a-a6a5-472a-a868-43073c03660f"))
                    {
                        ribbonPanel = panel;
                        break;
                    }
                }
            }

            string fullClassName = @"Welvidor.Braritec.CBraritecImportFile";
            string text = "Import Braritec project";
            string imageName = @"07075c94487e43bb8cc427b3fbb1bf74-e5731d77e6a94af4b555955b1818d306";
            // The first argument is the button's internal name and must be unique within the
            // panel; the class name must match the command type in this assembly.
            PushButton activeModeThemeButton = ribbonPanel.AddItem(new PushButtonData(imageName, text, assemblyLocation.Location, fullClassName)) as PushButton;
            activeModeThemeButton.ToolTip = "Add hood module";
            activeModeThemeButton.LongDescription = "Hood modules can be imported to the project with the BelviLix plugin";
            // Images are read from resources embedded in this assembly, so the resource names must
            // match the embedded files exactly.
            activeModeThemeButton.ToolTipImage = StaticUtils.GetEmbeddedImage(assemblyLocation, "braritec.png");
            activeModeThemeButton.Image = StaticUtils.GetEmbeddedImage(assemblyLocation, "logo_ribbon_16.png");
            activeModeThemeButton.LargeImage = StaticUtils.GetEmbeddedImage(assemblyLocation, "logo_ribbon_32.png");

            return Result.Succeeded;
        }

        /// <summary>
        /// This is called, when revit app is shutting down
        /// </summary>
        public virtual Result OnShutdown(UIControlledApplication app)
        {
            return Result.Succeeded;
        }
        /// <summary>
        /// Check from .addin file, what assembly will be loaded and check with loaded assemblies, if BelviLix is loaded.
        /// </summary>
        /// <returns></returns>
        private bool isBelviLixLoaded(string platformVersion)
        {
            try
            {
                // sanity check for some odd installations
                if (String.IsNullOrEmpty(platformVersion))
                    return false;
                int version;
                // The platform version must be a plain integer such as "2026"; anything else
                // counts as not loaded.
                if (!Int32.TryParse(platformVersion, out version))
                    return false;

                // the CommonApplicationData location turned out to be a poor choice and
                // newer installations require the files to be found from the expected
                // install location which turns out to be the ProgramFiles folder
                string rootFolder;
                // Version 2026 and older read the .addin file from CommonApplicationData; anything
                // newer reads it from ProgramFiles.
                if (version <= 2026)
                    rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                else
                    rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                var fileName = System.IO.Path.Combine(rootFolder, @"Autodesk", @"Revit", @"Addins", platformVersion, @"BelviLix.addin");
                if (!String.IsNullOrEmpty(fileName) && System.IO.File.Exists(fileName))
                {
                    var doc = System.Xml.Linq.XDocument.Load(fileName);
                    System.Xml.Linq.XElement Assembly = null;
                    // Only the first AddIn entry is checked.
                    foreach (var elem in doc.Root.Elements("AddIn"))
                    {
                        Assembly = elem.Element(System.Xml.Linq.XName.Get("Assembly"));
                        break;
                    }

                    if (Assembly != null)
                    {
                        var assemblies = AppDomain.CurrentDomain.GetAssemblies();

                        for (int n = 0; n < assemblies.Length; n++)
                        {
                            var a = assemblies[n];
                            // Dynamic assemblies are skipped because they have no file on disk to
                            // compare against.
                            if (!a.IsDynamic)
                            {
                                // The manifest's Assembly value must equal the loaded module's
                                // full path exactly, with the same case; a relative path never
                                // matches.
                                var loaded = Assembly.Value.Equals(a.ManifestModule.FullyQualifiedName);
                                if (loaded)
                                    return true;
                            }
                        }
                    }
                }

                return false;

            }
            catch (Exception) // catch all is not the best option here, but because the functionality is not critical we can live with it
            {
                // Any failure while reading or parsing the manifest means BelviLix is treated as
                // not loaded, and startup still carries on.
                return false;
            }
        }
    }
}
