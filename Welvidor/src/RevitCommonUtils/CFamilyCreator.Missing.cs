using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils
{
	public partial class CFamilyCreator
	{
		/// <summary>
		/// The constructors' common part: loads the parameter definitions (CParamDefs.instance of m_app; a
		/// failure is traced, the families then get no category parameters) and prepares m_productFamilies.
		/// </summary>
		private void init()
		{
			m_productFamilies = new List<CProductFamily>();
			try
			{
				CParamDefs.instance(m_app);
			}
			catch (EParamHandlingException ex)
			{
				StaticUtils.traceError(m_app, "CFamilyCreator::init: parameter definitions: " + ex.Message);
			}
		}

		/// <summary>
		/// Builds the family of the product family in the project m_project and loads it, inside the
		/// project transaction projDocTr (open): chooses the builder by the product family's geometry type
		/// (CFamilyBuilderStatic for isStatic, CFamilyBuilderParametric for isParametric and
		/// isParametric2018), makes its type (addType, which places the 2D symbol too), nests the operating
		/// area (placeOprTo3DRFA), writes the builder's Revit type catalog beside the family when
		/// isRevitTypeCatalogUsed, saves the family under the product's rfa name (familyName, or else its
		/// symbolName; saveAndClose, in a folder of its own under the temp folder) and loads it into the
		/// project; sets the symbol's parameters (setSymbolParameters). typeCatalogData, when not null,
		/// receives the product family's type catalog data by type name. The new FamilySymbol (the family's
		/// type of the product family's symbolName), null on failure (traced).
		/// </summary>
		public unsafe FamilySymbol CreateFamily(CProductFamily productFamily, Transaction projDocTr, ref IDictionary typeCatalogData)
		{
			m_productFamily = productFamily;
			if (!m_productFamilies.Contains(productFamily))
			{
				m_productFamilies.Add(productFamily);
			}
			CFamilyBuilder builder = null;
			if (productFamily.isStatic)
			{
				builder = new CFamilyBuilderStatic(m_app, m_project, m_templateFolder, m_qb, productFamily, m_fontFamily, m_widthFactor);
			}
			else if (productFamily.isParametric || productFamily.isParametric2018)
			{
				builder = new CFamilyBuilderParametric(m_app, m_project, m_templateFolder, m_qb, productFamily, m_fontFamily, m_widthFactor);
			}
			else
			{
				StaticUtils.traceError(m_app, "CFamilyCreator::CreateFamily: product " + productFamily.productId + " is neither static nor parametric");
				return null;
			}
			using (builder)
			{
				builder.generateHighOrLowDetailModels = m_generateHighDetailModels || m_generateLowDetailModels;
				if (!builder.addType(projDocTr))
				{
					if (builder.familyDocument != null)
					{
						builder.familyDocument.Close(false);
					}
					return null;
				}
				Document familyDocument = builder.familyDocument;
				if (productFamily.importedContentInfoSet != null)
				{
					BuiltInCategory category = ElemId.GetCategoryValue(familyDocument.OwnerFamily.FamilyCategory.Id);
					familyDocument = placeOprTo3DRFA(familyDocument, productFamily.importedContentInfoSet, m_templateFolder + Path.DirectorySeparatorChar, productFamily.hostType, category);
					if (familyDocument == null)
					{
						return null;
					}
				}
				string familyName = string.IsNullOrEmpty(productFamily.familyName) ? productFamily.symbolName : productFamily.familyName;
				StaticUtils.RemoveIllegalRfaCharacters(ref familyName);
				string folder = StaticUtils.getTempFileName();
				Directory.CreateDirectory(folder);
				string rfaPath = Path.Combine(folder, familyName + ".rfa");
				try
				{
					if (isRevitTypeCatalogUsed && builder.buildTypeCatlog(m_productFamilies))
					{
						m_revitTypeCatalogContents = builder.revitTypeCatalogContents;
						CTypeCatalogCreator.save(m_revitTypeCatalogContents, Path.ChangeExtension(rfaPath, ".txt"));
					}
					if (typeCatalogData != null && productFamily.typeCatalogDataSet != null)
					{
						typeCatalogData[productFamily.symbolName] = productFamily.typeCatalogDataSet;
					}
					SaveAsOptions saveAsOptions = new SaveAsOptions();
					saveAsOptions.OverwriteExistingFile = true;
					if (!saveAndClose(familyDocument, saveAsOptions, rfaPath))
					{
						return null;
					}
					Family family = null;
					try
					{
						m_project.LoadFamily(rfaPath, new AutomaticFamilyLoadOptions(), out family);
					}
					catch (Exception ex)
					{
						StaticUtils.traceError(m_app, "CFamilyCreator::CreateFamily: loading " + familyName + ": " + ex.Message);
					}
					if (family == null)
					{
						return null;
					}
					FamilySymbol symbol = family.Symbols().FirstOrDefault(s => s.Name == productFamily.symbolName) ?? family.LookupSymbol();
					setSymbolParameters(symbol);
					return symbol;
				}
				finally
				{
					Directory.Delete(folder, true);
				}
			}
		}

		/// <summary>
		/// The entry of the product services: opens the product database of settings (the SourceQb stream,
		/// written to a temp file, with the Dictionary .ddq) in m_qb, makes the product family of the settings'
		/// product (CProductFamily.createProductFamily with the product's own part class, the size of the
		/// variant: VariantID "id;length;width" (GetProductDimensions: Height, Width) picks the product's size of
		/// that width and length, none its first; the rfa name, the type named by ProductCode or else by the
		/// product code of the size, and the ParametricSymbolRfaPath 2D symbol family), then
		/// CreateFamily(productFamily, projDocTr) and sets newSymbol. The result is Failed, with an Error
		/// message for the product id, when the database cannot be opened, the product is not in it, it has no
		/// such size, or no symbol is made.
		/// </summary>
		public unsafe COperationResult CreateFamily(CProductDataSettings settings, Transaction projDocTr, ref FamilySymbol newSymbol)
		{
			COperationResult result = new COperationResult();
			CQbase qb = default(CQbase);
			string qpdPath = StaticUtils.getTempFileName();
			CQbase* ownQb = m_qb;
			try
			{
				if (settings.SourceQb == null)
				{
					result.addMessage(COperationResultMessage.MessageType.Error, settings.ProductID, "No product database given");
					return result;
				}
				File.WriteAllBytes(qpdPath, settings.SourceQb.ToArray());
				if (!QpdUtils.openQb(&qb, settings.Dictionary, qpdPath, true))
				{
					result.addMessage(COperationResultMessage.MessageType.Error, settings.ProductID, "The product database could not be opened");
					return result;
				}
				m_qb = &qb;
				CQbProduct* product = NativeMethods.QB_getProduct(m_qb, settings.ProductID);
				int partClassId = product == null ? -1 : QpdUtils.productPartClassId(product);
				NativeXml.Free(product);
				if (product == null)
				{
					result.addMessage(COperationResultMessage.MessageType.Error, settings.ProductID, "The product is not in the product database");
					return result;
				}
				settings.GetProductDimensions();
				string symbolName = settings.ProductCode ?? "";
				StaticUtils.RemoveIllegalRevitCharacters(ref symbolName);
				string rfaName = settings.RfaName;
				if (rfaName != null)
				{
					StaticUtils.RemoveIllegalRfaCharacters(ref rfaName);
				}
				using (CProductFamily productFamily = CProductFamily.createProductFamily(m_qb, partClassId, settings.ProductID, settings.Width, settings.Height, rfaName, symbolName, settings.ParametricSymbolRfaPath, null, null))
				{
					if (productFamily == null)
					{
						result.addMessage(COperationResultMessage.MessageType.Error, settings.ProductID, "No product family of the product (part class " + partClassId + ", size " + settings.Width + " x " + settings.Height + ")");
						return result;
					}
					if (string.IsNullOrEmpty(productFamily.symbolName))
					{
						string productCode = productFamily.qpdProductCode;
						StaticUtils.RemoveIllegalRevitCharacters(ref productCode);
						productFamily.symbolName = productCode;
					}
					newSymbol = CreateFamily(productFamily, projDocTr);
				}
				if (newSymbol == null)
				{
					result.addMessage(COperationResultMessage.MessageType.Error, settings.ProductID, "The family of the product could not be made");
				}
				return result;
			}
			finally
			{
				m_qb = ownQb;
				StaticUtils.deleteDiskFile(qpdPath);
			}
		}

		/// <summary>
		/// Sets the type parameters of the loaded symbol from the product family
		/// (m_productFamily.setSymbolParameters) and, when xmlParser is given, the plug-in request's
		/// //QModelParams values ("name=value;…") to the symbol's parameters of those names, in the
		/// parameters' display units (the model's mm and degrees). False on failure (traced).
		/// </summary>
		public bool setSymbolParameters(FamilySymbol symbol, CXmlParser xmlParser)
		{
			if (symbol == null)
			{
				return false;
			}
			bool result = m_productFamily == null || m_productFamily.setSymbolParameters(symbol);
			string qModelParams = null;
			if (xmlParser == null || !xmlParser.queryStringValue("//QModelParams", ref qModelParams))
			{
				return result;
			}
			foreach (string pair in qModelParams.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] nameAndValue = pair.Split('=');
				Parameter parameter = nameAndValue.Length == 2 ? symbol.LookupParameter(nameAndValue[0].Trim()) : null;
				if (parameter == null || parameter.IsReadOnly)
				{
					continue;
				}
				string value = nameAndValue[1].Trim();
				double number = 0.0;
				bool isNumber = StaticUtils.StringToDouble(value, ref number);
				try
				{
					if (parameter.StorageType == StorageType.String)
					{
						parameter.Set(value);
					}
					else if (isNumber && parameter.StorageType == StorageType.Double)
					{
						parameter.Set(UnitUtils.ConvertToInternalUnits(number, parameter.GetUnitTypeId()));
					}
					else if (isNumber && parameter.StorageType == StorageType.Integer)
					{
						parameter.Set((int)Math.Round(number));
					}
					else
					{
						StaticUtils.traceError(m_app, "CFamilyCreator::setSymbolParameters: " + pair + " is no value of " + parameter.Definition.Name);
						result = false;
					}
				}
				catch (Exception ex)
				{
					StaticUtils.traceError(m_app, "CFamilyCreator::setSymbolParameters: " + pair + ": " + ex.Message);
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Places one instance of the loaded 2D symbol type in rfa3DDoc at symbolOrigin, turned from X to
		/// symbolDirection, in view (on its sketch plane, made when the view has none; the plan view when
		/// view is null), in a transaction of its own; sets symbolInstance. The caller ties its parameters to
		/// the family's (CFamilyBuilder.addTextAndLabelTwoDSymbolParameters). False on failure (traced).
		/// </summary>
		public static bool placeSymbolTo3DRFA(ref Document rfa3DDoc, FamilySymbol twoDSymbol, XYZ symbolOrigin, XYZ symbolDirection, ref FamilyInstance symbolInstance, View view)
		{
			if (twoDSymbol == null)
			{
				return false;
			}
			if (view == null)
			{
				view = new CRfaView(rfa3DDoc).planView;
			}
			using (Transaction transaction = new Transaction(rfa3DDoc, "place2D"))
			{
				transaction.Start();
				try
				{
					XYZ normal = view == null ? XYZ.BasisZ : view.ViewDirection;
					SketchPlane sketchPlane = view == null ? null : view.SketchPlane;
					if (sketchPlane == null)
					{
						sketchPlane = SketchPlane.Create(rfa3DDoc, Plane.CreateByNormalAndOrigin(normal, view == null ? XYZ.Zero : view.Origin));
						if (view != null)
						{
							view.SketchPlane = sketchPlane;
						}
					}
					if (!twoDSymbol.IsActive)
					{
						twoDSymbol.Activate();
					}
					symbolInstance = rfa3DDoc.NewFamilyInstance(symbolOrigin, twoDSymbol, sketchPlane, StructuralType.NonStructural);
					double angle = XYZ.BasisX.AngleOnPlaneTo(symbolDirection, normal);
					if (Math.Abs(angle) > 1e-9 && Math.Abs(angle - 2.0 * Math.PI) > 1e-9)
					{
						ElementTransformUtils.RotateElement(rfa3DDoc, symbolInstance.Id, Line.CreateBound(symbolOrigin, symbolOrigin.Add(normal)), angle);
					}
					transaction.Commit();
				}
				catch (Exception ex)
				{
					StaticUtils.traceError(rfa3DDoc.Application, "CFamilyCreator::placeSymbolTo3DRFA: " + ex.Message);
					transaction.RollBack();
					return false;
				}
			}
			return true;
		}
	}
}
