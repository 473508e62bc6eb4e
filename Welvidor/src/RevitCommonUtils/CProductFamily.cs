/*
 * Describes a product family: creation overloads, identity strings, parameter and connector lists,
 * electrical values, 2D symbol pointers and geometry-build flags. Derived families (CFanFamily,
 * CStdAhuFamily, CAirTerminalFamily, CDuctComponentFamily, CRadiatorFamily) add duct sizes,
 * dimensions, symbols or radiator sizes. Each short createProductFamily overload fills in defaults
 * and hands off to one fuller ten-argument overload. Virtual members give base defaults (null
 * template names, fixed true or false results, empty hooks) that derived families can override.
 * initGeomBuildFlags derives m_qmodelGeometryFlag from the LOD and variable-equation settings, so
 * those settings must be set first, and disposal tears down each derived part before the base
 * part.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Exceptions;
using Welvidor;
using Welvidor.SymbolUtils;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB.Structure;

namespace Welvidor.RevitCommonUtils
{
    public partial class CProductFamily:IDisposable
	{
		/// <summary>
		/// Passes zero width and length, the given 2D symbol name and null for both symbol model
		/// pointers to the ten-argument overload, and returns its result unchanged.
		/// </summary>
		public static unsafe CProductFamily createProductFamily(CQbase* qb, int partClassId, string productId, string familyName, string symbolName, string twoDSymbolName)
		{
			CProductFamily family = createProductFamily(qb, partClassId, productId,
							0, 0, familyName, symbolName, twoDSymbolName, null, null);
			return family;
		}
		/// <summary>
		/// Takes the 2D symbols as already-built CMcSymbolModel pointers rather than by name, so it
		/// passes an empty string for the 2D symbol name.
		/// </summary>
		public static unsafe CProductFamily createProductFamily(CQbase* qb, int partClassId, string productId,
						short width, short length, string familyName, string symbolName, CMcSymbolModel* mcs2Dsymbol, CMcSymbolModel* mcsAdditional2Dsymbol )
		{
			CProductFamily family = createProductFamily(qb, partClassId, productId,
							width, length, familyName, symbolName, "", mcs2Dsymbol, mcsAdditional2Dsymbol);
			return family;
		}
		/// <summary>
		/// Shortest form: zero width and length, an empty 2D symbol name and no symbol models.
		/// </summary>
		public static unsafe CProductFamily createProductFamily(CQbase* qb, int partClassId, string productId, string familyName, string symbolName)
		{
			CProductFamily family = createProductFamily(qb, partClassId, productId,
							0, 0, familyName, symbolName, "", null, null);
			return family;
		}
		/// <summary>
		/// Keeps the caller's width and length but supplies no 2D symbol name and no symbol models.
		/// </summary>
		public static unsafe CProductFamily createProductFamily(CQbase* qb, int partClassId, string productId,
						short width, short length, string familyName, string symbolName)
		{
			CProductFamily family = createProductFamily(qb, partClassId, productId,
							width, length, familyName, symbolName, "", null, null);
			return family;
		}
        /// <summary>
        /// isStatic, isParametric and isParametric2018 each test m_familyGeometryType against one
        /// value (1, 2 and 3). At most one of them is true, and any other value, such as 0, makes
        /// all three false.
        /// </summary>
        public bool isStatic
        {
            // U1 marshalling makes the bool cross to native callers as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool isStatic = m_familyGeometryType==1;
                return isStatic;
            }
        }
        public bool isParametric
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool isParametric = m_familyGeometryType==2;
                return isParametric;
            }
        }
        public bool isParametric2018
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool isParametric = m_familyGeometryType==3;
                return isParametric;
            }
        }
		public int partClassId 
		{
			get
			{
				int partClassId = m_partClassId;
				return partClassId;
			}
		}
		public int rfaCategory
		{
			get
			{
				int rfaCategory = m_rfaCategory;
				return rfaCategory;
			}
		}
		public string productId 
		{
			get
			{
				string productId = m_productId;
				return productId;
			}
		}
		public string rfaParams 
		{
			get
			{
				string rfaParams = m_rfaParams;
				return rfaParams;
			}
		}
		public string familyName
		{
			get
			{
				return m_familyName;
			}
			set
			{
				m_familyName = value;
			}
		}
		public string familyId
		{
			get
			{
				return m_familyId;
			}
			set
			{
				m_familyId = value;
			}
		}
		public string symbolName
		{
			get
			{
				return m_symbolName;
			}
			set
			{
				m_symbolName = value;
			}
		}
		public string twoDFilename
		{
			get
			{
				return m_twoDFilename;
			}
			set
			{
				m_twoDFilename = value;
			}
		}
		public string additionalTwoDFilename
		{
			get
			{
				return m_additionalTwoDFilename;
			}
			set
			{
				m_additionalTwoDFilename = value;
			}
		}
		public string attachmentsXML
		{
			get
			{
				return m_attachmentsXML;
			}
			set
			{
				m_attachmentsXML = value;
			}
		}
		/// <summary>
		/// The list getters return the stored list itself, not a copy, so a caller that adds or
		/// removes entries changes this family's state.
		/// </summary>
		public List<CParamDef> builtInFamilyParams
		{
			get
			{
				return m_builtInFamilyParams;
			}
		}
		public List<CFamilyParamDef> familyParams
		{
			get
			{
				return m_familyParams;
			}
		}
		/// <summary>
		/// m_sizingMode is stored as a short and widened to int here; the value is never changed.
		/// </summary>
		public int sizingMode
		{
			get
			{
				return (int)m_sizingMode;
			}
		}
        /// <summary>
        /// Writing this property changes what isStatic, isParametric and isParametric2018 report.
        /// </summary>
        public int familyGeometryType
        {
            get
            {
                int famGeomType;
                
                famGeomType = m_familyGeometryType ;

                return famGeomType;
            }
            set
            {
                m_familyGeometryType = value;
            }

        }
        public bool forcedCATConversion
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool forcedCatConversion;
                
                forcedCatConversion = m_forceCATConversion ;

                return forcedCatConversion;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_forceCATConversion = value;
            }

        }
        public string qbVersionId
        {
            get
            {
                return m_qbVersionId;
            }
        }
		/// <summary>
		/// The three template-name properties return null in the base class; a derived family that
		/// needs a template overrides them.
		/// </summary>
		public virtual string familyTemplate
		{
			get
			{
				string famTemplateName = null;
				return famTemplateName;
			}
		}
        public virtual string nestedFamilyTemplateName
        {
            get
            {
                string famTemplateName = null;
                return famTemplateName;
            }
        }
        public virtual string radialArrayFamilyTemplateName
        {
            get
            {
                string famTemplateName = null;
                return famTemplateName;
            }
        }
        /// <summary>
        /// The base answer is true; CAirTerminalFamily overrides it to return false.
        /// </summary>
        public virtual bool hexDataForAllSizes
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool rFlag = true;

                return rFlag;
            }
        }
        public virtual string deviceType
        {
            get
            {
                return m_deviceType;
            }
        }
        /// <summary>
        /// Fixed at false in the base class; only an override can report in-line connectors.
        /// </summary>
        public virtual bool connectorsInLine
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool rFlag = false;

                return rFlag;
            }
        }
        /// <summary>
        /// This flag and isQmd2018LODsupported and dropNonExistingLODQmodelItems are plain stored
        /// flags, but the last two also steer initGeomBuildFlags.
        /// </summary>
        public bool isQmd2018CATsupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool rFlag;

                rFlag = isQmd2018CATsupported_ ;

                return rFlag;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                isQmd2018CATsupported_ = value;
            }

        }
        public bool isQmd2018LODsupported
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool rFlag;

                rFlag = isQmd2018LODsupported_ ;

                return rFlag;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                isQmd2018LODsupported_ = value;
            }

        }
        public bool dropNonExistingLODQmodelItems
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool rFlag;

                rFlag = dropNonExistingLODQmodelItems_ ;

                return rFlag;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                dropNonExistingLODQmodelItems_ = value;
            }

        }
        /// <summary>
        /// Returns the raw native pointer; the object it points to is not copied, and it stays
        /// valid only as long as its native owner keeps it.
        /// </summary>
        public unsafe CGmModel* gmModel
		{
			get
			{
				return m_gmModel;
			}
		}
		public unsafe CMcSymbolModel* mcs2Dsymbol 
		{
			get
			{
				return m_mcs2Dsymbol;
			}
		}
        public unsafe CMcSymbolModel* mcsAdditional2Dsymbol
        {
            get
            {
                return m_mcsAdditional2Dsymbol ;
            }
        }
		
        public short hostType
		{
			get
			{
				return m_hostType;
			}
			set
			{
				m_hostType = value;
			}
		}
        /// <summary>
        /// True only when m_hostType equals exactly 200; every other host type value, including 0,
        /// gives false.
        /// </summary>
        public bool isFacebased
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool flag;
                
                if(m_hostType == 200)
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
                return flag;
            }
        
        }
        /// <summary>
        /// Looks up the static face-based table using this family's part class id.
        /// </summary>
        public bool hasFaceBasedSupport
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool hasFaceSupport;
                hasFaceSupport = isFaceBasedRfaSupported(partClassId);
                // Keeps this object reachable until the static lookup has returned, so it cannot
                // be finalized in the middle of the call.
                GC.KeepAlive(this);
                return hasFaceSupport;
            }

        }
        /// <summary>
        /// Uses the static level-based check with the current part class id; for example, a family
        /// with id 510 reports false here but true for hasFaceBasedSupport.
        /// </summary>
        public bool hasLevelBasedSupport
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool hasLevelSupport;
                hasLevelSupport = isLevelBasedRfaSupported(partClassId);
                GC.KeepAlive(this);
                return hasLevelSupport;
            }

        }
        /// <summary>
        /// rfaConnectors, rfaNonElectricalConnectors and rfaElectricalConnectors expose three
        /// separate stored lists; nothing here keeps them consistent with each other.
        /// </summary>
        public List<CRevFamilyConnector> rfaConnectors
        {
            get
            {
                return m_rfaConnectors;
            }
        }
        public List<CRevFamilyConnector> rfaNonElectricalConnectors
        {
            get
            {
                return m_rfaNonElectricalConnectors;
            }
        }
        public List<CRevFamilyConnector> rfaElectricalConnectors
        {
            get
            {
                return m_rfaElectricalConnectors;
            }
        }
        public List<CSharedParamDef> userSharedParameterSet
        {
            get
            {
                return m_userSharedParameterSet;
            }
            set
            {
                m_userSharedParameterSet = value;
            }
        }
        public Dictionary<CSharedParamId, string> ifcSharedParameterSet
        {
            get
            {
                return m_ifcSharedParameterSet;
            }
            set
            {
                m_ifcSharedParameterSet = value;
            }
        }
        public symbolTemplateType twoDtemplateType
        {
            get
            {
                return m_twoDtemplateType;
            }
            set
            {
                m_twoDtemplateType = value;
            }
        }
        /// <summary>
        /// There is no setter here; the array reference can only be replaced from inside the class.
        /// </summary>
        public CConnectorInfoArray connectorInfoArray
        {
            get
            {
                return m_connectorInfoArray;
            }
        }
        public bool hasQpdMaterialOverriding
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return hasQpdMaterialOverriding_;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                hasQpdMaterialOverriding_ = value;
            }
        }
        public double qpdActivePower_W
        {
            get
            {
                return m_qpdActivePower_W;
            }
        }
        public double qpdCosPhi
        {
            get
            {
                return m_qpdCosPhi;
            }
        }
        public double qpdVoltage_V
        {
            get
            {
                return m_qpdVoltage_V;
            }
        }
        public short qpdNumberOfPoles
        {
            get
            {
                return m_qpdNumberOfPoles;
            }
        }
        public double qpdCurrent_A
        {
            get
            {
                return m_qpdCurrent_A;
            }
        }
        /// <summary>
        /// Backed by m_luminous_Flux_lm, which does not follow the m_qpd naming of the other
        /// electrical fields.
        /// </summary>
        public double qpdLuminous_Flux_lm
        {
            get
            {
                return m_luminous_Flux_lm;
            }
        }
        public int initialLightIntensityMethod
        {
            get
            {
                return initialLightIntensityMethod_;
            }
            set
            {
                initialLightIntensityMethod_ = value;
            }
        }
        public int additionalElectricalPowerConnectorCount
        {
            get
            {
                return additionalElectricalPowerConnectorCount_;
            }
            set
            {
                additionalElectricalPowerConnectorCount_ = value;
            }
        }

        /// <summary>
        /// Returns true for exactly 25 part class ids: 301–302, 501–507, 509–510, 601–609 and
        /// 650–654. For example, 503 gives true, while 508 and 600 give false. The method is
        /// static, so it can be called without a family object.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isFaceBasedRfaSupported(int partClassId)
		{

			bool returnValue;
			// Fall-through cases share one assignment, so adding an id to the list only needs
			// another case label above it.
			switch(partClassId)
			{
				case 301:
				case 302:
				case 501:
				case 502:
				case 503:
				case 504:
				case 505:
				case 506:
				case 507:
				case 509:
				case 510:
				case 601:
				case 602:
				case 603:
				case 604:
				case 605:
				case 606:
				case 607:
				case 608:
				case 609:
				case 650:
				case 651:
				case 652:
				case 653:
				case 654:
                    returnValue=true;
                break;

                default:
                    returnValue=false;
				break;

			}
			return  returnValue;
		}

        /// <summary>
        /// The inverse of a short list: every part class id is level-based except 510. This means
        /// 510 is the one id that is face-based only, while ids such as 301 support both.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isLevelBasedRfaSupported(int partClassId)
        {

            bool returnValue;
            switch(partClassId)
            {
                case 510:
                    returnValue=false;
                    break;

                default:
                    returnValue=true;
                    break;

            }
            return returnValue;
        }
        /// <summary>
        /// Overwrites m_qmodelGeometryFlag completely from m_isLOD350Enabled,
        /// m_buildVariableEquations and the two LOD-related properties. Those must be set before
        /// this call, or the flag is derived from their old values.
        /// </summary>
        public void initGeomBuildFlags()
        {
            // With LOD 350 enabled, every branch keeps DropNonExistingLODQmodel and both
            // maintenance-access drop flags. The branches differ only in DropFutureLODQmodel and
            // in how variable equations are handled.
            if (m_isLOD350Enabled)
            {
                // DropFutureLODQmodel is added only when both conditions hold. For example,
                // dropping true with LOD support false falls through to the else branch without
                // it.
                if (dropNonExistingLODQmodelItems && isQmd2018LODsupported)
                {
                    // In this branch the equations setting always adds exactly one flag:
                    // UseCatVariableEquations when it is true, DropCatVariableEquations when it is
                    // false.
                    if (m_buildVariableEquations)
                    {
                        m_qmodelGeometryFlag = QmodelGeometryBuildFalg.DropNonExistingLODQmodel |
                            QmodelGeometryBuildFalg.DropLODMaintenanceAccesDetailed |
                            QmodelGeometryBuildFalg.DropLODMaintenanceAccesNonDetailed |
                            QmodelGeometryBuildFalg.DropFutureLODQmodel |
                            QmodelGeometryBuildFalg.UseCatVariableEquations;

                    }
                    else
                    {
                        m_qmodelGeometryFlag = QmodelGeometryBuildFalg.DropNonExistingLODQmodel |
                            QmodelGeometryBuildFalg.DropLODMaintenanceAccesDetailed |
                            QmodelGeometryBuildFalg.DropLODMaintenanceAccesNonDetailed |
                            QmodelGeometryBuildFalg.DropFutureLODQmodel |
                            QmodelGeometryBuildFalg.DropCatVariableEquations;
                    }
                }
                else
                {
                    // Here only the true case adds a flag. Worked example: LOD 350 on, LOD support
                    // off, equations on gives DropNonExistingLODQmodel |
                    // DropLODMaintenanceAccesDetailed | DropLODMaintenanceAccesNonDetailed |
                    // UseCatVariableEquations.
                    if (m_buildVariableEquations)
                    {
                        m_qmodelGeometryFlag = QmodelGeometryBuildFalg.DropNonExistingLODQmodel |
                            QmodelGeometryBuildFalg.DropLODMaintenanceAccesDetailed |
                            QmodelGeometryBuildFalg.DropLODMaintenanceAccesNonDetailed |
                            QmodelGeometryBuildFalg.UseCatVariableEquations;
                    }
                    else
                    {
                        // No equation flag at all is set here, unlike the matching branch above,
                        // which sets DropCatVariableEquations.
                        m_qmodelGeometryFlag = QmodelGeometryBuildFalg.DropNonExistingLODQmodel |
                            QmodelGeometryBuildFalg.DropLODMaintenanceAccesDetailed |
                        QmodelGeometryBuildFalg.DropLODMaintenanceAccesNonDetailed;
                    }
                }
            }
            else
            {
                // Without LOD 350 the LOD flags are not used at all; DropAllCatUserItems is always
                // set, and UseCatVariableEquations is added when equations are enabled.
                if (m_buildVariableEquations)
                {
                    m_qmodelGeometryFlag = QmodelGeometryBuildFalg.DropAllCatUserItems | QmodelGeometryBuildFalg.UseCatVariableEquations;
                }
                else
                {
                    m_qmodelGeometryFlag = QmodelGeometryBuildFalg.DropAllCatUserItems;
                }
            }
        }

        /// <summary>
        /// setConnectorParams and setConduitConnectorParams do nothing in the base class;
        /// overriding them is the only way to write connector data into the document.
        /// </summary>
        public virtual void setConnectorParams(Document doc)
        { }
        public virtual void setConduitConnectorParams(Document doc)
		{ }
		/// <summary>
		/// The base class keeps every connector type id; an override returns true to leave out a
		/// given type.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool skipConnector(int qmdConnectorTypeId)
		{
			bool skipConnector = false;
			return skipConnector;
		}

		/// <summary>
		/// setSymbolParameters, twoDSymbolLengthByConnectors, linkConnectors and
		/// runPostRFACreationOperations all report success without doing any work in the base
		/// class, so callers see true unless a derived family overrides them.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool setSymbolParameters(FamilySymbol symbol)
		{
			bool rflag = true;
			return rflag;
		}
		/// <summary>
		/// The base version does not write through symbolLength, so the caller's value is left as
		/// it was.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe virtual bool twoDSymbolLengthByConnectors(double* symbolLength)
		{
			bool rflag = true;
			return rflag;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool linkConnectors()
		{
			bool rflag = true;
			return rflag;

		}
        /// <summary>
        /// familyDocument is passed by ref, so an override may replace the caller's Document
        /// reference.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe virtual bool runPostRFACreationOperations(ref Autodesk.Revit.DB.Document familyDocument, CQmodel* updatedQmodel)
		{
			bool rflag = true;
			return rflag;
		}



		/// <summary>
		/// The init hooks below are also empty in the base class; derived families fill their
		/// parameter lists and rfa parameters in overrides.
		/// </summary>
		public virtual void setQmdConnectorUseAsDefault()
		{}
		protected unsafe virtual void initFamilyParams( CQbase* qb, Autodesk.Revit.ApplicationServices.Application app)
		{ }
		protected virtual void initBuiltInFamilyParams()
		{}
		protected unsafe virtual void initRfaParams(CQbase* qb)
		{ }
        /// <summary>
        /// These static template names are shared by all instances and are not readonly, so
        /// assigning one affects every family.
        /// </summary>
        protected static string genericNestedFamilyTemplateName = "NestedFamilyTemplate_GEN.rft";
        protected static string genericRadialArrayFamilyTemplateName = "RadialArray.rft";
        /// <summary>
        /// Chooses between two native teardown paths: the full destructor when disposing
        /// explicitly, and the raw one when called with false.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                dtorCProductFamily();
                return;
            }
            dtorCProductFamilyRaw();
        }

        /// <summary>
        /// Runs the full teardown through the virtual overload, so a derived family's own teardown
        /// runs first.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops the false (raw) teardown path from running again
            // later on an object that is already disposed.
            GC.SuppressFinalize(this);
            // Keeps the object reachable until SuppressFinalize has completed.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// options and familyTypeId are public fields that any caller can write, unlike most state
        /// here, which is reached only through properties.
        /// </summary>
        public CFamilyCreateOptions options;
        public string familyTypeId;
		/// <summary>
		/// The fields below back the properties above; the m_ prefixed ones are protected so
		/// derived families can set them directly during initialization.
		/// </summary>
		protected bool m_initOk;
		protected int m_partClassId;
		protected int m_rfaCategory;
		protected string m_productId;
		protected string m_rfaParams;
		protected string m_familyName;
		protected string m_symbolName;
		protected string m_twoDFilename;
		protected string m_additionalTwoDFilename;
		protected string m_attachmentsXML;

        protected unsafe CMcSymbolModel* m_mcs2Dsymbol;
        protected unsafe CMcSymbolModel* m_mcsAdditional2Dsymbol;
		protected unsafe CGmModel* m_gmModel;
        protected List<CRevFamilyConnector> m_rfaConnectors;
        protected List<CRevFamilyConnector> m_rfaNonElectricalConnectors;
        protected List<CRevFamilyConnector> m_rfaElectricalConnectors;
		protected string m_familyId;
		protected List<CParamDef> m_builtInFamilyParams;
		protected List<CFamilyParamDef> m_familyParams;
		/// <summary>
		/// m_hostType drives isFacebased, and m_familyGeometryType drives the three geometry-type
		/// flags.
		/// </summary>
		protected short m_sizingMode;
        protected short m_hostType; 
        protected int m_familyGeometryType;
        protected bool m_forceCATConversion;
        protected string m_qbVersionId;
        protected string m_deviceType;
        private bool isQmd2018CATsupported_;
        private bool isQmd2018LODsupported_;
        private bool dropNonExistingLODQmodelItems_;
        /// <summary>
        /// Written by initGeomBuildFlags and through qGeometryLevelForConversion.
        /// </summary>
        protected QmodelGeometryBuildFalg m_qmodelGeometryFlag;

        protected List<CSharedParamDef> m_userSharedParameterSet;
        protected Dictionary<CSharedParamId, string> m_ifcSharedParameterSet;

        protected symbolTemplateType m_twoDtemplateType;

        protected CConnectorInfoArray m_connectorInfoArray;
        protected double m_qpdActivePower_W;
        protected double m_qpdCosPhi;
        protected double m_qpdVoltage_V;
        protected short m_qpdNumberOfPoles;
        protected double m_qpdCurrent_A;
        protected double m_luminous_Flux_lm;
        private int initialLightIntensityMethod_;
        private bool hasQpdMaterialOverriding_;
		/// <summary>
		/// Read only by initGeomBuildFlags; a change here has no effect until that method runs
		/// again.
		/// </summary>
		protected bool m_isLOD350Enabled;
		protected bool m_buildVariableEquations;
        private int additionalElectricalPowerConnectorCount_;
        /// <summary>
        /// Exposed read-only through additionalDrainagePipeData; only derived code can assign the
        /// list.
        /// </summary>
        protected List<CConnectorInfo> m_additionalDrainagePipeData;
        private CProductImportedContentInfoSet importedContentInfoSet_;
        private SortedDictionary<string, CFamilyParamDef> typeCatalogDataSet_;
        private string qpdProductQmodelStr_;
        /// <summary>
        /// A stored flag only; initGeomBuildFlags neither reads nor sets it.
        /// </summary>
        private bool geomBuildFlagsIntializedToCAT_;


        public List<CConnectorInfo> additionalDrainagePipeData
        {
            get
            {
                return m_additionalDrainagePipeData;
            }
        }
        public CProductImportedContentInfoSet importedContentInfoSet
        {
            get
            {
                return importedContentInfoSet_;
            }
            set
            {
                importedContentInfoSet_ = value;
            }
        }
        public SortedDictionary<string, CFamilyParamDef> typeCatalogDataSet
        {
            get
            {
                return typeCatalogDataSet_;
            }
            set
            {
                typeCatalogDataSet_ = value;
            }
        }
        public string qpdProductQmodelStr
        {
            get
            {
                return qpdProductQmodelStr_;
            }
            set
            {
                qpdProductQmodelStr_ = value;
            }
        }
        public bool geomBuildFlagsIntializedToCAT
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return geomBuildFlagsIntializedToCAT_;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                geomBuildFlagsIntializedToCAT_ = value;
            }
        }

    }
	public partial class CFanFamily: CProductFamily, IDisposable
	{
        public unsafe CQpdDuctSize* ductSize
        {
            get
            {
                return m_ductSize;
            }

        }
        /// <summary>
        /// When disposing, the fan teardown runs first. The finally block then runs the base
        /// teardown even if the fan teardown throws, and also after the early return.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    dtorCFanFamily();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            // The non-disposing path follows the same order, using the raw fan destructor and then
            // the base raw path.
            try
            {
                dtorCFanFamilyRaw();
            }
            finally
            {
                base.Dispose(false);
            }
        }
        
        private unsafe CQpdDuctSize* m_ductSize;
    }
    public partial class CStdAhuFamily: CProductFamily, IDisposable
	{
        public unsafe CQpdDuctSize* ductSize
        {
            get
            {
                return m_ductSize;
            }

        }
        /// <summary>
        /// Same two-stage order as the fan family: AHU-specific teardown, then the base teardown in
        /// finally, on both the disposing and the non-disposing path.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    dtorCStdAhuFamily();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            try
            {
                dtorCStdAhuFamilyRaw();
            }
            finally
            {
                base.Dispose(false);
            }
        }
        
        private unsafe CQpdDuctSize* m_ductSize;
	}
    public partial class CAirTerminalFamily: CProductFamily, IDisposable
    {
        private int m_airConnectorCount;
        public unsafe CQpdDuctSize* ductSize
        {
            get
            {
                return m_ductSize;
            }

        }
        /// <summary>
        /// Overrides the base default of true, so air terminal families report false here.
        /// </summary>
        public override bool hexDataForAllSizes
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool rFlag = false;

                return rFlag;
            }
        }
        public unsafe CMcSymbolModel* airArrowSymbol
        {
            get
            {
                return m_airArrowSymbol;
            }
        }
        
        public int airConnectorCount
        {
            get
            {
                return m_airConnectorCount;
            }
            set
            {
                m_airConnectorCount = value;
            }
        }
        
        /// <summary>
        /// Air terminal teardown runs before the base teardown, and the finally blocks make the
        /// base part run even if the derived destructor throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    dtorCAirTerminalFamily();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            try
            {
                dtorCAirTerminalFamilyRaw();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        private unsafe CQpdDuctSize* m_ductSize;
        private unsafe CMcSymbolModel* m_airArrowSymbol;
	}
	public partial class CDuctComponentFamily: CProductFamily
	{
        /// <summary>
        /// This class does not list IDisposable itself, but it inherits it from CProductFamily, so
        /// Dispose() still reaches this override.
        /// </summary>
        public unsafe CQpdDuctSize* ductSize
        {
            get
            {
                return m_ductSize;
            }

        }
        public unsafe CQpdSize* dimensions
        {
            get
            {
                return m_dimensions;
            }

        }
        /// <summary>
        /// Follows the same order as the other derived families: the duct component destructor
        /// first, then base disposal in finally.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    dtorCDuctComponentFamily();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            try
            {
                dtorCDuctComponentFamilyRaw();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// m_bendSilencerB1 and m_bendSilencerB2 are private and have no property here.
        /// </summary>
        private double m_bendSilencerB1;

        private double m_bendSilencerB2;

        protected unsafe CQpdDuctSize* m_ductSize;

        protected unsafe CQpdSize* m_dimensions;
    }
    public partial class CRadiatorFamily : CProductFamily
    {

        public double pipeSize
        {
            get
            {
                return m_pipeSize ;
            }
        }
        public short length
        {
            get
            {
                return m_length ;
            }
            set
            {
                m_length=value ;
            }

        }
        public short height
        {
            get
            {
                return m_height ;
            }
            set
            {
                m_height=value ;
            }

        }
        public string productCode
        {
            get
            {
                return m_productCode ;
            }
        }
        /// <summary>
        /// When disposing, the radiator teardown runs and then the base teardown. On the
        /// non-disposing path only base.Dispose(false) runs, with no radiator-specific raw
        /// destructor.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    dtorCRadiatorFamily();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            base.Dispose(false);
        }

        protected double m_pipeSize;
        protected short m_length;
        protected short m_height;
        /// <summary>
        /// m_width is protected with no public property, unlike m_length and m_height, which
        /// callers can read and write.
        /// </summary>
        protected short m_width;
        protected string m_productCode;
    }
}
