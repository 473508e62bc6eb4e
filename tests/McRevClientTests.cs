// Part 009: the client of the "BelviLix for Revit" add-in's API (stand-in add-in stubs/McRevitAddin). A client
// registers through Revit's external-service registry when the application is initialized, is granted access,
// and hands products to the add-in's data set; the results are checked by McRevApiUtils.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using BelviLix.Plugins.McRevClient;
using BelviLix.Plugins.Revit;
using Welvidor.BelviLix;
using Xunit;

public class McRevClientTests
{
	/// <summary>
	/// This flag is shared by every test in the run, so the add-in's OnStartup runs at most once.
	/// </summary>
	private static bool s_belviLixStarted;

	/// <summary>Starts the BelviLix add-in once per test run, as Revit starts it once per session.</summary>
	internal static void StartBelviLix()
	{
		// Locking on the type object serializes callers from test classes that run in parallel.
		lock (typeof(McRevClientTests))
		{
			if (!s_belviLixStarted)
				new BelviLixforRevit().OnStartup(new UIControlledApplication(new Application()));
			s_belviLixStarted = true;
		}
	}

	[Fact]
	public void RegisteredClientsGetAccessAndTheirProductComesBackFromTheDataset()
	{
		StartBelviLix();
		UIControlledApplication uiApp = new UIControlledApplication(new Application());
		McRevApiClient piping = new McRevApiClient("Test (Piping)");
		McRevApiClient hood = new McRevApiClient("Test (Hood)");
		// Both clients initialize on the same UI application before ApplicationInitialized is
		// raised, because registration happens on that event.
		piping.Initialize(uiApp);
		hood.Initialize(uiApp);
		uiApp.ControlledApplication.RaiseApplicationInitialized();
		uiApp.ControlledApplication.RaiseDocumentOpened(new Application().NewProject());

		Assert.True(McRevApiClient.ApiAccessGranted);
		Assert.Equal(5, McRevApiClient.ApiVersion);
		Assert.Equal(250, McRevApiClient.Version);

		string productId = "pump-1";
		// productId goes in by ref and comes back as the id the data set assigned; the calls and
		// the lookup below use that new id.
		int result = piping.AddProductToDataset(new MemoryStream(new byte[] { 1, 2, 3 }), 5461072, "Pump", ref productId, "<attributes/>");
		Assert.True(result.VerifyBelviLixApiResult(McRevApiUtils.ApiFunctionAddToDataset));
		Assert.NotEqual("pump-1", productId);
		Assert.True(piping.StartProductInstallation(5461072, productId, "V2", "<properties/>").VerifyBelviLixApiResult());

		MemoryStream dataset = null;
		// The hood client reads the data set that the piping client wrote to, so the two clients
		// share one data set.
		Assert.True(hood.GetDataset(ref dataset).VerifyBelviLixApiResult());
		XElement product = XElement.Load(dataset).Elements("Product").Single(p => (string)p.Attribute("Id") == productId);
		Assert.Equal("Pump", (string)product.Attribute("DeviceType"));
		Assert.Equal("AQID", (string)product.Element("Qpd"));
		Assert.Equal("V2", (string)product.Element("Installation").Attribute("VariantId"));

		// An unknown product id throws, and the message starts with the named API function's text.
		Exception notFound = Assert.Throws<Exception>(() => piping.StartProductInstallation(5461072, "no such product").VerifyBelviLixApiResult(McRevApiUtils.ApiFuncProductInstallation));
		Assert.Equal("Start product installation. BelviLix data not found.", notFound.Message);
	}

	[Fact]
	public void ApiResultsMapToTrueFalseOrAnError()
	{
		// Success maps to true and Failed to false. A known error code throws its own text, and an
		// unknown code such as 99 throws "Unknown result" preceded by the function's text.
		Assert.True(McRevErrorCode.Success.VerifyBelviLixApiResult());
		Assert.False(McRevErrorCode.Failed.VerifyBelviLixApiResult());
		Assert.Equal("Product class not supported by BelviLix.", Assert.Throws<Exception>(() => McRevErrorCode.ProductClassNotSupported.VerifyBelviLixApiResult()).Message);
		Assert.Equal("Add product to dataset. Unknown result from BelviLix.", Assert.Throws<Exception>(() => 99.VerifyBelviLixApiResult(McRevApiUtils.ApiFunctionAddToDataset)).Message);
	}

	[Fact]
	public void TheBelviLixAddinCountsAsLoadedWhenItsManifestNamesALoadedAssembly()
	{
		// A temporary ProgramData holds the Revit add-in manifest folder for version 2026, so
		// IsMcRevitLoaded looks there instead of in the machine's own folder.
		string programData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		string addins = Path.Combine(programData, "Autodesk", "Revit", "Addins", "2026");
		Directory.CreateDirectory(addins);
		Func<string, string> manifest = assembly => "<RevitAddIns><AddIn Type=\"Application\"><Assembly>" + assembly + "</Assembly></AddIn></RevitAddIns>";
		string saved = Environment.GetEnvironmentVariable("ProgramData");
		try
		{
			Environment.SetEnvironmentVariable("ProgramData", programData);
			Assert.False(BelviLixMgr.IsMcRevitLoaded("2026"));
			File.WriteAllText(Path.Combine(addins, "BelviLix.addin"), manifest(typeof(BelviLixforRevit).Assembly.Location));
			// The manifest now names this run's loaded add-in assembly, so the check passes;
			// asking for 2026.1 finds no such folder.
			Assert.True(BelviLixMgr.IsMcRevitLoaded("2026"));
			Assert.False(BelviLixMgr.IsMcRevitLoaded("2026.1"));
			// A manifest that names an assembly which is not loaded counts as not loaded.
			File.WriteAllText(Path.Combine(addins, "BelviLix.addin"), manifest(Path.Combine(programData, "McRevitAddin.dll")));
			Assert.False(BelviLixMgr.IsMcRevitLoaded("2026"));
		}
		finally
		{
			// ProgramData is restored even when an assertion fails, and then the temporary tree is
			// removed.
			Environment.SetEnvironmentVariable("ProgramData", saved);
			Directory.Delete(programData, true);
		}
	}
}
