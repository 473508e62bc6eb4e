using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Welvidor;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Pairs a parameter definition with the unit, spec and default value to write for it in the
    /// type catalog.
    /// </summary>
    public class CTypeCatalogProductData
    {
        private CParamDef m_paramDeffinition;
        private ForgeTypeId m_unit;
        private ForgeTypeId m_spec;
        private string m_defaultValueStr;

        public CTypeCatalogProductData(CParamDef paramDefinitionIn, ForgeTypeId unitIn, ForgeTypeId specIn, string defaultValueStrIn)
        {
            paramDefinition = paramDefinitionIn;
            unit = unitIn;
            spec = specIn;
            defaultValueStr = defaultValueStrIn;
        }

        public CParamDef paramDefinition
        {
            set { m_paramDeffinition = value; }
            get { return m_paramDeffinition; }
        }

        public ForgeTypeId unit
        {
            set { m_unit = value; }
            get { return m_unit; }
        }
        
        public ForgeTypeId spec
        {
            set { m_spec = value; }
            get { return m_spec; }
        }
        
        public string defaultValueStr
        {
            set { m_defaultValueStr = value; }
            get { return m_defaultValueStr; }
        }
    }
    
    /// <summary>
    /// Class that is used to create the type catalog for a product family set
    /// </summary>
    /// 
    public partial class CTypeCatalogCreator
    {
		private Document m_familyDocumentWithFirstType;
        private Autodesk.Revit.ApplicationServices.Application m_application;
        private List<CProductFamily> m_productFamilySet;
		unsafe private CQbase* m_qb;
        private SortedDictionary<string, string> m_parameterValueSet;
        private bool m_hasMaterialOverrideByQpd;
        private List<string> m_radiatorConnectorLocationTable;

        public CTypeCatalogCreator(Autodesk.Revit.ApplicationServices.Application application)
        {
            m_application = application;
            m_hasMaterialOverrideByQpd = false;
            familyDocumentWithFirstType = null;
        }

        /// <summary>
        /// Sets or gets the family document with the first type of the calculated type catalog.
        /// </summary>
        public Document familyDocumentWithFirstType
        {
            set { m_familyDocumentWithFirstType = value; }
            get { return m_familyDocumentWithFirstType; }
        }
        
		/// <summary>
		/// Returns false without touching paramSet when the family has no parameter with this name.
		/// Otherwise it sets the unit and spec on the shared definition, adds a part class binding,
		/// and inserts or replaces the entry under its name.
		/// </summary>
		static internal unsafe bool collectProductParameters(CQpd.partClassId partClassId, CTypeCatalogProductData typeCatalogData, ref SortedDictionary<string, CFamilyParamDef> paramSet, Document familyDocument)
		{		
			CFamilyParamDef paramDef;
			paramDef = null;
			// Parameter name in the type catalog and the parameter name that is accepted by the API may differ if
			// more than 31 characters are used.
			FamilyParameter parameter = familyDocument.FamilyManager.get_Parameter(typeCatalogData.paramDefinition.name);
			if (parameter == null)
			{
				return false;
			} 
			// The cast yields null when the definition is not a CFamilyParamDef, and the next line
			// would then throw.
			paramDef = typeCatalogData.paramDefinition as CFamilyParamDef;
			paramDef.unitTypeId = typeCatalogData.unit;			
			paramDef.specTypeId = typeCatalogData.spec;

			CPartClassBinding partClassBindingObject = new CPartClassBinding((int)(partClassId), false, false, typeCatalogData.defaultValueStr, "");
			paramDef.partClassBindings.Add(partClassBindingObject);
		
			// paramSet is passed by ref so a null dictionary can be created here and handed back
			// to the caller.
			if (paramSet == null) paramSet = new SortedDictionary<string, CFamilyParamDef>();
			if (!paramSet.ContainsKey(paramDef.name))
				paramSet.Add(paramDef.name, paramDef);
			else
				paramSet[paramDef.name] = paramDef;

			return true;
		}

        /// <summary>
        /// Builds the header for the type catalog.
        /// </summary>
        private unsafe string buildHeader(List<string> headerParamSet, List<StorageType> storageTypes)
        {
			string retVal = "";
            string csCandidate = "";
            CFamilyParamDef paramDef;

			{
	            SortedDictionary<string, SortedDictionary<string, CFamilyParamDef>> filteredParamSetDictionary
	                = new SortedDictionary<string, SortedDictionary<string, CFamilyParamDef>>();

				// Through productFamilySet
				for (int productIdx = 0; productIdx < m_productFamilySet.Count; productIdx++)
	            {
					CProductFamily productFamily;
					productFamily = m_productFamilySet[productIdx];
					SortedDictionary<string, CFamilyParamDef> filteredParamSet = collectOneType(productFamily, CFamilyCreator.acceptedQmdParamsOfAllSizes);
					// Add throws if two product families share a symbol name.
					filteredParamSetDictionary.Add(productFamily.symbolName, filteredParamSet);
				}

				csCandidate = "";
				string biggestCS = "";

				// Through productFamilySet
				for (int productIdx = 0; productIdx < m_productFamilySet.Count; productIdx++)
				{
					csCandidate = "";
					{
						// CSV string element and vector separately (vector on the side) for performance purposes 
						List<string> ppSet = new List<string>();
				        List<StorageType> storageTypesCandidate = new List<StorageType>();
						CProductFamily productFamily = m_productFamilySet[productIdx];

			            SortedDictionary<string, CFamilyParamDef> filteredTypeCatalogProductParamDefSet = filteredParamSetDictionary[productFamily.symbolName];
	                    foreach (CFamilyParamDef paramDeffinition in filteredTypeCatalogProductParamDefSet.Values)
		                {
							paramDef = paramDeffinition;
							csCandidate += ","
		                        + paramDef.name + "##"
		                        + headerUnitType(paramDef.specTypeId) + "##"
		                        + headerDisplayUnitType(paramDef.unitTypeId);
							
							ppSet.Add(paramDef.name);
							storageTypesCandidate.Add(paramDef.storageType);
				    	}
						// Select the product family which has the biggest CSV string header
						if (csCandidate.Length > biggestCS.Length)
						{
							headerParamSet.Clear();
							storageTypes.Clear();
							biggestCS = csCandidate;
							// Copy vector of params
							headerParamSet.AddRange(ppSet);
							// Copy vector of storage types
							storageTypes.AddRange(storageTypesCandidate);
						}
					}
					// Only part class 504 compares every family. Any other class stops after the
					// first, so its header comes from that family alone.
					if (m_productFamilySet[0].partClassId != 504)
					{
						// Should have at least one type of denominator struct and type header field struct it is sufficient
						break;
					}
				}
				
				// Empty when the set has no families or none of them has filtered parameters.
				retVal = biggestCS;
			}
            
            // Keeps this object reachable until the unsafe work above is done.
            GC.KeepAlive(this);
            return retVal;
        }

		unsafe private bool collectProductGeometryParameters(CQmodel* qm, CProductFamily productFamily, ref SortedDictionary<string, CFamilyParamDef> paramSet, CWszArray* acceptedParams)
		{
			/// <summary>
			/// Collecting the parameters from product qmodel file and its data file
			/// </summary>
			CQmd2013ToRfa qmd2013ToRfa = new CQmd2013ToRfa();
			CQmd2013ToRfa.getQmodelParameterSet(familyDocumentWithFirstType, qm, false, productFamily, paramSet, m_radiatorConnectorLocationTable, acceptedParams);

			GC.KeepAlive(this);
			return true;
		}

        unsafe private bool collectProductDataParameters(CQbase* qb, CProductFamily productFamily, ref SortedDictionary<string, CFamilyParamDef> paramSet)
        {
            /// <summary>
            /// Collecting the parameters from product qmodel file and its data file
            /// </summary>
            productFamily.typeCatalogDataSet = paramSet;
            // Writes the parameter values into the current type of the first type's document, so
            // familyDocumentWithFirstType must be set first.
            productFamily.setFamilyTypeParameters(qb, familyDocumentWithFirstType, familyDocumentWithFirstType.FamilyManager.CurrentType);

            GC.KeepAlive(this);
            return true;
        }

		unsafe private bool collectProductQpdMaterials(Document familyDocument, CProductFamily productFamily, ref SortedDictionary<string, CFamilyParamDef> paramSet)
		{
            /// <summary>
            /// Collecting the materials from product qmodel file and its data file
            /// </summary>			
			using (Transaction transaction = new Transaction(familyDocument, "Adding materials for type"))
			{
				transaction.Start();
				CQmdRfaMaterialSet.addQPDMaterialsForTypeCatalog(familyDocument, productFamily, m_qb, ref paramSet);
				transaction.Commit();
				
				GC.KeepAlive(this);
				return true;
			}
		}
        
        private bool collect2DSymbolParameters(Document familyDocument, CProductFamily productFamily, ref SortedDictionary<string, CFamilyParamDef> paramSet)
        {
			CFamilyBuilder.setRfaParameters(familyDocument, productFamily, ref paramSet);

            GC.KeepAlive(this);
            return true;
        }

        /**
		 * Gets the header string for the specification part of the parameter.
		 * @param spec the specification field from the revit parameter
		 * @return the revit specification used
		 */
		private string headerUnitType(ForgeTypeId spec)
        {
			string value = null;
			value = string.Empty;
			// First, we get the spec
			// We need to denote the spec as it is reported - "Unit type ID", but this will 
			// cause an availability error for some parameters - the ones where spec = null.
			// In this case, we assume "Other" for spec
			if (spec != null)
			{
				value = UnitUtils.GetTypeCatalogStringForSpec(spec);
				if (value == "NUMBER")
				{
					value = "OTHER";
				}
			}
			else
			{
				value = "OTHER";
			}

            GC.KeepAlive(this);
            return value;
		}
		
		/**
		 * Gets the header string for the display unit type of the parameter.
		 * @param unit the display unit of the parameter
		 * @return the revit unit used
		 */
		private string headerDisplayUnitType(ForgeTypeId unit)
        {
            string value = null;
            //"Unit type" in Revit Type catalog, should be named as "Display unit type" to avoid confusion with spec = "Unit type ID"
            // From the other side, we can have displayUnitType = null if unit is not relevant for unitType (such as spec = "Division").
            //So, we can just print string.Empty for unit - no validation error will occur inside Revit API
            value = string.Empty;
            // A null unit and the "GENERAL" unit both give an empty string, so the header field
            // after the last "##" stays empty.
            if (unit != null)
            {
                value = UnitUtils.GetTypeCatalogStringForUnit(unit);
                if (value == "GENERAL")
                {
                    // ANY SET of OTHER unit/value
                    value = string.Empty;
                }
			}

            GC.KeepAlive(this);
            return value;
		}

        /// <summary>
        /// Saves the type catalog.
        /// </summary>
        /// <param name="typeCatalog">The type catalog content.</param>
        /// <returns>true if the creation was successful; false otherwise</returns>
        public static bool save(String typeCatalog, String typeCatalogfilePath)
		{
			StreamWriter writer = null;
			bool retVal = true;
			try
			{
				FileStream s = new FileStream(typeCatalogfilePath, FileMode.Create);
                writer = new StreamWriter(s, Encoding.Unicode);
				writer.Write(typeCatalog);
			}
            catch (System.Exception)
			{
				retVal = false;
			}
			finally
			{
                // Closing the writer also closes the FileStream. If the StreamWriter constructor
                // throws, the stream is never closed.
                if (writer != null) writer.Close();
			}
			
			return retVal;
		}
    }
}
