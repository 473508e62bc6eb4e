// Stand-in for Revit's API (UIApplication.LoadedApplications): not Revit. The host program keeps each add-in
// application it has started on the application, so every UIApplication of the session lists them.
using System.Collections.Generic;

namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		internal readonly List<Autodesk.Revit.UI.IExternalApplication> m_loadedApplications = new List<Autodesk.Revit.UI.IExternalApplication>();
	}
}

namespace Autodesk.Revit.UI
{
	public partial class UIApplication
	{
		public IList<IExternalApplication> LoadedApplications { get { return m_application.m_loadedApplications.AsReadOnly(); } }
	}
}
