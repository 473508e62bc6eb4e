using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    public partial class CRevFamilyConnector
    {

        //For holding connector's QMD parameters
        private Autodesk.Revit.ApplicationServices.Application m_application;
        /// <summary>
        /// Family document used for every connector search, parameter lookup, parameter creation
        /// and association, so it must be set before get or any of the apply methods runs.
        /// </summary>
        private Autodesk.Revit.DB.Document m_familyDocument;
        /// <summary>
        /// Connector chosen by get. rectConnectorRotation and setValueAndParamToConnector
        /// dereference it, so get must have succeeded before either of them runs.
        /// </summary>
        private Autodesk.Revit.DB.ConnectorElement m_connectorElement;
        /// <summary>
        /// Connector parameter mappings, appended by the connectorParamsAdd overloads and applied
        /// in insertion order by setValueAndParamToConnector. Duplicate entries are kept and
        /// applied again.
        /// </summary>
        private List<CRevElementParam> m_connectorParams;
        /// <summary>
        /// Holder parameter mappings, appended by holderParamsAdd. They are resolved by parameter
        /// name on m_holderInstance rather than by built-in id.
        /// </summary>
        private List<CRevElementParam> m_connectorHolderParams;
        private string m_holderFamilyName;
        private string m_holderSymbolName;
        /// <summary>
        /// Instance whose parameters setValueAndParamToConnectorHolder looks up by name. It must be
        /// assigned before that method runs.
        /// </summary>
        private FamilyInstance m_holderInstance;

        /// <summary>
        /// Type id that all of the static range checks, setElvParams, setPowerParams and the
        /// QmdConnectorList entry read.
        /// </summary>
        private Int32 m_qmdTypeID;
        private Int32 m_qmdTypeIdByQModel;

        /// <summary>
        /// Filled from qmdTypeID by setElvParams and setPowerParams. From outside it can only be
        /// written through the set-only properties below.
        /// </summary>
        private ElectricalSystemType m_eSystemType;
        private PipeSystemType m_pSystemType;
        private DuctSystemType m_dSystemType;

        private XYZ m_origin;
        private XYZ m_direction;
        /// <summary>
        /// Reference direction that rectConnectorRotation measures against the connector's BasisY
        /// axis.
        /// </summary>
        private XYZ m_qmdNormal;

        private CConnectorCreationMethod m_creationMethod;
        private CMepDiscipline m_mepDiscipline;

        /// <summary>
        /// Angle in radians. After rectConnectorRotation it lies in [0, π], because XYZ.AngleTo
        /// returns the unsigned angle between two vectors.
        /// </summary>
        private double m_rotation;
        private double m_pipeSize;

        /// <summary>
        /// Starts false in the default constructor. When true, the CONNECTOR_SYMBOL_TYPE mapping
        /// also appends an entry to the QmdConnectorList family text parameter.
        /// </summary>
        private bool m_isParametricRfa;

        private bool m_isPrimary;
        private int m_linkedQmdConnectorId;

        #region Setters
        public Autodesk.Revit.ApplicationServices.Application revApplication
        {
            get { return m_application; }
            set { m_application = value; }
        }

        public Autodesk.Revit.DB.Document familyDocument
        {
            get { return m_familyDocument; }
            set { m_familyDocument = value; }
        }

        public Int32 qmdTypeID
        {
            get { return m_qmdTypeID; }
            set { m_qmdTypeID = value; }
        }
        public Int32 qmdTypeIdByQModel
        {
            get { return m_qmdTypeIdByQModel; }
            set { m_qmdTypeIdByQModel = value; }
        }


        /// <summary>
        /// Set-only, so code outside this class cannot read the stored system type back through a
        /// property.
        /// </summary>
        public ElectricalSystemType eSystemType
        {
            set { m_eSystemType = value; }
        }

        public PipeSystemType pSystemType
        {
            set { m_pSystemType = value; }
        }

        public DuctSystemType dSystemType
        {
            set { m_dSystemType = value; }
        }

        public XYZ origin
        {
            get { return m_origin; }
            set { m_origin = value; }
        }
        public XYZ direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        public XYZ qmdNormal
        {
            get { return m_qmdNormal; }
            set { m_qmdNormal = value; }
        }

        public double rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }
        public double pipeSize
        {
            get { return m_pipeSize; }
            set { m_pipeSize = value; }
        }
        public CMepDiscipline mepDiscipline
        {
            get { return m_mepDiscipline; }
            set { m_mepDiscipline = value; }
        }
        public CConnectorCreationMethod creationMethod
        {
            get { return m_creationMethod; }
            set { m_creationMethod = value; }
        }
        public string holderFamilyName
        {
            get { return m_holderFamilyName; }
            set { m_holderFamilyName = value; }
        }

        public string holderSymbolName
        {
            get { return m_holderSymbolName; }
            set { m_holderSymbolName = value; }
        }
        public bool isParametricRfa
        {
            get { return m_isParametricRfa; }
            set { m_isParametricRfa = value; }
        }

        public bool isPrimary
        {
            get { return m_isPrimary; }
            set { m_isPrimary = value; }
        }

        public int linkedQmdConnectorId
        {
            get { return m_linkedQmdConnectorId; }
            set { m_linkedQmdConnectorId = value; }
        }

        #endregion

        #region Getters
        /// <summary>
        /// Returns the live list, not a copy. Entries added through this getter are applied just
        /// like those added by connectorParamsAdd.
        /// </summary>
        public List<CRevElementParam> connectorParams
        {
            get { return m_connectorParams; }
        }

        public List<CRevElementParam> connectorHolderParams
        {
            get { return m_connectorHolderParams; }
        }

        public ConnectorElement connectorElement
        {
            get { return m_connectorElement; }
        }
        #endregion

        /// <summary>
        /// Shallow copy: the parameter lists, Revit elements and XYZ objects are shared with the
        /// source. Adding a mapping to either object's list therefore shows up in both.
        /// </summary>
        public CRevFamilyConnector(CRevFamilyConnector familyConnector)
        {
            m_application = familyConnector.m_application;
            m_familyDocument = familyConnector.m_familyDocument;
            m_connectorElement = familyConnector.m_connectorElement;
            m_connectorParams = familyConnector.m_connectorParams;
            m_connectorHolderParams = familyConnector.m_connectorHolderParams;
            m_holderFamilyName = familyConnector.m_holderFamilyName;
            m_holderSymbolName = familyConnector.m_holderSymbolName;
            m_holderInstance = familyConnector.m_holderInstance;

            m_qmdTypeID = familyConnector.m_qmdTypeID;
            m_qmdTypeIdByQModel = familyConnector.m_qmdTypeIdByQModel;

            m_eSystemType = familyConnector.m_eSystemType;
            m_pSystemType = familyConnector.m_pSystemType;
            m_dSystemType = familyConnector.m_dSystemType;

            m_origin = familyConnector.m_origin;
            m_direction = familyConnector.m_direction;
            m_qmdNormal = familyConnector.m_qmdNormal;

            m_creationMethod = familyConnector.m_creationMethod;
            m_mepDiscipline = familyConnector.m_mepDiscipline;
            m_rotation = familyConnector.m_rotation;
            m_pipeSize = familyConnector.m_pipeSize;
            m_isParametricRfa = familyConnector.m_isParametricRfa;


        }


        /// <summary>
        /// Both lists start empty, so the add methods can append without null checks. With no
        /// mappings added, the apply methods loop zero times and return true.
        /// </summary>
        public CRevFamilyConnector()
        {

            m_connectorParams = new List<CRevElementParam>();
            m_connectorHolderParams = new List<CRevElementParam>();
            m_isParametricRfa = false;
        }

        /// <summary>
        /// Branches on creationMethod. Any value other than cmStatic or cmMoving returns false
        /// without touching the document.
        /// </summary>
        public bool create()
        {
            if (m_creationMethod == CConnectorCreationMethod.cmStatic)
            {
                return createStaticConnector();
            }
            else if (m_creationMethod == CConnectorCreationMethod.cmMoving)
            {
                return createMovingConnector();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Finds an existing connector that matches a given placement. It returns true and stores
        /// it in m_connectorElement on the first match. For any discipline other than pipe or duct,
        /// the loop still walks every connector but never tests one, so the result is false.
        /// </summary>
        public bool get(XYZ origin, XYZ direction, CMepDiscipline mepDiscipline)
        {
            ConnectorElement connectorElement = null;
            FilteredElementCollector collector = null;
            FilteredElementIterator elementIterator = null;
            XYZ distance = null;
            Element element = null;

            //Filter: Connector in Family
            collector = new FilteredElementCollector(m_familyDocument);
            // Restricts the collector to ConnectorElement instances, which makes the cast further
            // down hold for every element the iterator yields.
            collector.OfClass(typeof(Autodesk.Revit.DB.ConnectorElement));
            elementIterator = collector.GetElementIterator();
            //Go through every element in family
            while (elementIterator.MoveNext())
            {
                element = elementIterator.Current;
                //Select the pipe or duct connector
                if (mepDiscipline == CMepDiscipline.mdPipe || mepDiscipline == CMepDiscipline.mdDuct)
                {
                    try
                    {
                        connectorElement = (ConnectorElement)element;
                        distance = connectorElement.CoordinateSystem.Origin;
                        double dist = distance.DistanceTo(origin);
                        double angle = connectorElement.CoordinateSystem.BasisZ.AngleTo(direction);
                        // Both tolerances must hold. Distance is in the document's internal length
                        // units, and the angle is in radians between BasisZ and the requested
                        // direction. For example, a connector at (1.01, 0, 0) with BasisZ (0, 0,
                        // 1), searched with origin (1, 0, 0) and direction (0, 0, 1), gives dist
                        // 0.01 < 0.02 and angle 0 < 0.001, so it matches. A reversed direction
                        // gives angle π and is rejected.
                        if (dist < 0.02 && angle < 0.001)
                        {
                            m_connectorElement = connectorElement;
                            // Keeps this instance reachable by the garbage collector up to this
                            // point. The same call appears before the returns of most methods in
                            // this class.
                            GC.KeepAlive(this);

                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The first exception ends the whole search with false, so connectors
                        // later in the iteration are not examined.
                        StaticUtils.traceError(m_application, "CRevFamilyConnector::get exception: " + ex.Message);
                        GC.KeepAlive(this);
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Aligns a rectangular connector found by get with m_qmdNormal. Round and other profiles
        /// return at once and leave m_rotation unchanged.
        /// </summary>
        public void rectConnectorRotation()
        { 
            XYZ connectorOrigo = null;
            if (connectorElement.Shape != ConnectorProfileType.Rectangular)
            {
                GC.KeepAlive(this);
                return;
            }

            // The connector's local Y axis is the side direction of the rectangle compared with
            // the requested normal. Normalize keeps the measurement independent of the vector's
            // length.
            connectorOrigo = connectorElement.CoordinateSystem.BasisY;

            connectorOrigo = connectorOrigo.Normalize();
            // The angle is stored even when no rotation follows. For example, qmdNormal (1, 0, 0)
            // against BasisY (0, 1, 0) gives π/2, which then triggers rotate.
            m_rotation = m_qmdNormal.AngleTo(connectorOrigo);

            // An angle within 0.001 of 0 or π means the rectangle's sides already lie along the
            // normal, either same or opposite way, so rotate is called only for angles outside
            // those two bands.
            if ((Math.Abs(m_rotation - 0.0) > 0.001) && (Math.Abs(m_rotation - Math.PI) > 0.001))
            {
                rotate();
            }
        }

        /// <summary>
        /// Each connectorParamsAdd overload wraps a connector built-in parameter, plus an optional
        /// family parameter description and value, into one CRevElementParam and appends it. This
        /// overload names the family parameter by its own built-in id, so
        /// setValueAndParamToConnector looks it up through FamilyManager by that id.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, BuiltInParameter familyParam)
        {
            CRevFamilyParam revFamilyParam = new CRevFamilyParam(familyParam);
            CRevElementParam revElementParam = new CRevElementParam(elemParam, revFamilyParam);
            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Takes an already built family parameter description, which may be built-in, shared or
        /// custom; setValueAndParamToConnector branches on which it is.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, CRevFamilyParam familyParam)
        {
            CRevElementParam revElementParam = new CRevElementParam(elemParam, familyParam);
            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The family parameter description is built from the document and a CParamId.
        /// </summary>
        public void connectorParamsAdd(Autodesk.Revit.DB.Document doc, BuiltInParameter elemParam, CParamId paramId)
        {
            CRevFamilyParam revFamilyParam = new CRevFamilyParam(doc, paramId);
            CRevElementParam revElementParam = new CRevElementParam(elemParam, revFamilyParam);
            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The family parameter description is built from the document and a shared-parameter id;
        /// setPowerParams uses this overload for its five electrical mappings.
        /// </summary>
        public void connectorParamsAdd(Autodesk.Revit.DB.Document doc, BuiltInParameter elemParam, CSharedParamId paramId)
        {
            var familyParam = new CRevFamilyParam(doc, paramId);
            var revElementParam = new CRevElementParam(elemParam, familyParam);

            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The family parameter is described by name only.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, string paramName)
        {
            CRevFamilyParam revFamilyParam = new CRevFamilyParam(paramName);
            CRevElementParam revElementParam = new CRevElementParam(elemParam, revFamilyParam);
            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Describes a custom family parameter by name, type, group and instance flag, and attaches
        /// a value. setValueAndParamToConnector creates the parameter if it does not exist,
        /// associates it, then writes the value to the family's current type.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, string familyParam, ForgeTypeId familyParamType, ForgeTypeId familyParamGroup, bool isInstant, CRevParamValue value)
        {
            CRevFamilyParam revFamilyParam = new CRevFamilyParam(familyParam, familyParamType, familyParamGroup, isInstant);
            CRevElementParam revElementParam = new CRevElementParam(elemParam, revFamilyParam, value);
            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same as the previous overload but without a value, so only the association is made.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, string familyParam, ForgeTypeId familyParamType, ForgeTypeId familyParamGroup, bool isInstant)
        {
            CRevFamilyParam revFamilyParam =
                new CRevFamilyParam(familyParam, familyParamType, familyParamGroup, isInstant);
            CRevElementParam revElementParam =
                new CRevElementParam(elemParam, revFamilyParam);
            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Has no family parameter, so setValueAndParamToConnector writes the value straight onto
        /// the connector's own parameter and creates no association.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, CRevParamValue value)
        {
            CRevElementParam revElementParam = new CRevElementParam(elemParam, value);
            m_connectorParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Holder mappings use a parameter name on the holder instance instead of a built-in id,
        /// and they go to m_connectorHolderParams through its getter.
        /// </summary>
        public void holderParamsAdd(string elemParam, string familyParam, ForgeTypeId familyParamType, ForgeTypeId familyParamGroup, bool isInstant)
        {
            CRevFamilyParam revFamilyParam =
                new CRevFamilyParam(familyParam, familyParamType, familyParamGroup, isInstant);
            CRevElementParam revElementParam =
                new CRevElementParam(elemParam, revFamilyParam);
            connectorHolderParams.Add(revElementParam);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// An id counts as electrical when it falls in the power range 701–719 or in one of the
        /// extra-low-voltage ranges, which together cover 721–739. Ids 720 and 740, and the
        /// drainage and conduit ranges, are not electrical.
        /// </summary>
        public static bool isQmdTypeElectrical(Int32 qmdConnectorTypeId)
        {
            if (isQmdTypePower(qmdConnectorTypeId) ||
              isQmdTypeExtraLowVoltage(qmdConnectorTypeId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inclusive range 701–719.
        /// </summary>
        public static bool isQmdTypePower(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 701 &&
              qmdConnectorTypeId <= 719)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Union of the seven subranges tested below. They are contiguous and together cover 721
        /// through 739 inclusive.
        /// </summary>
        public static bool isQmdTypeExtraLowVoltage(Int32 qmdConnectorTypeId)
        {
            if (isQmdTypeControls(qmdConnectorTypeId) ||
              isQmdTypeCommunication(qmdConnectorTypeId) ||
              isQmdTypeData(qmdConnectorTypeId) ||
              isQmdTypeFireAlarm(qmdConnectorTypeId) ||
              isQmdTypeNurseCall(qmdConnectorTypeId) ||
              isQmdTypeSecurity(qmdConnectorTypeId) ||
              isQmdTypeTelephone(qmdConnectorTypeId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inclusive range 721–724; the following checks continue without gaps up to 739.
        /// </summary>
        public static bool isQmdTypeControls(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 721 &&
              qmdConnectorTypeId <= 724)
            {
                return true;
            }

            return false;
        }

        public static bool isQmdTypeCommunication(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 725 &&
              qmdConnectorTypeId <= 728)
            {
                return true;
            }

            return false;
        }

        public static bool isQmdTypeData(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 729 &&
              qmdConnectorTypeId <= 732)
            {
                return true;
            }

            return false;
        }

        public static bool isQmdTypeFireAlarm(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 733 &&
              qmdConnectorTypeId <= 734)
            {
                return true;
            }

            return false;
        }

        public static bool isQmdTypeNurseCall(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 735 &&
              qmdConnectorTypeId <= 736)
            {
                return true;
            }

            return false;
        }

        public static bool isQmdTypeSecurity(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 737 &&
              qmdConnectorTypeId <= 738)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The range has a single value, so only 739 passes.
        /// </summary>
        public static bool isQmdTypeTelephone(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 739 &&
              qmdConnectorTypeId <= 739)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inclusive range 601–619; isQmdTypeElectrical does not include it.
        /// </summary>
        public static bool isQmdTypeDrainage(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 601 &&
              qmdConnectorTypeId <= 619)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inclusive range 741–759; isQmdTypeElectrical does not include it, so conduit connectors
        /// land in the non-electrical list.
        /// </summary>
        public static bool isQmdTypeConduit(Int32 qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 741 &&
              qmdConnectorTypeId <= 759)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For ids 721–739, sets the electrical system type from the matching subrange and marks
        /// the connector as an electrical connector to be created statically with no holder family.
        /// Ids outside that range leave every field unchanged.
        /// </summary>
        public void setElvParams(Autodesk.Revit.DB.Document doc)
        {
            // The subranges tested inside cover every id in 721–739, so one of the named branches
            // always matches. For example, 730 falls in 729–732 and becomes Data.
            if (qmdTypeID >= 721 &&
              qmdTypeID <= 739)
            {
                if (isQmdTypeControls(qmdTypeID))
                {
                    eSystemType = ElectricalSystemType.Controls;
                }
                else if (isQmdTypeCommunication(qmdTypeID))
                {
                    eSystemType = ElectricalSystemType.Communication;
                }
                else if (isQmdTypeData(qmdTypeID))
                {
                    eSystemType = ElectricalSystemType.Data;
                }
                else if (isQmdTypeFireAlarm(qmdTypeID))
                {
                    eSystemType = ElectricalSystemType.FireAlarm;
                }
                else if (isQmdTypeNurseCall(qmdTypeID))
                {
                    eSystemType = ElectricalSystemType.NurseCall;
                }
                else if (isQmdTypeSecurity(qmdTypeID))
                {
                    eSystemType = ElectricalSystemType.Security;
                }
                else if (isQmdTypeTelephone(qmdTypeID))
                {
                    eSystemType = ElectricalSystemType.Telephone;
                }
                else
                {
                    eSystemType = ElectricalSystemType.Data;
                }
                // These four assignments choose the static branch in create and clear the holder
                // names, because electrical connectors here are not placed through a holder
                // family.
                mepDiscipline = CMepDiscipline.mdElectrical;
                creationMethod = CConnectorCreationMethod.cmStatic;
                holderFamilyName = string.Empty;
                holderSymbolName = string.Empty;
            }
        }

        /// <summary>
        /// For ids 701–719, sets the power circuit system type and the same static, holder-less
        /// settings as setElvParams. The ref flag is shared across all the connectors a caller
        /// processes, so the five power load mappings are queued only on the first power connector
        /// handled.
        /// </summary>
        public void setPowerParams(Autodesk.Revit.DB.Document doc, ref bool isPowerConnectorFound)
        {
            if (qmdTypeID >= 701 &&
              qmdTypeID <= 719)
            {
                eSystemType = ElectricalSystemType.PowerCircuit;
                // For example, with two power connectors and the flag starting false, the first
                // gets the five mappings and sets the flag. The second sees true and gets none, so
                // the family ends up with a single set of load parameters.
                if (!isPowerConnectorFound)
                {
                    connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_APPARENT_LOAD, CSharedParamId.ApparentPowerShared);
                    connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_NUMBER_OF_POLES, CSharedParamId.NumberOfPoles);
                    connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_POWER_FACTOR, CSharedParamId.CosPhi);
                    connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_VOLTAGE, CSharedParamId.Voltage);
                    connectorParamsAdd(doc, BuiltInParameter.RBS_ELEC_LOAD_CLASSIFICATION, CSharedParamId.ELoadClassification);

                    // Set only inside this branch, so a non-power id never consumes the flag.
                    isPowerConnectorFound = true;
                }

                mepDiscipline = CMepDiscipline.mdElectrical;
                creationMethod = CConnectorCreationMethod.cmStatic;
                holderFamilyName = string.Empty;
                holderSymbolName = string.Empty;
            }
        }

        /// <summary>
        /// Returns a new list that keeps input order and holds the same connector instances, not
        /// copies. A null input gives null, and an empty input gives an empty list.
        /// </summary>
        public static List<CRevFamilyConnector> fetchRfaNonElectricalConnectors(List<CRevFamilyConnector> rfaConnectors)
        {
            CRevFamilyConnector revFamilyConnector = null;
            List<CRevFamilyConnector> nonElectricalConnectors = null;

            if (rfaConnectors == null)
            {
                return null;
            }

            nonElectricalConnectors = new List<CRevFamilyConnector>();
            // An id such as 720 or 745 fails isQmdTypeElectrical and is kept here.
            foreach (CRevFamilyConnector iter in rfaConnectors)
            {
                revFamilyConnector = iter;
                if (!isQmdTypeElectrical(revFamilyConnector.qmdTypeID))
                {
                    nonElectricalConnectors.Add(revFamilyConnector);
                }
            }

            return nonElectricalConnectors;
        }

        /// <summary>
        /// Complement of fetchRfaNonElectricalConnectors over the same input: each connector lands
        /// in exactly one of the two lists, in its original order.
        /// </summary>
        public static List<CRevFamilyConnector> fetchRfaElectricalConnectors(List<CRevFamilyConnector> rfaConnectors)
        {
            CRevFamilyConnector revFamilyConnector = null;
            List<CRevFamilyConnector> electricalConnectors = null;

            if (rfaConnectors == null)
            {
                return null;
            }

            electricalConnectors = new List<CRevFamilyConnector>();
            foreach (CRevFamilyConnector iter in rfaConnectors)
            {
                revFamilyConnector = iter;
                if (isQmdTypeElectrical(revFamilyConnector.qmdTypeID))
                {
                    electricalConnectors.Add(revFamilyConnector);
                }
            }

            return electricalConnectors;
        }

        /// <summary>
        /// Comparison delegate for ascending order by qmdTypeID, for use with List.Sort. Equal ids
        /// return 0 with no tie-breaker, and List.Sort is not stable, so the relative order of
        /// connectors sharing an id is not preserved.
        /// </summary>
        public static int sortByTypeId(CRevFamilyConnector connector1, CRevFamilyConnector connector2)
        {
            if (connector1.qmdTypeID == connector2.qmdTypeID)
            {
                return 0;
            }
            else if (connector1.qmdTypeID > connector2.qmdTypeID)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Applies each queued connector mapping to m_connectorElement. With a family parameter, it
        /// finds or creates that parameter, associates the connector parameter with it, and sets
        /// any value on the family's current type. Without one, it writes the value directly to the
        /// connector parameter. Revit accepts these changes only inside an open transaction. The
        /// method always returns true, even when entries failed.
        /// </summary>
        private bool setValueAndParamToConnector()
        {
            CRevElementParam revElementParam = null;

            Autodesk.Revit.DB.FamilyParameter famParam;
            CRevFamilyParam revFamilyParam;
            string typeMark;
            Autodesk.Revit.DB.Parameter connParam = null;
            revFamilyParam = null;
            famParam = null;
            Autodesk.Revit.DB.FamilyParameter qmdConnectorListFamilyParam = null;
            typeMark = null;
            String prefix = null;
            System.Exception ex = null;
            foreach (CRevElementParam tmp in m_connectorParams)
            {
                revElementParam = tmp;
                try
                {
                    // Reads the connector's built-in parameter first, because both branches below
                    // use it, as the association source or as the direct write target.
                    connParam = m_connectorElement.get_Parameter(revElementParam.builtInParamName);

                    if (revElementParam.associatedFamilyParam != null)
                    {
                        revFamilyParam = revElementParam.associatedFamilyParam;
                        famParam = null;

                        // Lookup order follows the description's kind: built-in id, shared GUID,
                        // or plain name.
                        if (revFamilyParam.isBuiltIn)
                        {
                            famParam = m_familyDocument.FamilyManager.get_Parameter(revFamilyParam.builtInParameter);
                        }
                        else if (revFamilyParam.isShared)
                        {
                            Guid paramGuid = revFamilyParam.guid;
                            famParam = m_familyDocument.FamilyManager.get_Parameter(paramGuid);
                        }
                        else
                        {
                            famParam = m_familyDocument.FamilyManager.get_Parameter(revFamilyParam.name);
                        }

                        // Only a custom parameter, neither shared nor built-in, is created when it
                        // is missing. A missing shared or built-in parameter stays null, and the
                        // association below then throws into the catch, which skips this entry.
                        if (famParam == null)
                        {
                            //Custom parameter
                            if (!revFamilyParam.isShared&&
                              !revFamilyParam.isBuiltIn)
                            {
                                famParam =
                                    ForgeCalls.FamilyManager_AddParameter(m_familyDocument.FamilyManager, revFamilyParam.name,
                                                                              revFamilyParam.group, revFamilyParam.type,
                                                                              revFamilyParam.isInstant);
                            }
                        }

                        // Links the connector parameter to the family parameter, so the connector
                        // value follows the family parameter from then on.
                        m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(connParam, famParam);

                        // FamilyManager.Set writes to the current family type only, so other types
                        // in the family keep their own values.
                        if (revElementParam.value != null)
                        {
                            if (revElementParam.value.is_int)
                            {
                                m_familyDocument.FamilyManager.Set(famParam, revElementParam.value.valueInt);
                            }

                            if (revElementParam.value.is_double)
                            {
                                m_familyDocument.FamilyManager.Set(famParam, revElementParam.value.valueDouble);
                            }

                            if (revElementParam.value.is_String)
                            {
                                m_familyDocument.FamilyManager.Set(famParam, revElementParam.value.valueString);
                            }

                            if (revElementParam.value.is_ElementId)
                            {
                                m_familyDocument.FamilyManager.Set(famParam, revElementParam.value.valueElementId);
                            }
                        }

                        //Set up QmdConnectorList parameter
                        if (m_isParametricRfa &&
                          revElementParam.builtInParamName == BuiltInParameter.CONNECTOR_SYMBOL_TYPE)
                        {
                            // QmdConnectorList is a family text parameter, created as a type
                            // parameter in the mechanical group on first use, that collects pairs
                            // of connector type id and family parameter name.
                            qmdConnectorListFamilyParam = m_familyDocument.FamilyManager.get_Parameter("QmdConnectorList");
                            if (qmdConnectorListFamilyParam == null)
                            {
                                qmdConnectorListFamilyParam =
                                    ForgeCalls.FamilyManager_AddParameter(m_familyDocument.FamilyManager, "QmdConnectorList",
                                                                              FBuiltInParameterGroup.GetId("PG_MECHANICAL"),
                                                                              FParameterType.GetId("Text"),
                                                                              false);
                            }

                            // A missing value is treated as empty, so the first entry gets no
                            // leading separator.
                            typeMark = m_familyDocument.FamilyManager.CurrentType.AsString(qmdConnectorListFamilyParam);
                            if (typeMark == null)
                            {
                                typeMark = "";
                            }

                            prefix = null;
                            // A separator is added only when the existing text is longer than two
                            // characters. For example, with an empty list, id 712 and family
                            // parameter "P1", the text becomes "712;P1". A later id 721 with "P2"
                            // then gives "712;P1;721;P2".
                            if (typeMark.Length > 2)
                            {
                                prefix = ";";
                            }
                            else
                            {
                                prefix = "";
                            }

                            // Uses famParam, so this step also requires the family parameter to
                            // have been resolved or created above.
                            typeMark = typeMark + prefix + Convert.ToString(m_qmdTypeID) + ";" + famParam.Definition.Name;

                            m_familyDocument.FamilyManager.Set(qmdConnectorListFamilyParam, typeMark);
                        }
                    }
                    else
                    {
                        // No family parameter: the value goes onto the connector's own parameter,
                        // and nothing is associated.
                        if (revElementParam.value != null)
                        {
                            if (revElementParam.value.is_int)
                            {
                                connParam.Set(revElementParam.value.valueInt);
                            }

                            if (revElementParam.value.is_double)
                            {
                                connParam.Set(revElementParam.value.valueDouble);
                            }

                            if (revElementParam.value.is_String)
                            {
                                connParam.Set(revElementParam.value.valueString);
                            }

                            if (revElementParam.value.is_ElementId)
                            {
                                connParam.Set(revElementParam.value.valueElementId);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The error is logged and the loop moves on to the next mapping, so one bad
                    // entry does not stop the rest.
                    ex = exception;
                    StaticUtils.traceError(m_application, "CRevFamilyConnector::setValueAndParamToConnector exception: " + ex.Message);
                    // 2017-01-03. Continue exectution.
                }
            }

            GC.KeepAlive(this);
            // Always true, so a caller cannot tell from the result that any entry failed; failures
            // show up only in the trace.
            return true;
        }

        /// <summary>
        /// Holder version of setValueAndParamToConnector, using m_holderInstance and name lookup.
        /// The family parameter path only creates and associates and does not write a value. Values
        /// are written only for entries without a family parameter. Each failing entry is logged
        /// and skipped, and the method returns true.
        /// </summary>
        private bool setValueAndParamToConnectorHolder()
        {
            CRevElementParam revElementParam = null;

            CRevFamilyParam revFamilyParam;
            Autodesk.Revit.DB.Parameter connParam = null;
            revFamilyParam = null;
            Autodesk.Revit.DB.FamilyParameter famParam = null;
            System.Exception ex = null;
            foreach (CRevElementParam tmp in m_connectorHolderParams)
            {
                revElementParam = tmp;
                try
                {
                    // The holder parameter is found by its name string. LookupParameter returns
                    // the first parameter with that name.
                    connParam = m_holderInstance.LookupParameter(revElementParam.name);

                    if (revElementParam.associatedFamilyParam != null)
                    {
                        revFamilyParam = revElementParam.associatedFamilyParam;
                        // Family parameters here are looked up by name only, whatever kind the
                        // description declares.
                        famParam = m_familyDocument.FamilyManager.get_Parameter(revFamilyParam.name);

                        // A missing parameter is created unless the description is shared. A
                        // missing shared parameter leaves famParam null, so the association throws
                        // and the catch skips the entry.
                        if (famParam == null)
                        {
                            //Custom parameter
                            if (!revFamilyParam.isShared)
                            {
                                famParam =
                                    ForgeCalls.FamilyManager_AddParameter(m_familyDocument.FamilyManager, revFamilyParam.name,
                                                                              revFamilyParam.group, revFamilyParam.type,
                                                                              revFamilyParam.isInstant);
                            }
                        }

                        // Links the holder instance parameter to the family parameter.
                        m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(connParam, famParam);
                    }
                    else
                    {
                        // No family parameter: the value is written directly onto the holder
                        // instance parameter.
                        if (revElementParam.value != null)
                        {
                            if (revElementParam.value.is_int)
                            {
                                connParam.Set(revElementParam.value.valueInt);
                            }

                            if (revElementParam.value.is_double)
                            {
                                connParam.Set(revElementParam.value.valueDouble);
                            }

                            if (revElementParam.value.is_String)
                            {
                                connParam.Set(revElementParam.value.valueString);
                            }

                            if (revElementParam.value.is_ElementId)
                            {
                                connParam.Set(revElementParam.value.valueElementId);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    ex = exception;
                    // Logs the error and continues with the next holder mapping.
                    StaticUtils.traceError(m_application, "CRevFamilyConnector::setValueAndParamToConnectorHolder exception: " + ex.Message);
                    // 2017-01-03. Continue exectution.
                }
            }

            GC.KeepAlive(this);
            // Always true, as in setValueAndParamToConnector.
            return true;
        }

        /// <summary>
        /// Scans every FamilySymbol in the document and returns the first whose type name and
        /// family name both match, ignoring case. When none matches, it logs a trace error and
        /// returns null.
        /// </summary>
        private FamilySymbol findFamilySymbol(Autodesk.Revit.DB.Document document, string familyName, string symbolName)
        {
            ElementClassFilter filter = null;
            FilteredElementCollector collector = null;
            IList<Element> elements = null;
            IEnumerator<Element> symbolIterator = null;
            Element element = null;
            FamilySymbol symbol = null;


            // The class filter limits the collected elements to FamilySymbol, so the cast in the
            // loop holds for each of them.
            filter = new ElementClassFilter(typeof(FamilySymbol));
            collector = new FilteredElementCollector(document);
            collector.WherePasses(filter);
            elements = collector.ToElements();
            symbolIterator = elements.GetEnumerator();

            try
            {
                while (symbolIterator.MoveNext())
                {
                    element = symbolIterator.Current;
                    symbol = (FamilySymbol)element;
                    // 2016-02-22. Comparison should be case insensitive.
                    if (symbol.Name.Equals(symbolName, StringComparison.OrdinalIgnoreCase) &&
                      symbol.Family.Name.Equals(familyName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Returns the first match in collector order, so when several symbols
                        // match case-insensitively, which one is returned depends on that order.
                        GC.KeepAlive(this);
                        return symbol;
                    }
                }
            }
            finally
            {
                // The finally block disposes the enumerator both on an early return with a match
                // and when the scan finishes without one.
                if (symbolIterator != null)
                {
                    symbolIterator.Dispose();
                }
            }

            // Reached only when no symbol matched. The trace goes through the document's own
            // Application, so m_application does not need to be set here.
            StaticUtils.traceError(document.Application, "CRevFamilyConnector::findFamilySymbol failed");
            GC.KeepAlive(this);
            return null;
        }
    }
}
