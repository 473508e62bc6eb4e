/*
 * Builds and edits Revit family documents for product content. It loads annotation symbols into
 * family documents, nests operation-area families into a host family and wires up their
 * parameters, adds arrow annotations to front and left views, and saves and closes family files.
 * The constructors store the Revit application, an optional project document and qb pointer, the
 * template folder and text settings, reset the option flags, and then call init. The static
 * helpers work only on the documents passed to them and touch no instance state. Several of them
 * place instances or set parameters directly, so they need an open transaction unless they start
 * one themselves. Dispose resets the global family-editor ribbon flag and clears the static
 * parameter-list pointer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Welvidor;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.FamilyDocument;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.SymbolUtils;

namespace Welvidor.RevitCommonUtils
{
	public partial class CFamilyCreator : IDisposable
		{
			/// <summary>
			/// Static, so every instance shares one value, and any instance's disposal sets it to
			/// null for all of them.
			/// </summary>
			public static unsafe CWszArray* acceptedQmdParamsOfAllSizes;

			private bool m_generateHighDetailModels;
			private bool m_generateLowDetailModels;
			private bool m_dropNonExistingLODQmodelItems;
			private bool m_removeQpdData;
			/// <summary>
			/// Backs the static isRevitTypeCatalogUsed property. Every constructor resets it to
			/// false, so creating a new creator clears a value set through an earlier one.
			/// </summary>
			private static bool s_isRevitTypeCatalogUsed;
			private bool m_createAllTypes;
			private Autodesk.Revit.ApplicationServices.Application m_app;
			private Document m_project;
			private string m_templateFolder;
			/// <summary>
			/// Native data pointer stored as given. It stays null when the constructor used takes
			/// no qb argument.
			/// </summary>
			private unsafe CQbase* m_qb;
			private CProductFamily m_productFamily;
			private List<CProductFamily> m_productFamilies;
			/// <summary>
			/// Handle of the window that was active when the creator was constructed; it is not
			/// refreshed later.
			/// </summary>
			private unsafe HWND__* m_hwnd;
			/// <summary>
			/// Only the constructor taking isPartiallyQbData can make this true; the other
			/// constructors leave or set it false.
			/// </summary>
			private bool m_isPartiallyQbData;
			private string m_appVersionNumber;
			private string m_revitTypeCatalogContents;
			private string m_fontFamily;
			private double m_widthFactor;

			/// <summary>
			/// Overload without a project document or qb data, so m_project and m_qb keep their
			/// null defaults.
			/// </summary>
			public unsafe CFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, string templateFolder, string fontFamily, double widthFactor)
			{
				m_app = application;
				m_templateFolder = templateFolder;
				m_qb = null;
				m_productFamily = null;
				m_productFamilies = null;
				// Captured once here; a window activated later is not seen by this creator.
				m_hwnd = Module1.GetActiveWindow();
				m_appVersionNumber = "2027.0";
				generateHighDetailModels = false;
				generateLowDetailModels = false;
				removeQpdData = false;
				isRevitTypeCatalogUsed = false;
				m_revitTypeCatalogContents = null;
				// This is a static flag on FamilyDocumentLoader, so constructing any creator
				// resets it to false for every caller in the process.
				FamilyDocumentLoader.IsFamilyEditorUIRibbonsVisibleAtProject = false;
				m_fontFamily = fontFamily;
				m_widthFactor = widthFactor;
				// init runs after every field is assigned, so the template folder, text settings
				// and flags are already in place when it executes.
				init();
			}

			/// <summary>
			/// Overload that also takes the native qb pointer and records whether that data is only
			/// partial. The pointer is stored, not copied, so it must stay valid for the creator's
			/// lifetime.
			/// </summary>
			public unsafe CFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, Document project, string templateFolder, CQbase* qb, [MarshalAs(UnmanagedType.U1)] bool isPartiallyQbData, string fontFamily, double widthFactor)
			{
				m_app = application;
				m_project = project;
				m_templateFolder = templateFolder;
				m_qb = qb;
				m_productFamily = null;
				m_hwnd = Module1.GetActiveWindow();
				m_isPartiallyQbData = isPartiallyQbData;
				m_appVersionNumber = "2027.0";
				generateHighDetailModels = false;
				generateLowDetailModels = false;
				removeQpdData = false;
				isRevitTypeCatalogUsed = false;
				m_revitTypeCatalogContents = null;
				FamilyDocumentLoader.IsFamilyEditorUIRibbonsVisibleAtProject = false;
				m_fontFamily = fontFamily;
				m_widthFactor = widthFactor;
				init();
			}

			/// <summary>
			/// Project-bound overload without qb data; m_qb keeps its default of null and the
			/// partial-data flag is set to false.
			/// </summary>
			public unsafe CFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, Document project, string templateFolder, string fontFamily, double widthFactor)
			{
				m_app = application;
				m_project = project;
				m_templateFolder = templateFolder;
				m_productFamily = null;
				m_hwnd = Module1.GetActiveWindow();
				m_isPartiallyQbData = false;
				m_appVersionNumber = "2027.0";
				generateHighDetailModels = false;
				generateLowDetailModels = false;
				removeQpdData = false;
				isRevitTypeCatalogUsed = false;
				m_revitTypeCatalogContents = null;
				FamilyDocumentLoader.IsFamilyEditorUIRibbonsVisibleAtProject = false;
				m_fontFamily = fontFamily;
				m_widthFactor = widthFactor;
				init();
			}

			/// <summary>
			/// Same as the previous overload but stores the qb pointer; the partial-data flag is
			/// still forced to false.
			/// </summary>
			public unsafe CFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, Document project, string templateFolder, CQbase* qb, string fontFamily, double widthFactor)
			{
				m_app = application;
				m_project = project;
				m_templateFolder = templateFolder;
				m_qb = qb;
				m_productFamily = null;
				m_hwnd = Module1.GetActiveWindow();
				m_isPartiallyQbData = false;
				m_appVersionNumber = "2027.0";
				generateHighDetailModels = false;
				generateLowDetailModels = false;
				removeQpdData = false;
				isRevitTypeCatalogUsed = false;
				m_revitTypeCatalogContents = null;
				FamilyDocumentLoader.IsFamilyEditorUIRibbonsVisibleAtProject = false;
				m_fontFamily = fontFamily;
				m_widthFactor = widthFactor;
				init();
			}

			/// <summary>
			/// Runs on explicit disposal. It resets the process-wide ribbon flag, then performs the
			/// same pointer cleanup that Dispose(false) does.
			/// </summary>
			private void releaseManaged()
			{
				FamilyDocumentLoader.IsFamilyEditorUIRibbonsVisibleAtProject = false;
				releaseUnmanaged();
			}

			/// <summary>
			/// Only clears the static pointer; because that pointer is shared, this affects every
			/// instance.
			/// </summary>
			private unsafe void releaseUnmanaged()
			{
				acceptedQmdParamsOfAllSizes = null;
			}

			/// <summary>
			/// Convenience overload that passes a null dictionary by reference to the
			/// three-argument CreateFamily.
			/// </summary>
			public FamilySymbol CreateFamily(CProductFamily productFamily, Transaction projDocTr)
			{
				IDictionary dictionary = null;
				return CreateFamily(productFamily, projDocTr, ref dictionary);
			}

			/// <summary>
			/// Fixed value; every caller gets 2, regardless of instance state.
			/// </summary>
			public static int familyConversionFormat()
			{
				const int result = 2;
				return result;
			}

			public static string excludeAppCode()
			{
				const string result = "MRV260";
				return result;
			}

			/// <summary>
			/// Starts as the string set by every constructor; the setter lets callers override it
			/// afterwards.
			/// </summary>
			public string appVersionNumber
			{
				get
				{
					return m_appVersionNumber;
				}
				set
				{
					m_appVersionNumber = value;
				}
			}

			/// <summary>
			/// All option flags start false. The constructors reset the high-detail, low-detail and
			/// qpd flags explicitly, and the createAllTypes and dropNonExistingLODQmodelItems
			/// fields keep their default.
			/// </summary>
			public bool generateHighDetailModels
			{
				// U1 marshals the bool as a single byte for native callers; the same attribute
				// pair is used on every flag property below.
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return m_generateHighDetailModels;
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					m_generateHighDetailModels = value;
				}
			}

			public bool generateLowDetailModels
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return m_generateLowDetailModels;
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					m_generateLowDetailModels = value;
				}
			}

			public bool dropNonExistingLODQmodelItems
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return m_dropNonExistingLODQmodelItems;
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					m_dropNonExistingLODQmodelItems = value;
				}
			}

			public bool removeQpdData
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return m_removeQpdData;
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					m_removeQpdData = value;
				}
			}

			/// <summary>
			/// Static property, so a value set through it is seen by all creators until the next
			/// constructor resets it.
			/// </summary>
			public static bool isRevitTypeCatalogUsed
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return s_isRevitTypeCatalogUsed;
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					s_isRevitTypeCatalogUsed = value;
				}
			}

			public bool createAllTypes
			{
				[return: MarshalAs(UnmanagedType.U1)]
				get
				{
					return m_createAllTypes;
				}
				[param: MarshalAs(UnmanagedType.U1)]
				set
				{
					m_createAllTypes = value;
				}
			}

			/// <summary>
			/// Loads a 2D annotation family for a native symbol into a family document, then hands
			/// its single type to the placement overload. If no family with the symbol's name
			/// exists yet, it first builds one from the symbol. Returns false and shows a message
			/// when loading fails or the family has a type count other than one. rfa3DDoc is not
			/// reassigned here; the ref is only forwarded.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			public static unsafe bool placeSymbolTo3DRFA(ref Document rfa3DDoc, CMcSymbolModel* mcsSymbol, string mrvContentFolder, XYZ symbolOrigin, XYZ symbolDirection, ref FamilyInstance symbolInstance, View view, [MarshalAs(UnmanagedType.U1)] bool isKeepTextReadable, string subCategoryName, string fontFamily, double widthFactor)
		{
			CSymbolParser cSymbolParser = null;
			Family family = null;
			string symbolName = null;
			Document document = null;
			AutomaticFamilyLoadOptions automaticFamilyLoadOptions = null;
			Transaction transaction = null;
			Exception ex = null;
			FamilySymbol familySymbol = null;
			List<FamilySymbol> symbols = null;
			string path = null;
			path = mrvContentFolder;
			// Makes the search path point inside a FamilyTemplates folder. For example, "Content"
			// becomes "Content\FamilyTemplates", while a path that already contains
			// FamilyTemplates anywhere is used unchanged.
			if (mrvContentFolder.IndexOf("FamilyTemplates") < 0)
			{
				path = mrvContentFolder + "\\FamilyTemplates";
			}
			cSymbolParser = new CSymbolParser(rfa3DDoc.Application, symbolTemplateType.Annotation, 50.0, path);
			family = null;
			bool familyExists = false;
			symbolName = new string(Module1.hkh(mcsSymbol));
			// The name lookup decides the branch. An existing family is reused and no new family
			// document is built, so document stays null.
			family = CElementIter.findFamily(rfa3DDoc, symbolName);
			document = null;
			if (family == null)
			{
				// Builds a separate family document from the symbol; below, it is loaded into
				// rfa3DDoc and then closed.
				document = cSymbolParser.createSymbol(mcsSymbol, isKeepTextReadable, subCategoryName, fontFamily, widthFactor);
			}
			else
			{
				familyExists = true;
			}
			// The load options object is disposed in whichever of the success or catch paths runs.
			automaticFamilyLoadOptions = new AutomaticFamilyLoadOptions();
			transaction = new Transaction(rfa3DDoc, "place2D");
			using (transaction)
			{
				// The transaction is started and committed at once, so none is open on rfa3DDoc
				// while the family document is loaded into it. It is restarted afterwards for the
				// renames.
				transaction.Start();
				try
				{
					transaction.Commit();
					if (family == null)
					{
						// Closing the source document with false discards it; only the family
						// loaded into rfa3DDoc remains.
						family = document.LoadFamily(rfa3DDoc, automaticFamilyLoadOptions);
						document.Close(false);
					}
					// Reopens the same transaction object for the rename and the type edits that
					// follow. It stays open past the catch block until the Commit below.
					transaction.Start();
					family.Name = symbolName;
					IDisposable disposable = automaticFamilyLoadOptions as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				catch (Exception ex2)
				{
					// Reached on any failure while loading or renaming. The full exception is
					// traced, the user sees a message, the restarted transaction is rolled back if
					// open, and false is returned.
					ex = ex2;
					IDisposable disposable2 = automaticFamilyLoadOptions as IDisposable;
					if (disposable2 != null)
					{
						disposable2.Dispose();
					}
					StaticUtils.traceError(rfa3DDoc.Application, "CFamilyCreator/Load 2D family: " + '\n' + ex.ToString());
					System.Windows.Forms.MessageBox.Show("Error: loading 2D file.", "BelviLix Notice:", System.Windows.Forms.MessageBoxButtons.OK);
					if (transaction.GetStatus() == TransactionStatus.Started)
					{
						transaction.RollBack();
					}
					return false;
				}
				familySymbol = null;
				symbols = new List<FamilySymbol>(family.Symbols());
				// Accepts exactly one type. At this return the transaction is still started and is
				// only ended by leaving the using block.
				if (symbols.Count == 0 || symbols.Count > 1)
				{
					System.Windows.Forms.MessageBox.Show("Error: Too few or too many family symbols (2D).", "BelviLix Notice:", System.Windows.Forms.MessageBoxButtons.OK);
					return false;
				}
				familySymbol = family.LookupSymbol();
				// A newly created family's type takes the symbol name. An existing family's type
				// is instead duplicated under "<name>_2nd", so the placed type is separate from
				// the one already in the document.
				if (!familyExists)
				{
					familySymbol.Name = symbolName;
				}
				else
				{
					familySymbol = familySymbol.Duplicate(familySymbol.Name + "_2nd") as FamilySymbol;
				}
				transaction.Commit();
				// Commits the type changes before delegating, so the overload receives a symbol
				// whose rename or duplication is already committed.
				return placeSymbolTo3DRFA(ref rfa3DDoc, familySymbol, symbolOrigin, symbolDirection, ref symbolInstance, view);
			}
		}

			/// <summary>
			/// Nests an operation-area family file into a host family document, places one instance
			/// of it, and adds and links the parameters that drive its shape and size. Returns the
			/// host unchanged when the matching operation-area info, its shape data or the file is
			/// missing. Returns null after closing the host when loading fails. The method starts
			/// its own "nestRFAs" transaction, so the caller must not already have one open on
			/// familyDocHost.
			/// </summary>
			public static unsafe Document placeOprTo3DRFA(Document familyDocHost, CProductImportedContentInfoSet importedContentInfoSetIn, string rfaFolderPath, short hostType, BuiltInCategory cat)
		{
			FamilySymbol familySymbol = null;
			FamilyInstance familyInstance = null;
			Element element = null;
			Line line = null;
			CParameterManager parameterManager = null;
			FamilyParameter familyParameter = null;
			Parameter parameter = null;

			// Sprinkler categories read the sprinkler operation area; every other category reads
			// the electrical one.
			COperatingAreaInfo operatingAreaInfo = ((cat != BuiltInCategory.OST_Sprinklers) ? (importedContentInfoSetIn.importedContentInfo(ImportedContentType.ElectricalOperationArea) as COperatingAreaInfo) : (importedContentInfoSetIn.importedContentInfo(ImportedContentType.SprinklerOperationArea) as COperatingAreaInfo));
			if (operatingAreaInfo == null || operatingAreaInfo.operatingAreaMMDeg == null)
			{
				return familyDocHost;
			}
			// rfaFolderPath is concatenated directly with the file name, so it must already end
			// with a separator.
			string rfaPath = rfaFolderPath + operatingAreaInfo.injectedFilename;
			if (!File.Exists(rfaPath))
			{
				return familyDocHost;
			}
			// The shape type and the radius and angle arrays are passed unchanged to the parameter
			// builders below.
			short shapeType = operatingAreaInfo.operatingAreaMMDeg.shapeType;
			CFloatArray* oprRadius_mm = operatingAreaInfo.operatingAreaMMDeg.oprRadius_mm;
			CFloatArray* oprAngle_deg = operatingAreaInfo.operatingAreaMMDeg.oprAngle_deg;

			using (Transaction transaction = new Transaction(familyDocHost, "nestRFAs"))
			{
				transaction.Start();
				// Insertion point on the Z axis, a small fixed height above the origin, in Revit's
				// internal feet.
				XYZ origin = new XYZ(0.0, 0.0, 0.006561679790026247);
				Family family = null;
				try
				{
					AutomaticFamilyLoadOptions loadOptions = new AutomaticFamilyLoadOptions();
					familyDocHost.LoadFamily(rfaPath, (IFamilyLoadOptions)loadOptions, out family);
					IDisposable disposable = loadOptions as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				catch (Exception ex)
				{
					// The host document is closed without saving here, so a null return means the
					// caller's document can no longer be used.
					familyDocHost.Close(false);
					familyDocHost.Application.WriteJournalComment("CFamilyCreator/Load generic to family doc\n" + ex.ToString(), false);
					return null;
				}
				if (family != null)
				{
					// The loop keeps the last non-null type, so when the family has several types
					// the final one enumerated is placed.
					using (IEnumerator<FamilySymbol> enumerator = family.Symbols().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							FamilySymbol current = enumerator.Current;
							if (current != null)
							{
								familySymbol = current;
							}
						}
					}
					familyInstance = null;
					// Host type 200 first adjusts two work-plane parameters on the nested family,
					// places the instance on the stored sketch plane, and turns it 90 degrees
					// about the vertical line through the origin. Any other value places it
					// unhosted at the same point.
					if (hostType == 200)
					{
						changeWorkPlaneParameter(ref family);
						element = getHostedElement(familyDocHost, false);
						familyInstance = familyDocHost.NewFamilyInstance(origin, familySymbol, element, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
						line = Line.CreateBound(XYZ.Zero, XYZ.Zero.Add(XYZ.BasisZ.Multiply(2.0)));
						ElementTransformUtils.RotateElement(familyDocHost, familyInstance.Id, line, 1.5707963267948966);
					}
					else
					{
						familyInstance = familyDocHost.NewFamilyInstance(origin, familySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
					}
					if (familyInstance != null)
					{
						// Adds a shared family parameter to the host and associates one of the
						// instance's built-in parameters with it, so the host's parameter controls
						// that instance value.
						CSharedParamId showUnboundedOperationArea = CSharedParamId.ShowUnboundedOperationArea;
						CParameterManager instanceParameterManager = new CParameterManager(familyDocHost);
						try
						{
							parameterManager = instanceParameterManager;
							BuiltInCategory categoryValue = ElemId.GetCategoryValue(familyDocHost.OwnerFamily.FamilyCategory.Id);
							familyParameter = parameterManager.addSharedFamilyParameter(showUnboundedOperationArea, categoryValue, -1);
							parameter = familyInstance.get_Parameter((BuiltInParameter)(-1006205));
							familyDocHost.FamilyManager.AssociateElementParameterToFamilyParameter(parameter, familyParameter);
						}
						finally
						{
							((IDisposable)instanceParameterManager)?.Dispose();
						}
					}
					// Definitions are collected first and added to the placed type afterwards.
					// Sprinklers may also produce shared definitions; other categories produce
					// only family ones.
					List<CFamilyParamDef> familyParamDefs = new List<CFamilyParamDef>();
					List<CSharedParamDef> sharedParamDefs = new List<CSharedParamDef>();
					if (cat == BuiltInCategory.OST_Sprinklers)
					{
						addSprinklerOPRParams(shapeType, oprRadius_mm, oprAngle_deg, cat, familyDocHost.Application, ref familyParamDefs, ref sharedParamDefs);
					}
					else
					{
						addOPRParams(shapeType, oprRadius_mm, oprAngle_deg, cat, ref familyParamDefs);
					}
					if (familySymbol != null)
					{
						CParameterManager symbolParameterManager = new CParameterManager(familyDocHost);
						try
						{
							parameterManager = symbolParameterManager;
							using (List<CFamilyParamDef>.Enumerator enumerator2 = familyParamDefs.GetEnumerator())
							{
								while (enumerator2.MoveNext())
								{
									CFamilyParamDef current2 = enumerator2.Current;
									parameterManager.addFamilyParameter(current2, familySymbol);
								}
							}
							// Shared definitions are added in one batch. Each is then looked up by
							// its GUID to receive its default for this category and, when it names
							// an associated parameter, linked to the type's parameter of that
							// name. Any that cannot be found are skipped.
							if (sharedParamDefs.Count > 0)
							{
								parameterManager.addSharedFamilyParameters(sharedParamDefs, true);
								using (List<CSharedParamDef>.Enumerator enumerator3 = sharedParamDefs.GetEnumerator())
								{
									while (enumerator3.MoveNext())
									{
										CSharedParamDef current3 = enumerator3.Current;
										Guid guid = current3.guid;
										familyParameter = familyDocHost.FamilyManager.get_Parameter(guid);
										if (familyParameter != null)
										{
											familyDocHost.FamilyManager.Set(familyParameter, current3.categoryBinding(cat).defaultValueDouble);
										}
										if (familyParameter != null && current3.associateParm != null)
										{
											Parameter parameter2 = familySymbol.LookupParameter(current3.associateParm.name);
											if (parameter2 != null && familyParameter != null)
											{
												familyDocHost.FamilyManager.AssociateElementParameterToFamilyParameter(parameter2, familyParameter);
											}
										}
									}
								}
							}
						}
						finally
						{
							((IDisposable)symbolParameterManager)?.Dispose();
						}
					}
				}
				// Commits even when the family came back null; in that case nothing was placed and
				// the host is returned as it was.
				transaction.Commit();
				return familyDocHost;
			}
		}

			/// <summary>
			/// Overload that calls the parser-based setSymbolParameters with no parser.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
		public bool setSymbolParameters(FamilySymbol symbol)
		{
			return setSymbolParameters(symbol, (CXmlParser)null);
		}

		/// <summary>
		/// Sets two built-in parameters of the family, the first to 1 and the second to 0. Returns
		/// true when at least one of them exists. A family whose category name is null is left
		/// untouched and yields false. The ref on family is not reassigned here.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool changeWorkPlaneParameter(ref Autodesk.Revit.DB.Family family)
		{
			bool result = false;
			Parameter parameter = null;
			Parameter parameter2 = null;
			if (family.FamilyCategory.Name != null)
			{
				parameter2 = family.get_Parameter((BuiltInParameter)(-1012833));
				if (parameter2 != null)
				{
					parameter2.Set(1);
					result = true;
				}
				parameter = family.get_Parameter((BuiltInParameter)(-1012808));
				if (parameter != null)
				{
					parameter.Set(0);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the sketch plane whose id and unique id were stored in the "SketchPlaneIDs"
		/// family parameter, or null if none matches. With isDelete the parameter is removed after
		/// it is read, so a later call can no longer find that plane.
		/// </summary>
		public static Element getHostedElement(Document _familyDoc, [MarshalAs(UnmanagedType.U1)] bool isDelete)
		{
			ElementClassFilter elementClassFilter = new ElementClassFilter(typeof(SketchPlane));
			FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_familyDoc);
			filteredElementCollector.WherePasses(elementClassFilter);
			IList<Element> sketchPlanes = filteredElementCollector.ToElements();
			string storedId = "";
			string storedUniqueId = "";
			FamilyParameter familyParameter = _familyDoc.FamilyManager.get_Parameter("SketchPlaneIDs");
			if (familyParameter != null)
			{
				// The value is read from the current type and must have the form "id;uniqueId".
				// Both parts must match: "123;abc" selects only a plane whose id text is "123" and
				// whose unique id is "abc".
				string storedIds = _familyDoc.FamilyManager.CurrentType.AsString(familyParameter);
				string[] parts = storedIds.Split(';');
				storedId = parts[0];
				storedUniqueId = parts[1];
				if (isDelete)
				{
					_familyDoc.FamilyManager.RemoveParameter(familyParameter);
				}
			}
			using (IEnumerator<Element> enumerator = sketchPlanes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Element current = enumerator.Current;
					// Ids are compared as text produced by ElemId.ValueToStr, so the stored id
					// must have been written in the same format.
					string idText = ElemId.ValueToStr(current.Id);
					string uniqueId = current.UniqueId;
					if (idText == storedId && uniqueId == storedUniqueId)
					{
						Element result = current;
						return result;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Places the given 2D arrow type in the family's front and left views. When the family
		/// parameters "H_ARR_Ins" and "AirArrow_C" exist, it links the instance's dX and a built-in
		/// parameter to them. Returns false for null inputs or when either view is missing, and
		/// true once both views are handled. It starts no transaction, so the caller must have one
		/// open.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool addCenterArrowsFor3rdPartyRFA(Document familyDocument, FamilySymbol twoDFamilySymbol)
		{
			if (null == twoDFamilySymbol)
			{
				return false;
			}
			if (familyDocument == null)
			{
				return false;
			}
			FamilyInstance familyInstance = null;
			List<Element> list = ElementIter.Elements(familyDocument, (BuiltInCategory)(-2000279));
			CRfaView cRfaView = new CRfaView(familyDocument);
			List<View> views = new List<View>();
			if (null == cRfaView.frontView || null == cRfaView.leftView)
			{
				return false;
			}
			views.Add(cRfaView.frontView);
			views.Add(cRfaView.leftView);
			XYZ origin = new XYZ(0.0, 0.0, 0.0);
			Parameter parameter = null;
			Parameter parameter2 = null;
			Parameter parameter3 = null;
			FamilyParameter familyParameter = familyDocument.FamilyManager.get_Parameter("H_ARR_Ins");
			FamilyParameter familyParameter2 = familyDocument.FamilyManager.get_Parameter("AirArrow_C");
			// i covers exactly the two views added above: 0 is the front view and 1 is the left
			// view.
			for (int i = 0; i < 2; i++)
			{
				// A view without a sketch plane gets one through its origin. The normal is BasisX
				// when the view direction is parallel to X and BasisY when it is parallel to Y,
				// detected by a cross product of length near zero.
				if (null == views[i].SketchPlane)
				{
					XYZ normal = null;
					if (views[i].ViewDirection.CrossProduct(XYZ.BasisX).GetLength() < 1E-05)
					{
						normal = XYZ.BasisX;
					}
					else if (views[i].ViewDirection.CrossProduct(XYZ.BasisY).GetLength() < 1E-05)
					{
						normal = XYZ.BasisY;
					}
					Plane geomPlane = Plane.CreateByNormalAndOrigin(normal, views[i].Origin);
					SketchPlane sketchPlane = SketchPlane.Create(familyDocument, geomPlane);
					views[i].SketchPlane = sketchPlane;
				}
				familyInstance = familyDocument.NewFamilyInstance(origin, twoDFamilySymbol, views[i].SketchPlane, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
				if (null != familyInstance)
				{
					// Sets a built-in parameter of the new instance to a fixed value before the
					// geometry parameters are set.
					parameter = familyInstance.get_Parameter((BuiltInParameter)(-1001808));
					if (null != parameter)
					{
						parameter.Set(24638);
					}
					parameter3 = familyInstance.LookupParameter("dX");
					CElementParameters cElementParameters = new CElementParameters(familyInstance);
					using (cElementParameters)
					{
						// The offset is the distance from the origin to (0, 0, 0.01), which is
						// 0.01 feet, raised to the small fixed minimum if it ever falls below it.
						double offset = XYZ.Zero.DistanceTo(new XYZ(0.0, 0.0, 0.01));
						if (offset < 0.006561679790026247)
						{
							offset = 0.006561679790026247;
						}
						cElementParameters.setValue("dX", offset);
						// Regenerates so that HandOrientation reflects the new instance and its dX
						// before the angle is measured.
						familyDocument.Regenerate();
						// The angle from straight down to the hand direction lies between 0 and π,
						// and values below a threshold just under π get π added. A hand direction
						// along +X gives π/2, which becomes 3π/2; a direction pointing straight up
						// gives π and is kept.
						double angle = XYZ.BasisZ.Negate().AngleTo(familyInstance.HandOrientation);
						if (angle < 3.1101767270538954)
						{
							angle = angle + 3.141592653589793;
						}
						cElementParameters.setValue("ang2D", angle);
						if (null != parameter3 && null != familyParameter)
						{
							familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(parameter3, familyParameter);
						}
						parameter2 = familyInstance.get_Parameter((BuiltInParameter)(-1006205));
						if (null == parameter2)
						{
							// continue only skips the rest of this view's work; the other view is
							// still processed.
							continue;
						}
						if (null == familyParameter2)
						{
							continue;
						}
						familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(parameter2, familyParameter2);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Appends family parameter definitions for an operation area. First comes a byInstance
		/// yes/no switch, then a group of three definitions each for the shape type, three radii,
		/// an angle and a direction. In each group the "_Tp" and plain definitions take the same
		/// default from the input. The trailing-underscore definition's formula chooses between
		/// them by byInstance and carries an associated definition (1C_2S_3D, r1, r2, r3, angle or
		/// direction). Radius entries 0 to 2 and angle entries 0 and 1 are read.
		/// </summary>
		private static unsafe void addOPRParams(short m_oprType, CFloatArray* oprRadius_mm, CFloatArray* oprAngle_deg, BuiltInCategory cat, ref List<CFamilyParamDef> familyParamDefs)
		{
			CFamilyParamDef cFamilyParamDef = null;
			CCategoryBinding cCategoryBinding = null;
			cFamilyParamDef = new CFamilyParamDef("byInstance", FParameterType.GetId("YesNo"), FBuiltInParameterGroup.GetId("PG_GRAPHICS"));
			cFamilyParamDef.categoryBindings.Add(new CCategoryBinding(cat, true, false, "0", ""));
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("1Circ_2Sect_3Diam_Tp", FParameterType.GetId("Integer"), FBuiltInParameterGroup.GetId("PG_GRAPHICS"));
			cCategoryBinding = new CCategoryBinding(cat, false, false, "", "");
			// The shape type default is the input value as given, with no conversion.
			cCategoryBinding.defaultValueInt = m_oprType;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("1Circ_2Sect_3Diam", FParameterType.GetId("Integer"), FBuiltInParameterGroup.GetId("PG_GRAPHICS"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.defaultValueInt = m_oprType;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("1Circ_2Sect_3Diam_", FParameterType.GetId("Integer"), FBuiltInParameterGroup.GetId("PG_GRAPHICS"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.formula = "if(byInstance, 1Circ_2Sect_3Diam, 1Circ_2Sect_3Diam_Tp)";
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("1C_2S_3D", FParameterType.GetId("Integer"), FBuiltInParameterGroup.GetId("PG_GRAPHICS"));
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r1_Tp", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, false, false, "", "");
			// Radii arrive in millimetres and are divided by 304.8 to get Revit feet; for example,
			// 1524 mm gives 5.0.
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 0) / 304.8;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r1", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 0) / 304.8;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r1_", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.formula = "if(byInstance, Op_area_r1, Op_area_r1_Tp)";
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("r1", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r2_Tp", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, false, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 1) / 304.8;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r2", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 1) / 304.8;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r2_", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.formula = "if(byInstance, Op_area_r2, Op_area_r2_Tp)";
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("r2", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r3_Tp", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, false, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 2) / 304.8;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r3", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 2) / 304.8;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_r3_", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.formula = "if(byInstance, Op_area_r3, Op_area_r3_Tp)";
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("r3", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_ang_Tp", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, false, false, "", "");
			// Angles arrive in degrees and are converted to radians; for example, 90 gives π/2,
			// about 1.5708.
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprAngle_deg, 0) * Math.PI / 180.0;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_ang", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprAngle_deg, 0) * Math.PI / 180.0;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_ang_", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.formula = "if(byInstance, Op_area_ang, Op_area_ang_Tp)";
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("angle", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_dir_Tp", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, false, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprAngle_deg, 1) * Math.PI / 180.0;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_dir", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprAngle_deg, 1) * Math.PI / 180.0;
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			familyParamDefs.Add(cFamilyParamDef);
			cFamilyParamDef = new CFamilyParamDef("Op_area_dir_", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
			cCategoryBinding.formula = "if(byInstance, Op_area_dir, Op_area_dir_Tp)";
			cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
			cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("direction", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
			familyParamDefs.Add(cFamilyParamDef);
		}

		/// <summary>
		/// Appends definitions for a sprinkler operation area according to shape type. Type 1 adds
		/// a coverage area; type 2 adds an angle plus the coverage area; type 4 adds shared width
		/// and height definitions. Any other value, including 3, adds nothing.
		/// </summary>
		private static unsafe void addSprinklerOPRParams(short m_oprType, CFloatArray* oprRadius_mm, CFloatArray* oprAngle_deg, BuiltInCategory cat, Autodesk.Revit.ApplicationServices.Application application, ref List<CFamilyParamDef> familyParamDefs, ref List<CSharedParamDef> sharedParamDefs)
		{
			CFamilyParamDef cFamilyParamDef = null;
			CSharedParamDef cSharedParamDef = null;
			CSharedParamDef cSharedParamDef2 = null;
			CCategoryBinding cCategoryBinding = null;
			switch (m_oprType)
			{
			case 1:
			{
				cFamilyParamDef = new CFamilyParamDef("CoverageAreaForRadius", FParameterType.GetId("Area"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
				cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
				// The coverage default is a fixed 100.0, not a value taken from the input.
				cCategoryBinding.defaultValueDouble = 100.0;
				cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
				cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("CoverageArea", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
				familyParamDefs.Add(cFamilyParamDef);
				break;
			}
			case 2:
			{
				cFamilyParamDef = new CFamilyParamDef("Operation Area Angle", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
				cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
				// Only angle entry 0 is used here, converted from degrees to radians as in
				// addOPRParams.
				cCategoryBinding.defaultValueDouble = (double)Module1.hjz(oprAngle_deg, 0) * Math.PI / 180.0;
				cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
				cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("Angle", FParameterType.GetId("Angle"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
				familyParamDefs.Add(cFamilyParamDef);
				cFamilyParamDef = new CFamilyParamDef("CoverageAreaForRadius", FParameterType.GetId("Area"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
				cCategoryBinding = new CCategoryBinding(cat, true, false, "", "");
				cCategoryBinding.defaultValueDouble = 100.0;
				cFamilyParamDef.categoryBindings.Add(cCategoryBinding);
				cFamilyParamDef.associatedFamilyParam = new CFamilyParamDef("CoverageArea", FParameterType.GetId("Length"), FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
				familyParamDefs.Add(cFamilyParamDef);
				break;
			}
			case 4:
			{
				// Width and height come from radius entries 0 and 1, converted from millimetres to
				// feet. Their associateParm names the type parameters "Width" and "Height" that
				// placeOprTo3DRFA links them to.
				cSharedParamDef2 = CParamDefs.instance(application).definition(CSharedParamId.RectangularOperationAreaWidth);
				CCategoryBinding cCategoryBinding4 = cSharedParamDef2.categoryBinding(cat);
				cCategoryBinding4.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 0) / 304.8;
				CAssociatedParam cAssociatedParam2 = new CAssociatedParam();
				cAssociatedParam2.name = "Width";
				cSharedParamDef2.associateParm = cAssociatedParam2;
				sharedParamDefs.Add(cSharedParamDef2);
				cSharedParamDef = CParamDefs.instance(application).definition(CSharedParamId.RectangularOperationAreaHeight);
				CCategoryBinding cCategoryBinding5 = cSharedParamDef.categoryBinding(cat);
				cCategoryBinding5.defaultValueDouble = (double)Module1.hjz(oprRadius_mm, 1) / 304.8;
				CAssociatedParam cAssociatedParam3 = new CAssociatedParam();
				cAssociatedParam3.name = "Height";
				cSharedParamDef.associateParm = cAssociatedParam3;
				sharedParamDefs.Add(cSharedParamDef);
				break;
			}
			}
		}

		/// <summary>
		/// Saves the family document to filePath and then always closes it without saving again,
		/// even when SaveAs throws. Returns false for a null document or a failed save, after
		/// tracing the exception message.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private static bool saveAndClose(Document familyDocument, SaveAsOptions saveAsOpts, string filePath)
		{
			bool saved = true;
			if (familyDocument == null)
			{
				return false;
			}
			try
			{
				familyDocument.SaveAs(filePath, saveAsOpts);
			}
			catch (Exception ex)
			{
				StaticUtils.traceError(familyDocument.Application, "CFamilyCreator::saveAndClose exception: " + ex.Message);
				saved = false;
			}
			finally
			{
				familyDocument.Close(false);
			}
			return saved;
		}

			/// <summary>
			/// Explicit disposal runs releaseManaged, which already calls releaseUnmanaged, and
			/// returns early so that step is not repeated. Disposing with false runs only the
			/// pointer cleanup.
			/// </summary>
			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				if (disposing)
				{
					releaseManaged();
					return;
				}
				releaseUnmanaged();
			}

			/// <summary>
			/// GC.KeepAlive keeps this object reachable until the disposal above has completed.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
				GC.KeepAlive(this);
			}
		}
}
