using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.AHU
{
    /// <summary>
    /// A plug closes an unused duct opening of a unit: an instance of the plug family (a duct fitting with
    /// one connector, FamilyTemplates\BelviLix Plug.rfa, loaded once into the project) placed at the
    /// opening and connected to it.
    /// </summary>
    public class Plug
    {
        public const string FamilyName = "BelviLix Plug";
        /// <summary>
        /// Revit keeps lengths in feet, while the location arrives in millimetres; for example
        /// 609.6 mm becomes 2 ft.
        /// </summary>
        private const double FeetToMillimeters = 304.8;

        private readonly UIDocument uiDocument;

        public Plug()
        {
        }

        public Plug(UIDocument uiDocument)
        {
            this.uiDocument = uiDocument;
        }

        public bool IsPlugged(Connector connector)
        {
            return PlugsAt(connector).Any();
        }

        public void DeletePlug(Connector connector)
        {
            // The list is copied first, because disconnecting and deleting plugs changes the
            // connector's AllRefs while it would still be enumerated.
            var plugs = PlugsAt(connector).ToList();
            if (plugs.Count == 0)
                return;
            using (var transaction = new Transaction(uiDocument.Document, "Delete plug"))
            {
                transaction.Start();
                foreach (var plug in plugs)
                {
                    // Only the plug's first connector is detached from this one before the plug is
                    // deleted.
                    connector.DisconnectFrom(plug.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First());
                    uiDocument.Document.Delete(plug.Id);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Places a plug on the connector. The location is the connector's point in the unit's own frame
        /// in millimetres; the plug takes the connector's size.
        /// </summary>
        public bool CreatePlug(Connector connector, XYZ location, Level level)
        {
            var document = uiDocument.Document;
            // This runs before this method opens its own transaction, since Revit allows only one
            // open transaction at a time and loading the family commits its own.
            var symbol = GetPlugSymbol(document);
            if (symbol == null)
                return false;
            var unit = (FamilyInstance)connector.Owner;
            // The millimetre point is turned into feet in the unit's frame, then taken into
            // project coordinates through the unit's transform.
            var point = unit.GetTransform().OfPoint(location.Divide(FeetToMillimeters));
            using (var transaction = new Transaction(document, "Create plug"))
            {
                transaction.Start();
                // Revit refuses to place an instance of a symbol that is not active.
                symbol.Activate();
                var plug = document.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
                var plugConnector = plug.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault();
                // Without a connector the plug cannot close the opening, so the rollback leaves no
                // loose instance behind.
                if (plugConnector == null)
                {
                    transaction.RollBack();
                    return false;
                }
                plugConnector.ConnectTo(connector);
                transaction.Commit();
            }
            return true;
        }

        private static IEnumerable<FamilyInstance> PlugsAt(Connector connector)
        {
            if (!connector.IsConnected)
                return Enumerable.Empty<FamilyInstance>();
            // A plug is recognised only by its family name, so any connected instance of that
            // family counts as a plug.
            return connector.AllRefs.Cast<Connector>().Select(c => c.Owner).OfType<FamilyInstance>()
                .Where(i => i.Symbol.FamilyName == FamilyName);
        }

        private static FamilySymbol GetPlugSymbol(Document document)
        {
            var symbol = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.FamilyName == FamilyName);
            if (symbol != null)
                return symbol;
            var path = Path.Combine(InstallationInfo.GetInstance().GetInstallationDirectory(), "FamilyTemplates", FamilyName + ".rfa");
            using (var transaction = new Transaction(document, "Load plug family"))
            {
                transaction.Start();
                // A failed load is rolled back, and a null result makes CreatePlug return false.
                if (!document.LoadFamily(path, out var family))
                {
                    transaction.RollBack();
                    return null;
                }
                transaction.Commit();
                return family.GetFamilySymbolIds().Select(id => document.GetElement(id)).OfType<FamilySymbol>().FirstOrDefault();
            }
        }
    }
}
