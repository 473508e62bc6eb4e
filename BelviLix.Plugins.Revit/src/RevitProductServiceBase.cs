/*
 * Inserts a catalog product into a Revit project as a family and its placed instances. The
 * product-bound constructor fixes the family name and part class id. AddProduct then runs
 * renaming, reuse or creation of the family, and instance placement inside one transaction group.
 * Families, FamilyBuiltInCategory and FamilyInstances are shared state: loading or creating a
 * family fills the first two, and later symbol lookups, parameter hooks, connector creation,
 * assembly building and metadata writing read them. Derived services supply the product settings,
 * the variant and the three parameter and system hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using BelviLix.Plugins.Application;
using BelviLix.Plugins.Application.ProgressView;
using BelviLix.Plugins.Application.Views;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.CreateFamily;
using BelviLix.Plugins.Revit.Ventilation;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitCommonUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.Creation;

using Element = Autodesk.Revit.DB.Element;
using Document = Autodesk.Revit.DB.Document;
using StructuralType = Autodesk.Revit.DB.Structure.StructuralType;

namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Holds the Revit handles and the family state built up by one product insertion. Derived
    /// services must implement the three abstract hooks and usually override ProductDataSettings
    /// and GetProductVariant, whose defaults return null.
    /// </summary>
    public abstract class RevitProductServiceBase
    {
        /// <summary>
        /// Subfolder resolved next to the executing assembly; CreateFamily returns false with a
        /// status message when it does not exist.
        /// </summary>
        public const string FamilyTemplatesFolder = "FamilyTemplates";
        public const string DatabaseDictionaryFile = "Magiqpd.ddq";

        public UIDocument RevitUiDoc;
        public Document RevitDoc;
        public Autodesk.Revit.ApplicationServices.Application RevitApp;

        /// <summary>
        /// Names of families loaded or created by this service, in the order they were added.
        /// Instance placement uses the first entry, so the first family registered is the one
        /// placed.
        /// </summary>
        public List<string> Families { get; set; } = new List<string>();

        /// <summary>
        /// Stays INVALID until LoadFamily, CreateFamily or AddProduct's reuse path sets it from a
        /// family or symbol. The symbol lookups filter by it, so they should run only after one of
        /// those.
        /// </summary>
        public BuiltInCategory FamilyBuiltInCategory { get; set; } = BuiltInCategory.INVALID;

        /// <summary>
        /// Instances placed by this service. It is not cleared between calls, so the parameter,
        /// system, connector and metadata steps also see instances from earlier placements.
        /// </summary>
        public List<FamilyInstance> FamilyInstances = new List<FamilyInstance>();

        public int SystemId { get; set; } = 0;

        /// <summary>
        /// While this is null or empty, CreateRevitAssembly does nothing. Once a derived class sets
        /// it, each placed instance is grouped with its connector instances.
        /// </summary>
        protected String assemblyName;
        /// <summary>
        /// Id passed to RevitUtils.DeleteInstanceAndFittings just before new instances are placed;
        /// set through SetRemovableInstanceId.
        /// </summary>
        protected String removableInstanceId;

        /// <summary>
        /// When false, both placement methods skip SetFamilyParams.
        /// </summary>
        protected bool SetFamilyParameters { get; set; } = true;

        /// <summary>
        /// Only this constructor builds a ConnectorCreator, preset for sewer and cold-water
        /// connectors with empty system ids and handed the model stream and parameters. Services
        /// built by the other constructors leave it null, so the connector step after placement is
        /// skipped.
        /// </summary>
        protected RevitProductServiceBase(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument revitUiDoc, MemoryStream modelStream, String modelParameters)
        {
            RevitApp = revitApp;
            RevitUiDoc = revitUiDoc;
            RevitDoc = revitUiDoc.Document;
            ConnectorCreator = new ConnectorCreator(
                RevitDoc,
                new List<ConnectorTypeAndSystemId> {
                    new ConnectorTypeAndSystemId(ConnectorFamily.ConnectorType.Sewer, ""),
                    new ConnectorTypeAndSystemId(ConnectorFamily.ConnectorType.ColdWater, "")
                },
                modelStream,
                modelParameters);
        }


        [Obsolete("Use the RevitProductServiceBase(UIApplication)")]
        protected RevitProductServiceBase(UIApplication revitUiApplication, UIDocument revitUiDoc)
        {
            RevitApp = revitUiApplication.Application;
            RevitUiDoc = revitUiDoc;
            RevitDoc = revitUiDoc.Document;
        }

        /// <summary>
        /// Binds to whichever UI document is active when the service is built. Like the obsolete
        /// overload, it leaves productToInsert, partClassId and ConnectorCreator unset, so
        /// AddProduct stops at its null-product check.
        /// </summary>
        protected RevitProductServiceBase(UIApplication revitUiApp)
        {
            RevitApp = revitUiApp.Application;
            RevitUiDoc = revitUiApp.ActiveUIDocument;
            RevitDoc = RevitUiDoc.Document;
        }

        /// <summary>
        /// The only constructor that binds a product. Its converted class id is what
        /// ValidateFilename compares against. An empty familyName falls back to the product code
        /// cleaned by SetFamilyName, while a given name is used unchanged.
        /// </summary>
        protected RevitProductServiceBase(UIDocument revitUiDoc, Autodesk.Revit.ApplicationServices.Application revitApp, DBCommon product, string familyName)
        {
            RevitUiDoc = revitUiDoc;
            RevitDoc = revitUiDoc.Document;
            RevitApp = revitApp;
            productToInsert = product;
            partClassId = (uint)product.ClassId.ToQpdSrvClassId();
            if (string.IsNullOrEmpty(familyName))
                SetFamilyName(product.ProductCodeAll);
            else
                FamilyName = familyName;
        }


        /// <summary>
        /// Compared with each existing symbol's PartTypeId when deciding whether a family name can
        /// be reused; zero when a constructor without a product was used.
        /// </summary>
        private readonly uint partClassId;
        private DBCommon productToInsert;
        /// <summary>
        /// Serves as the transaction group title, the lookup key on the reuse path and the base for
        /// RenameFamily's suffixes; CreateFamily registers the settings' RfaName instead.
        /// </summary>
        public string FamilyName { get; set; }

        /// <summary>
        /// Public and settable, so callers can replace or clear it; null makes both placement
        /// methods skip the connector instances.
        /// </summary>
        public ConnectorCreator ConnectorCreator { get; set; }

        protected virtual CProductDataSettings ProductDataSettings()
        {
            return null;
        }

        protected virtual ProductVariant GetProductVariant()
        {
            return null;
        }

        /// <summary>
        /// Only space characters are trimmed, not tabs or other whitespace; the result is then
        /// passed by ref for illegal-character cleanup. Example: "  Valve A  " becomes "Valve A"
        /// before that cleanup.
        /// </summary>
        protected void SetFamilyName(string name)
        {
            var finalName = name.TrimStart(' ').TrimEnd(' ');
            StaticUtils.RemoveIllegalRfaCharacters(ref finalName);
            FamilyName = finalName;
        }

        /// <summary>
        /// Finds only families of the category last stored in FamilyBuiltInCategory.
        /// </summary>
        protected List<FamilySymbol> GetFamilySymbols(string familyName)
        {
            var family = ElementIter.Family(RevitDoc, FamilyBuiltInCategory, familyName);
            return ElementIter.FamilySymbols(RevitDoc, FamilyBuiltInCategory, family.Id);
        }

        /// <summary>
        /// Any exception during the lookup is swallowed and turned into null. Null is also returned
        /// for an empty family name or a family without symbols; otherwise the symbol is matched by
        /// exact name.
        /// </summary>
        protected FamilySymbol GetFamilySymbol(string familyName, string symbolName)
        {
            try
            {
                if (string.IsNullOrEmpty(familyName))
                    return null;

                var family = ElementIter.Family(RevitDoc, FamilyBuiltInCategory, familyName);
                var familySymbols = ElementIter.FamilySymbols(RevitDoc, FamilyBuiltInCategory, family.Id);
                if (familySymbols != null && familySymbols.Count > 0)
                    return familySymbols.Find(symbol => symbol.Name == symbolName);
            }
            catch
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Sets additional parameters to the families which are being generated.
        /// </summary>
        protected void SetAdditionalParameters(Document familyDocument, List<FamilyType> familyTypes, string symbolName, List<KeyValueItem> additionalProps)
        {
            RevitAdditionalParameters.SetAdditionalParameters(familyDocument, RevitApp, familyTypes, symbolName, additionalProps);
        }

        /// <summary>
        /// The inner transactions for family creation and placement all run in one group, and
        /// Assimilate merges them into a single undo step. A false result from
        /// CreateFamilyInstances skips Assimilate, so the group is disposed unfinished and false is
        /// returned, with statusMsg holding whatever that call wrote.
        /// </summary>
        public bool AddProduct(out string statusMsg, bool oneInstanceOnly = false)
        {
            statusMsg = string.Empty;

            // Declared outside the try so the catch can still reach the group and roll it back.
            TransactionGroup transGroup = null;
            var progressViewRunner = new ProgressViewRunner(() => new ProgressbarView("Creating the families...", null));
            try
            {
                if (productToInsert == null)
                {
                    statusMsg = "Product insert failed.";
                    return false;
                }

                using (transGroup = new TransactionGroup(RevitDoc, "Insert " + FamilyName))
                {
                    transGroup.Start();

                    // Runs before the symbol lookup because it may change FamilyName to a suffixed
                    // form, which the lookup, family creation and the group's later steps then
                    // use.
                    RenameFamily();

                    var productVariant = GetProductVariant();
                    FamilySymbol familySymbol = null;
                    if (productVariant != null)
                    {
                        familySymbol = RevitUtils.GetFamilySymbolWithFamilyAndVariantName(RevitUiDoc.Document, FamilyName, productVariant.ProductCodeAll);
                    }

                    // Reuse path: registering the name and category is enough for
                    // CreateFamilyInstances to find the symbol without building a family.
                    if (familySymbol != null)
                    {
                        Families.Add(FamilyName);
                        FamilyBuiltInCategory = familySymbol.BuiltInCategoryValue();
                    }
                    else
                    {
                        // The progress view is shown only while a new family is built; the catch
                        // stops it again in case the throw below skips the Stop call.
                        progressViewRunner.Start(1000);
                        if (!CreateFamily(ProductDataSettings(), ref statusMsg))
                            throw new Exception("Family creation failed. " + statusMsg);
                        progressViewRunner.Stop(2000);
                    }

                    if (CreateFamilyInstances(ref statusMsg, oneInstanceOnly))
                    {
                        transGroup.Assimilate();
                        return true;
                    }
                }
            }
            catch
            {
                // Stopping is attempted even if the view never started; any error from it is
                // ignored so the rollback below still runs.
                try
                {
                    progressViewRunner.Stop(2000);
                }
                catch
                {
                }

                // Family creation failure throws on purpose, so that everything grouped since
                // Start is discarded, by the using block's dispose or here.
                if (transGroup != null && transGroup.IsValidObject && transGroup.HasStarted())
                    transGroup.RollBack();
            }

            return false;
        }

        /// <summary>
        /// Loads a family to the project.
        /// </summary>
        public virtual Family LoadFamily(string path, string familyName = "")
        {
            // Declared outside the try so the catch can roll back a transaction that was already
            // started.
            Transaction transaction = null;
            try
            {
                // Without a given name, the file name minus its extension is used; for example
                // "Families/Valve.rfa" gives "Valve".
                string name = string.IsNullOrEmpty(familyName) ? Path.GetFileNameWithoutExtension(path) : familyName;
                Family family = RevitUiDoc.GetFamilyWithName(name);
                // A family already in the project under that name is reused without opening a
                // transaction, and its category still replaces FamilyBuiltInCategory.
                if (family != null)
                {
                    FamilyBuiltInCategory = family.BuiltInCategoryValue();
                    Families.Add(name);
                    return family;
                }

                using (transaction = new Transaction(RevitDoc, "Load family " + name + "."))
                {
                    transaction.Start();
                    // A false result from Document.LoadFamily becomes an exception, so the catch
                    // rolls the transaction back and the method returns null.
                    if (!RevitUiDoc.Document.LoadFamily(path, out family))
                    {
                        throw new Exception("Family " + name + " load failed.");
                    }
                    // Renaming makes the loaded family carry the requested name, which can differ
                    // from the file name.
                    family.Name = name;
                    transaction.Commit();
                    FamilyBuiltInCategory = family.BuiltInCategoryValue();
                    Families.Add(name);

                    return family;
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                    transaction.RollBack();
            }

            return null;
        }

        /// <summary>
        /// Renames a family if a family with the same name but a different class id already exists.
        /// </summary>
        public virtual void RenameFamily()
        {
            // A usable name is kept as it is; otherwise a four-digit counter is appended. Example:
            // with a conflicting "Valve", the loop tries "Valve_0001", then "Valve_0002", and so
            // on until ValidateFilename accepts one. "Valve_" becomes "Valve_0001" without a
            // second underscore, and past 9999 the format yields five digits, as in "Valve_10000".
            if (ValidateFilename(FamilyName))
                return;

            string name;
            int suffixNameModifier = 1;

            // Finds the first name with a numeric suffix that can be used.
            do
            {
                name = string.Format(FamilyName.EndsWith("_") ? "{0}{1}" : "{0}_{1}", FamilyName, (suffixNameModifier++).ToString("0000"));
            } while (!ValidateFilename(name));

            FamilyName = name;
        }

        /// <summary>
        /// Builds a new family from the product settings, using templates from the FamilyTemplates
        /// folder beside the executing assembly. Setup problems return false with a status message.
        /// A null settings object throws into the catch, which leaves statusMsg unchanged and
        /// returns false.
        /// </summary>
        public virtual bool CreateFamily(CProductDataSettings productDataSettings, ref string statusMsg)
        {
            Transaction transaction = null;
            try
            {
                if (productDataSettings == null)
                    throw new Exception("Create family: No settings defined");

                var executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (executingDir == null)
                {
                    statusMsg = "Unknown assembly location";
                    return false;
                }

                var folder = Path.Combine(executingDir, FamilyTemplatesFolder);
                if (!Directory.Exists(folder))
                {
                    statusMsg = "Missing family templates.";
                    return false;
                }

                // The 2D symbol file is downloaded only when the product has both an rfa file name
                // and a series id; its local path goes into the settings for the creator to use.
                if (!string.IsNullOrEmpty(productToInsert.Symbol2D.RfaFilename) &&
                     !string.IsNullOrEmpty(productToInsert.Symbol2D.SeriesId))
                {
                    var rfaPath = Product2DSymbols.Download2DSymbolRfaFile(productToInsert.Symbol2D.RfaFilename,
                        productToInsert.Symbol2D.SeriesId, RevitApp, CustomerSpecificData.ApplicationName);
                    productDataSettings.ParametricSymbolRfaPath = rfaPath;
                }

                using (transaction = new Transaction(RevitDoc, "Create family"))
                {
                    transaction.Start();

                    CFamilyCreator creator = new CFamilyCreator(RevitApp, RevitDoc, folder, "Consolas", 1.161);

                    FamilySymbol newSymbol = null;
                    // The open transaction is handed to the creator, which works inside it.
                    // Success is judged from operationResult rather than from exceptions.
                    COperationResult operationResult = creator.CreateFamily(productDataSettings, transaction, ref newSymbol);
                    
                    // Each message is appended to statusMsg as "objectId: description" plus a
                    // newline, so two messages give two lines added after any earlier text. The
                    // transaction is rolled back before false is returned.
                    if (operationResult.result == COperationResult.ResultType.FAILED)
                    {
                        transaction.RollBack();
                        foreach (var message in operationResult)
                            statusMsg += message.objectId + ": " + message.description + Environment.NewLine;
                        return false;
                    }

                    transaction.Commit();
                    // After the commit, the new symbol's category becomes FamilyBuiltInCategory
                    // and RfaName is registered, so Families holds RfaName rather than FamilyName.
                    FamilyBuiltInCategory = newSymbol.BuiltInCategoryValue();
                    Families.Add(productDataSettings.RfaName);

                    return true;
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                    transaction.RollBack();
            }
            return false;
        }

        /// <summary>
        /// Second creation path: the family description is serialized to XML and streamed to
        /// CPluginFamilyCreator, which builds the family itself. No transaction or try is opened
        /// here, so exceptions reach the caller.
        /// </summary>
        public virtual bool CreateFamily(CreateFamily.CreateFamily familyData, out string statusMsg)
        {
            statusMsg = string.Empty;

            string serializedXml = XmlSerializeUtils.SerializeObject(familyData);
            // The XML is encoded as UTF-8, so non-ASCII characters in the family data are kept.
            MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serializedXml));

            CPluginFamilyCreator pluginFamilyCreator = new CPluginFamilyCreator(RevitApp, RevitDoc, stream);
            FamilySymbol newSymbol = pluginFamilyCreator.CreateFamily();
            FamilyBuiltInCategory = newSymbol.BuiltInCategoryValue();
            Families.Add(familyData.RfaName);
            return newSymbol != null;
        }

        /// <summary>
        /// Places instances of the first registered family's symbol whose name equals the variant's
        /// product code, then runs the parameter and system hooks and adds connector instances and
        /// assemblies. GetProductVariant must return a variant here; a null one raises an exception
        /// that the catch turns into the generic failure message.
        /// </summary>
        public virtual bool CreateFamilyInstances(ref string statusMsg, bool oneInstanceOnly = false)
        {
            Transaction transaction = null;
            try
            {
                if (Families == null || Families.Count == 0)
                    return false;

                var famSymbol = GetFamilySymbol(Families.First(), GetProductVariant().ProductCodeAll);
                if (famSymbol == null)
                    return false;

                if (SetFamilyParameters)
                    SetFamilyParams();

                // The instance recorded through SetRemovableInstanceId is removed before the new
                // ones are placed.
                RevitUtils.DeleteInstanceAndFittings(RevitUiDoc, removableInstanceId);

                var instanceCreator = new CInstanceCreator(RevitApp, RevitUiDoc, famSymbol);
                List<Element> elements = null;

                // If the family is a bend silencer we need to place it on top of the bend
                transaction = new Transaction(RevitDoc, "is bend silencer check");
                // The check places a test instance, so it needs an open transaction. The bend
                // branch commits that transaction together with the installed silencer. The other
                // branch rolls it back, which also discards anything the check left, before normal
                // placement starts.
                transaction.Start();
                if (this.IsBendSilencer(famSymbol))
                {
                    // The bend-silencer path casts both this service and productToInsert to their
                    // ventilation types. Outside the try below, a failed cast of this service
                    // falls to the outer catch. The transaction is then rolled back when it is
                    // disposed.
                    RevitVentilationProductService productService = (RevitVentilationProductService)this;
                    try
                    {
                        // The elbow is fetched by the unique id stored on the silencer product. A
                        // failed cast or install rolls the check transaction back and sets the
                        // status message.
                        FamilyInstance elbow = (FamilyInstance)RevitUiDoc.Document.GetElement(((Silencer)productToInsert).ElbowDuctUniqueId);
                        elements = productService.InstallBendSilencer(famSymbol, elbow);
                        if (elements != null) {
                            transaction.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        transaction.RollBack();
                        statusMsg = "Family instance creation failed.";
                    }
                }
                else
                {
                    transaction.RollBack();
                    // Normal placement runs after the check transaction has been rolled back;
                    // oneInstanceOnly is passed straight to the placement routine.
                    elements = instanceCreator.placeInstances(oneInstanceOnly);
                    // Esc at the first point places nothing: an empty list.
                    if (elements == null || elements.Count == 0)
                        return false;
                }

                // Null entries are skipped, and each placed element is appended after any
                // instances already in FamilyInstances.
                foreach (var instance in elements.Where(instance => instance != null))
                    FamilyInstances.Add(instance as FamilyInstance);

                // The hooks run only after placement so that they can work on the filled
                // FamilyInstances list.
                SetFamilyInstanceParams();
                SetFamilyInstanceSystems();

                if (ConnectorCreator != null)
                {
                    // Create extra 2D sewer/wet connectors
                    foreach (FamilyInstance instance in FamilyInstances)
                    {
                        List<FamilyInstance> viewSpecificFamilies;
                        // Each connector call overwrites statusMsg, so after the loop it holds the
                        // last call's message. Each instance is then grouped with its connector
                        // instances when assemblyName is set.
                        ConnectorCreator.CreateConnectorFamilyInstances(instance, out viewSpecificFamilies, out statusMsg);
                        CreateRevitAssembly(instance, viewSpecificFamilies);
                    }
                }
                return true;
            }
            catch
            {
                statusMsg = "Family instance creation failed.";
            }
            finally
            {
                transaction?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Places one instance at a given location and level without picking points. With neither
        /// name given, the first symbol of the first registered family is used. A family name
        /// without a symbol name fails at once. Otherwise the symbol is matched by exact name among
        /// familyName's symbols.
        /// </summary>
        public virtual bool CreateFamilyInstance(RevitFamilyInstanceLocation location, Level level, out List<ElementId> elementIds, out ElementId categoryId, out string statusMsg, string familyName = "", string symbolName= "")
        {
            elementIds = new List<ElementId>();
            categoryId = null;
            statusMsg = string.Empty;
            Transaction transaction = null;

            try
            {
                FamilySymbol famSymbol;
                if (string.IsNullOrEmpty(familyName) && string.IsNullOrEmpty(symbolName))
                {
                    famSymbol = GetFamilySymbols(Families.First()).First();
                }
                else if (!string.IsNullOrEmpty(familyName) && string.IsNullOrEmpty(symbolName))
                {
                    statusMsg = "Unknown family symbol";
                    return false;
                }
                else
                {
                    // Specific family symbol provided
                    famSymbol = GetFamilySymbols(familyName).Find(symbol => symbol.Name == symbolName);
                }

                if (famSymbol == null)
                {
                    statusMsg = "Family symbol is null.";
                    return false;
                }

                if (SetFamilyParameters)
                    SetFamilyParams();

                using (transaction = new Transaction(RevitDoc, "Create family instance"))
                {
                    transaction.Start();

                    var creationDataList = new List<FamilyInstanceCreationData>
                    {
                        new FamilyInstanceCreationData(location.Location, famSymbol, level, StructuralType.NonStructural)
                    };

                    // The call returns the ids of the created instances; with a single creation
                    // item only the first id is taken.
                    var ids = RevitDoc.Create.NewFamilyInstances2(creationDataList).First();
                    var instance = RevitDoc.GetElement(ids) as FamilyInstance;
                    if (instance == null)
                    {
                        transaction.RollBack();
                        return false;
                    }
                    transaction.Commit();

                    // The new instance goes into slot 0, replacing any earlier first entry rather
                    // than appending, so the rotation and hooks below act on this instance.
                    if (!FamilyInstances.Any())
                        FamilyInstances.Add(instance);
                    else
                        FamilyInstances[0] = instance;

                    elementIds.Add(ids);
                }

                // Orientation and parameters are applied in a second transaction after the
                // instance is committed. If this step fails, the catch rolls back only this second
                // transaction, so the placed instance stays in the model.
                using (transaction = new Transaction(RevitDoc, "Set family instance"))
                {
                    transaction.Start();

                    CInstanceCreator.rotateInstance(FamilyInstances.First(), location.HandOrientation, location.Normal);

                    categoryId = FamilyInstances.First().Category.Id;
                    SetFamilyInstanceParams();
                    SetFamilyInstanceSystems();

                    transaction.Commit();
                }

                if (ConnectorCreator != null)
                {
                    // Create extra 2D sewer/wet connectors
                    foreach (FamilyInstance fi in FamilyInstances)
                    {
                        List<FamilyInstance> viewSpecificFamilies;
                        ConnectorCreator.CreateConnectorFamilyInstances(fi, out viewSpecificFamilies, out statusMsg);
                        // Connector instance ids follow the main instance id, so callers receive
                        // every element created here.
                        elementIds.AddRange(viewSpecificFamilies.Select(instance => instance.Id));
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                    transaction.RollBack();
                // The exception text is appended on a new line after the generic failure text.
                statusMsg = "Family instance creation failed." + Environment.NewLine + ex.Message;
            }

            return false;
        }

        public abstract void SetFamilyInstanceParams();

        public abstract void SetFamilyInstanceSystems();

        public abstract void SetFamilyParams();

        public void SetRemovableInstanceId(string instanceId) => removableInstanceId = instanceId;

        /// <summary>
        /// Stores metadata of placed product to each family instance.
        /// </summary>
        public virtual bool SetFamilyInstancesMetaData<T>(T product)
        {
            try
            {
                foreach (FamilyInstance instance in FamilyInstances)
                    instance.SetMetaData(CustomerSpecificData.XRecordVariableName, XmlSerializeUtils.SerializeObject(product));
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores metadata of placed product to family template.
        /// </summary>
        public virtual bool SetFamilyMetaData<T>(T product)
        {
            try
            {
                FamilyInstances.First().Symbol.Family.SetMetaData(CustomerSpecificData.XRecordVariableName, XmlSerializeUtils.SerializeObject(product));
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives the family a symbol named symbolName. The first symbol whose name contains
        /// "Template" is renamed, and the method returns true at once. Only when no such symbol
        /// exists is the last symbol duplicated under the new name. An existing symbol with exactly
        /// that name returns false without change, as do an empty name and a family without
        /// symbols.
        /// </summary>
        public virtual bool AddFamilySymbol(string familyName, string symbolName)
        {
            Transaction transaction = null;
            try
            {
                if (string.IsNullOrEmpty(symbolName))
                    return false;

                var famSymbols = GetFamilySymbols(familyName);
                if (famSymbols == null || !famSymbols.Any())
                    return false;

                foreach (var tFamSymbol in famSymbols.Where(symbol => symbol.Name.Contains("Template")))
                {
                    using (transaction = new Transaction(RevitDoc, "Rename family symbol"))
                    {
                        transaction.Start();
                        tFamSymbol.Name = symbolName;
                        transaction.Commit();
                    }
                    return true;
                }

                if (famSymbols.Exists(symbol => symbol.Name == symbolName))
                    return false;

                using (transaction = new Transaction(RevitDoc, "Duplicate family symbol"))
                {
                    transaction.Start();
                    famSymbols.Last().Duplicate(symbolName);
                    transaction.Commit();
                }
                return true;
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                    transaction.RollBack();
                return false;
            }
        }

        /// <summary>
        /// For each set, the family is opened for editing. Each listed parameter is fetched by name
        /// or else added as a plugin parameter, in its own transaction. The edited family is then
        /// loaded back into the project with FamilyLoadOptions. A null list does nothing. Any
        /// exception ends the whole run; the rollback reaches only the transaction held at that
        /// moment, and sets already loaded back keep their new parameters.
        /// </summary>
        public void AddFamilyParams(List<RevitParameterSet> parameterSetList = null)
        {
            if (parameterSetList == null)
                return;

            Transaction transaction = null;
            try
            {
                foreach (var parameterSet in parameterSetList)
                {
                    var familyDoc = RevitDoc.EditFamily(parameterSet.Family);

                    foreach (var parameter in parameterSet.Parameters)
                    {
                        using (transaction = new Transaction(familyDoc, "Create family parameters"))
                        {
                            transaction.Start();
                            var famParam = (familyDoc.FamilyManager.get_Parameter(parameter.Name) ?? familyDoc.FamilyManager.AddPluginParameter(parameter.Name, parameter.Group, parameter.Type, parameter.IsInstance));
                            transaction.Commit();
                        }
                    }

                    familyDoc.LoadFamily(RevitDoc, new FamilyLoadOptions());
                }
            }
            catch
            {
                if (transaction != null && transaction.IsValidObject && transaction.HasStarted())
                {
                    transaction.RollBack();
                }
            }
        }

        /// <summary>
        /// Gathers the main instance and its non-null connector instances and passes them to
        /// RevitAssembly.Create under a unique name derived from assemblyName, with the main
        /// instance's category id. Without an assemblyName or a connector list it returns silently.
        /// Any error is swallowed, so callers cannot tell whether an assembly was made.
        /// </summary>
        public void CreateRevitAssembly(FamilyInstance familyInstance, List<FamilyInstance> familyInstances)
        {
            try
            {
                if (string.IsNullOrEmpty(assemblyName) || familyInstances == null)
                    return;

                var elementIds = new List<ElementId> { familyInstance.Id };
                elementIds.AddRange(familyInstances.Where(instance => instance != null).Select(instance => instance.Id));

                // Every assembly need a unique name
                var assemblyUniqueName = RevitAssembly.GetUniqueName(RevitUiDoc, assemblyName);

                RevitAssembly.Create(RevitUiDoc, elementIds, familyInstance.Category.Id, assemblyUniqueName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Use to update additional params of family instances after product has inserted into the revit model by creating family.
        /// </summary>        
        public void UpdateAdditionalParamsToInstance(FamilyInstance instance, List<KeyValueItem> additionalProperties)
        {
            try
            {
                using (Transaction transaction = new Transaction(RevitUiDoc.Document, "update additional parameters"))
                {
                    transaction.Start();
                    var paramUtil = new CElementParameters(instance);
                    foreach (KeyValueItem item in additionalProperties)
                    {
                        if (item.Shared)
                        {
                            Guid guid = new Guid(item.Guid);
                            Parameter param = instance.get_Parameter(guid);
                            if (param != null)
                            {
                                param.Set(item.Value);
                            }
                        }
                        else
                        {
                            Parameter param = instance.LookupParameter(item.Item);
                            if (param != null)
                            {
                                param.Set(item.Value);
                            }
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Failed to update additional instance parameters.", CustomerSpecificData.ApplicationName);
            }
        }

        /// <summary>
        /// Returns the folder which contains 2D symbol rfa files.
        /// The configured symbol database path will be used if provided.
        /// Location of the "2DSymbols" folder will be return if no 2D symbol path is configurated.
        /// </summary>
        protected string Get2DSymbolFolder()
        {
            return !string.IsNullOrEmpty(CustomerSpecificData.SymbolDbPath)
                ? CustomerSpecificData.SymbolDbPath
                : Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "2DSymbols");
        }

        /// <summary>
        /// Returns name of the database dictionary file.
        /// </summary>
        protected string Get2DSymbolDictionary()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MagiMcs.ddq");
        }

        /// <summary>
        /// Decides by trial placement. The symbol is activated, since Revit needs an active symbol
        /// before placing it. A test instance is placed far from the model, the document is
        /// regenerated, and the Z axes of its end connectors are compared. The caller must have a
        /// transaction open, and only symbols of the checked category get this far.
        /// </summary>
        private bool IsBendSilencer(FamilySymbol famSymbol)
        {
            // Check if family instance belongs to ducts
            if (famSymbol.Category.Id.Value != -2008016) return false;
            famSymbol.Activate();

            // Place family instance far away from everything, so that it doesn't affect the model
            FamilyInstance testInstance = famSymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), famSymbol, StructuralType.NonStructural);
            if (testInstance == null) return false;

            // Regenerate document so that locationcurves and connectors are updated
            famSymbol.Document.Regenerate();

            // The end connectors of a bend silencer are not parallel
            var connectors = BelviLixMgr.GetEndConnectors(testInstance);
            if (connectors == null) return false;
            // For unit axes, the length of the cross product is the sine of the angle between
            // them, so a value near zero means parallel. Example: (1,0,0) and (-1,0,0) give 0, a
            // straight part, so false; (1,0,0) and (0,1,0) give 1, a bend. When false is returned,
            // the caller's rollback removes the test instance.
            if (connectors[0].CoordinateSystem.BasisZ.CrossProduct(connectors[1].CoordinateSystem.BasisZ).GetLength() < (0.0001))
                return false;

            // Delete the test family instance
            famSymbol.Document.Delete(testInstance.Id);
            return true;
        }

        /// <summary>
        /// Returns true if given rfaName could be used. If another product with a different class ID uses the given name,
        /// the given name should be renamed.
        /// </summary>
        private bool ValidateFilename(string rfaName)
        {
            var families = RevitUtils.GetFamiliesWithName(RevitDoc, rfaName).ToList();
            foreach (Family family in families)
            {
                var familySymbols = family.GetFamilySymbolIds();
                foreach (var familySymbolId in familySymbols)
                {
                    var familySymbol = RevitUiDoc.Document.GetElement(familySymbolId);
                    var paramUtil = new CElementParameters(familySymbol);
                    int currClassId = 0;
                    paramUtil.tryGetValue<int>(CParamId.PartTypeId, ref currClassId);
                    if (currClassId != partClassId)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The converse check: true as soon as any symbol of a family with that name has a
        /// PartTypeId equal to partClassId; false when no family has the name or none of its
        /// symbols matches.
        /// </summary>
        private bool ContainsSameClassId(string rfaName)
        {
            var families = RevitUtils.GetFamiliesWithName(RevitDoc, rfaName).ToList();
            if (!families.Any())
            {
                return false;
            }

            foreach (Family family in families)
            {
                var familySymbols = family.GetFamilySymbolIds();
                foreach (var familySymbolId in familySymbols)
                {
                    var familySymbol = RevitUiDoc.Document.GetElement(familySymbolId);
                    var paramUtil = new CElementParameters(familySymbol);
                    int currClassId = 0;
                    paramUtil.tryGetValue<int>(CParamId.PartTypeId, ref currClassId);
                    if (currClassId == partClassId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
