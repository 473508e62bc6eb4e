/*
 * Wraps one pump or valve product for placement in a Revit model, building on the shared product
 * service base. The constructor fixes the product and its selected variant, and for pumps only,
 * the target piping system id; the other members read that state. After instances are placed,
 * SetFamilyInstanceParams applies the pump offset and SetFamilyInstanceSystems reconnects piping
 * connectors to the chosen system, each in its own transaction with errors swallowed.
 * SetFamilyParams writes the variant's additional parameters in the family document and reloads
 * the family into the project. ProductDataSettings supplies the inputs used to read product data
 * from the QPD stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Services;
using wind = System.Windows;
using Welvidor.RevitCommonUtils;
using BelviLix.Plugins.Models.Piping;

namespace BelviLix.Plugins.Revit.Piping
{
    public class RevitPipingProductService : RevitProductServiceBase
    {
        #region Constructor
        public RevitPipingProductService(Autodesk.Revit.ApplicationServices.Application revitApp, 
            UIDocument revitUiDoc,
            DBCommon baseProduct,
            string familyName) : 
            base(revitUiDoc, revitApp, baseProduct, familyName)
        {
            BaseProduct = baseProduct;
            // Only pumps and valves are accepted; any other type, including null, reaches default
            // and throws.
            switch (baseProduct)
            {
                case Pump pumpProduct:
                    SelectedVariant = pumpProduct.GetSelectedVariant();
                    // Valves leave PipingSystemUniqueId empty, which later makes
                    // SetFamilyInstanceSystems return without doing anything for them.
                    PipingSystemUniqueId = pumpProduct.GetSelectedVariant().SystemUniqueId;
                    break;

                case Valve valveProduct:
                    SelectedVariant = valveProduct.GetSelectedVariant();
                    break;

                default:
                    throw new ArgumentException("Unknown product type.");
            }
        }
        #endregion Constructor

        #region Properties
        private DBCommon BaseProduct { get; }
        private ProductVariant SelectedVariant { get; }
        private string PipingSystemUniqueId { get; } = string.Empty;
        /// <summary>
        /// Recomputed on each read: pumps use the selected variant's own properties, valves a
        /// combined list, and anything else an empty list.
        /// </summary>
        private List<KeyValueItem> AdditionalParams
        {
            get
            {
                switch (BaseProduct)
                {
                    case Pump pumpProduct: return pumpProduct.GetSelectedVariant().AdditionalProperties;
                    case Valve valveProduct: return valveProduct.CombinedAdditionalParams();
                }

                return new List<KeyValueItem>();
            }
        }
        #endregion Properties

        #region Public and internal methods
        #region Public overrides

        /// <summary>
        /// Sets family instance parameters
        /// </summary>
        public override void SetFamilyInstanceParams()
        {
            try
            {
                // Only pumps carry an offset to apply; valves return here without opening a
                // transaction.
                if (BaseProduct is not Pump) return;

                using (Transaction trans = new Transaction(RevitDoc, "Set instance parameters"))
                {
                    trans.Start();
                    // If any instance's SetOffset reports false, the exception skips Commit, so
                    // none of this call's offsets are committed; the catch below hides the
                    // failure.
                    if (FamilyInstances.Any(instance => !instance.SetOffset(SelectedVariant.Offset))) throw new Exception("Family instance parameter setting failed.");
                    trans.Commit();
                }
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Moves the piping connectors of the family instances to the selected piping system.
        /// </summary>
        public override void SetFamilyInstanceSystems()
        {
            try
            {
                // Without a target system id there is no system to connect to.
                if (string.IsNullOrEmpty(PipingSystemUniqueId)) return;

                using (Transaction trans = new Transaction(RevitDoc, "Set piping systems"))
                {
                    trans.Start();

                    foreach (var instance in FamilyInstances.Where(i => i != null))
                    {
                        // Only piping-domain connectors are moved, and each one is wrapped in its
                        // own single-item set for the system Remove and Add calls.
                        instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(connector => connector.Domain == Domain.DomainPiping).ToList().ForEach(connector =>
                        {
                            var connectorSet = new ConnectorSet();
                            connectorSet.Insert(connector);
                            // A connector already in a system is first removed from that system,
                            // then added to the system found by PipingSystemUniqueId.
                            if (connector.MEPSystem is not null && !string.IsNullOrEmpty(connector.MEPSystem.UniqueId)) RevitSystemsService.MepSystemWithId(RevitDoc, connector.MEPSystem.UniqueId).Remove(connectorSet);
                            RevitSystemsService.MepSystemWithId(RevitDoc, PipingSystemUniqueId).Add(connectorSet);
                        });
                    }

                    // Any failure skips Commit and is swallowed, so the connector changes are not
                    // committed.
                    trans.Commit();
                }
            }
            catch
            {
                // Do noting.
            }
        }

        /// <summary>
        /// Overrides the category and family name held by the base before running the parameterless
        /// version, which compares that category with the product class.
        /// </summary>
        public void SetFamilyParams(BuiltInCategory symbolBuiltInCategory, string familyName)
        {
            FamilyBuiltInCategory = symbolBuiltInCategory;
            FamilyName = familyName;
            SetFamilyParams();
        }

        /// <summary>
        /// Handles RFA loading to separate family document and setting those parameter and loads family to current document.
        /// </summary>
        public override void SetFamilyParams()
        {
            Transaction trans = null;
            try
            {
                // Three early exits: no variant, no additional parameters to write, or a family
                // category that differs from the category of the product's class.
                if (SelectedVariant is null) return;
                if (!AdditionalParams.Any()) return;
                if (FamilyBuiltInCategory != BaseProduct.ClassId.ToBuiltInCategory()) return;

                var family = GetFamilySymbol(FamilyName, SelectedVariant.ProductCodeAll);
                if (family is null) return;

                // EditFamily opens a separate family document, so the parameters are written
                // there, not in the project.
                var familyDoc = RevitUiDoc.Document.EditFamily(family.Family);
                var familyTypes = familyDoc.GetFamilyTypes();

                using (trans = new Transaction(familyDoc, $"Set parameters for family {FamilyName}"))
                {
                    trans.Start();
                    SetAdditionalParameters(familyDoc, familyTypes, family.Name, AdditionalParams);
                    trans.Commit();
                }

                // Loading pushes the edited family back into the project; the family document is
                // then closed without saving its own file.
                familyDoc.LoadFamily(RevitUiDoc.Document, new FamilyLoadOptions());
                familyDoc.Close(false);
            }
            catch (Exception e)
            {
                // Rolls back only a transaction that is still valid and started, then reports the
                // error in a message box instead of rethrowing.
                if (trans is not null && trans.IsValidObject && trans.HasStarted()) trans.RollBack();
                var message = $"Setting of family parameters failed. {e.Message}";
                var caption = CustomerSpecificData.MessageBoxCaption;
                wind.MessageBox.Show(message, caption, wind.MessageBoxButton.OK, wind.MessageBoxImage.Stop);
            }
        }

        #endregion Public overrides

        #region Protected overrides

        /// <summary>
        /// Creates product data settings object to be used when reading epcos from QPD file.
        /// </summary>
        /// <returns>CProductDataSettings</returns>
        protected override CProductDataSettings ProductDataSettings()
        {
            // Product and variant ids both come from the selected variant. A negative SizingMode
            // is replaced by the mode read from the QPD stream: -1 falls back to
            // GetFamilySizingMode, while 0 or above is used as is. The 2D symbol lookup uses the
            // base dictionary and folder, with no additional symbol.
            return new CProductDataSettings
            {
                SourceQb = BaseProduct.QpdMemoryStream,
                ProductID = SelectedVariant.ID,
                VariantID = SelectedVariant.ID,
                SizingMode = BaseProduct.SizingMode >= 0 ? BaseProduct.SizingMode : QpdExtensions.GetFamilySizingMode(BaseProduct.QpdMemoryStream),
                RfaName = FamilyName,
                Dictionary = Get2DSymbolDictionary(),
                SymbolPath = Get2DSymbolFolder(),
                SymbolId = BaseProduct.Symbol2D.Id,
                AdditionalSymbolId = null
            };
        }

        protected override ProductVariant GetProductVariant()
        {
            // Returns the variant fixed at construction, or null when there is no base product.
            if (BaseProduct == null) return null;
            return SelectedVariant;
        }

        #endregion Protected overrides
        #endregion Public and internal methods

    }
}
