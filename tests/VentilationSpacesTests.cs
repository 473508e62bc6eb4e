// The products-in-spaces job below the insert-products view (a WPF window): the picked MEP spaces become the plug-in's
// spaces, the configurator's answer is placed, updated and deleted through SpaceRevitService and VentilationRevitService.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.Ventilation;
using BelviLix.Plugins.Services;
using Xunit;

public partial class VentilationTests
{
	private static string Sample(string name)
	{
		string folder = Path.GetDirectoryName(typeof(VentilationTests).Assembly.Location);
		while (!Directory.Exists(Path.Combine(folder, "samples")))
			folder = Path.GetDirectoryName(folder);
		return Path.Combine(folder, "samples", name);
	}

	/// <summary>The plug-in's services on a project, as VentilationRevitApplication's start and InitCommand set them up.</summary>
	private static void Services(Document project, out VentilationRevitService ventilation)
	{
		CustomerData.CreateCustomerData("Example", "<customer-id>", "Example Ventilation", "1.0", "example-ventilation", "Configurator", "<product-key>", "", "");
		PlatformSettings.Set(new PlatformSettings());
		UIApplication uiApp = OnPlan(project);
		ventilation = new VentilationRevitService(new UIControlledApplication(project.Application));
		ventilation.Initialize(project.Application, uiApp.ActiveUIDocument);
	}

	private static SpaceProject Answer(string name)
	{
		using (var reader = new StreamReader(Sample("ventilation/" + name)))
		{
			var answer = (SpaceProject)new XmlSerializer(typeof(SpaceProject)).Deserialize(reader);
			answer.AirDevices.ForEach(d => d.QpdFileName = Sample("ventilation/" + d.QpdFileName));
			return answer;
		}
	}

}
