/*
 * Sorts the HVAC connectors of mechanical equipment instances into supply, outdoor, extract and
 * exhaust groups, collects the project's duct systems that fit each group, and attaches the
 * connectors to chosen systems. The constructor fills the four connector lists from the given
 * instances. readSystems then fills the four system lists, and the setSelected methods look names
 * up in those lists, so they find nothing until readSystems has run. setSystems takes the selected
 * systems of a CAhuSystems, this one or another, and links this object's connectors to them inside
 * one transaction through setBaseEquipment.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Manage and find AHU systems.
    /// </summary>
    public class CAhuSystems : IDisposable
    {
        /// <summary>
        /// Group codes compared against the system type that CAhuFamilyCreatorBase.getConnectorData
        /// reports, and used here to pick the list a connector or system belongs to; supply and
        /// outdoor share the supply-air duct type and are told apart by flow direction.
        /// </summary>
        private const int SupplyAirType = 51;
        private const int ReturnAirType = 52;
        private const int OutdoorAirType = 53;
        private const int ExhaustAirType = 54;

        /// <summary>
        /// Values of the family symbol's PartTypeId parameter, read in getDeviceSystemTypes, that
        /// change how supply-air connectors are classified.
        /// </summary>
        private const int RecoveryUnitPartType = 210;
        private const int AirTerminalIntakePartType = 402;

        /// <summary>
        /// All lists start empty and all selections null, so the getters never return a null list.
        /// With null instances no connectors are collected, and setSystems then has nothing to
        /// attach.
        /// </summary>
        public CAhuSystems(Document project, List<Element> instances)
        {
            m_supplySystems = new List<MechanicalSystem>();
            m_outdoorSystems = new List<MechanicalSystem>();
            m_extractSystems = new List<MechanicalSystem>();
            m_exhaustSystems = new List<MechanicalSystem>();
            m_selectedSupplySystem = null;
            m_selectedOutdoorSystem = null;
            m_selectedExtractSystem = null;
            m_selectedExhaustSystem = null;
            m_supplyConnectors = new List<Connector>();
            m_outdoorConnectors = new List<Connector>();
            m_extractConnectors = new List<Connector>();
            m_exhaustConnectors = new List<Connector>();
            m_project = project;
            if (instances != null)
            {
                findConnectors(instances);
            }
        }
        /// <summary>
        /// Appends to the existing lists without clearing them, so a second call lists each
        /// matching system twice. Outdoor and supply both query supply-air duct systems and are
        /// separated by the device check in readSystemsByTypeId.
        /// </summary>
        public void readSystems()
        {
            readSystemsByTypeId(SupplyAirType, m_supplySystems);
            readSystemsByTypeId(OutdoorAirType, m_outdoorSystems);
            readSystemsByTypeId(ReturnAirType, m_extractSystems);
            readSystemsByTypeId(ExhaustAirType, m_exhaustSystems);
        }
        /// <summary>
        /// Attaches every connector group to the matching selected system of systems inside one
        /// transaction; a null selection leaves that group untouched. The first connector that
        /// setBaseEquipment rejects ends the call with false, and because Commit is skipped the
        /// transaction is rolled back when the using block disposes it, undoing earlier assignments
        /// in the same call. Any exception is written to the Revit journal and also yields false.
        /// </summary>
        public bool setSystems(CAhuSystems systems)
        {
            try
            {
                using (Transaction transaction = new Transaction(m_project, "Set systems"))
                {
                    transaction.Start();
                    foreach (Connector connector in m_supplyConnectors)
                    {
                        if (setBaseEquipment(connector, systems.selectedSupplySystem) == false)
                        {
                            return false;
                        }
                    }
                    foreach (Connector connector in m_outdoorConnectors)
                    {
                        if (setBaseEquipment(connector, systems.selectedOutdoorSystem) == false)
                        {
                            return false;
                        }
                    }
                    foreach (Connector connector in m_extractConnectors)
                    {
                        if (setBaseEquipment(connector, systems.selectedExtractSystem) == false)
                        {
                            return false;
                        }
                    }
                    foreach (Connector connector in m_exhaustConnectors)
                    {
                        if (setBaseEquipment(connector, systems.selectedExhaustSystem) == false)
                        {
                            return false;
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (System.Exception exc)
            {
                // The journal entry holds the exception's namespace, type name, message and stack
                // trace; by this point the using block has disposed the uncommitted transaction.
                m_project.Application.WriteJournalComment("\n\rRevitCommonUtils CAhuSystems::setSystems" +
                                                           " exception:" +
                                                           "\n\r" + exc.GetType().Namespace + "::" + exc.GetType().Name +
                                                           "\n\r" + exc.Message +
                                                           "\n\r" + exc.StackTrace, true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// System lists filled by readSystems; the getters hand out the field's own list.
        /// </summary>
        public List<MechanicalSystem> supplySystems
        {
            get { return m_supplySystems; }
        }
        public List<MechanicalSystem> outdoorSystems
        {
            get { return m_outdoorSystems; }
        }
        public List<MechanicalSystem> extractSystems
        {
            get { return m_extractSystems; }
        }
        public List<MechanicalSystem> exhaustSystems
        {
            get { return m_exhaustSystems; }
        }
        /// <summary>
        /// Selections set by the setSelected methods; null until a name has been found.
        /// </summary>
        public MechanicalSystem selectedSupplySystem
        {
            get { return m_selectedSupplySystem; }
        }
        public MechanicalSystem selectedOutdoorSystem
        {
            get { return m_selectedOutdoorSystem; }
        }
        public MechanicalSystem selectedExtractSystem
        {
            get { return m_selectedExtractSystem; }
        }
        public MechanicalSystem selectedExhaustSystem
        {
            get { return m_selectedExhaustSystem; }
        }
        /// <summary>
        /// Searches the supply list only, so a name that is in another group, or any name before
        /// readSystems has run, gives null and clears the earlier selection.
        /// </summary>
        public void setSelectedSupplySystem(string systemName)
        {
            m_selectedSupplySystem = getSystemByName(SupplyAirType, systemName);
        }
        public void setSelectedOutdoorSystem(string systemName)
        {
            m_selectedOutdoorSystem = getSystemByName(OutdoorAirType, systemName);
        }
        public void setSelectedExtractSystem(string systemName)
        {
            m_selectedExtractSystem = getSystemByName(ReturnAirType, systemName);
        }
        public void setSelectedExhaustSystem(string systemName)
        {
            m_selectedExhaustSystem = getSystemByName(ExhaustAirType, systemName);
        }
        /// <summary>
        /// Connector groups built by findConnectors in the constructor; the getters hand out the
        /// field's own list.
        /// </summary>
        public List<Connector> supplyConnectors
        {
            get { return m_supplyConnectors; }
        }
        public List<Connector> outdoorConnectors
        {
            get { return m_outdoorConnectors; }
        }
        public List<Connector> extractConnectors
        {
            get { return m_extractConnectors; }
        }
        public List<Connector> exhaustConnectors
        {
            get { return m_exhaustConnectors; }
        }
        /// <summary>
        /// Returns false only when the system type's classification differs from the connector's
        /// duct system type, compared by casting both through their integer values, so the two
        /// enums must line up numerically. A null system changes nothing and returns true. The
        /// first accepted connector becomes the system's base equipment connector; later ones, such
        /// as a unit's second supply connector, are added to the system as member connectors.
        /// Modifies the document, so it needs an open transaction such as the one setSystems
        /// starts.
        /// </summary>
        public bool setBaseEquipment(Connector connector, MechanicalSystem system)
        {
            ConnectorSet connectorSet = null;
            if (system != null)
            {
                MechanicalSystemType mechanicalSystemType =
                    (MechanicalSystemType)m_project.GetElement(system.GetTypeId());
                if (mechanicalSystemType.SystemClassification !=
                    (MEPSystemClassification)(int)connector.DuctSystemType)
                {
                    return false;
                }

                if (system.BaseEquipmentConnector == null)
                {
                    system.BaseEquipmentConnector = connector;
                }
                else
                {
                    connectorSet = new ConnectorSet();
                    connectorSet.Insert(connector);
                    system.Add(connectorSet);
                }
            }
            return true;
        }
        /// <summary>
        /// Looks only at elements in the mechanical equipment category, casts each to
        /// FamilyInstance, and sorts only its HVAC-domain connectors into the four connector lists.
        /// </summary>
        private void findConnectors(List<Element> instances)
        {
            System.Collections.IEnumerator iter = null;
            FamilyInstance familyInstance = null;
            Connector connector = null;
            foreach (Element item in instances)
            {
                if ((long)Welvidor.RevitAPI.Element.ElemId.GetCategoryValue(item.Category.Id) !=
                    (long)BuiltInCategory.OST_MechanicalEquipment)
                {
                    continue;
                }

                familyInstance = (FamilyInstance)item;
                iter = familyInstance.MEPModel.ConnectorManager.Connectors.GetEnumerator();
                // The as-cast gives null when the enumerator is not disposable, which the using
                // statement accepts.
                using (System.IDisposable disp = iter as System.IDisposable)
                {
                    while (iter.MoveNext() == true)
                    {
                        connector = (Connector)iter.Current;
                        if (connector.Domain != Domain.DomainHvac)
                        {
                            continue;
                        }

                        string name = "";
                        double height = 0.0;
                        double width = 0.0;
                        int systemType = 0;
                        // Family connector data takes precedence; a connector that reports a code
                        // other than the four group codes is dropped and does not fall back to its
                        // duct settings.
                        if (CAhuFamilyCreatorBase.getConnectorData(connector, ref name, ref height, ref width, ref systemType) == true)
                        {
                            if (systemType == SupplyAirType)
                            {
                                m_supplyConnectors.Add(connector);
                            }
                            else if (systemType == OutdoorAirType)
                            {
                                m_outdoorConnectors.Add(connector);
                            }
                            else if (systemType == ReturnAirType)
                            {
                                m_extractConnectors.Add(connector);
                            }
                            else if (systemType == ExhaustAirType)
                            {
                                m_exhaustConnectors.Add(connector);
                            }
                        }
                        else if (connector.DuctSystemType == DuctSystemType.SupplyAir)
                        {
                            if (connector.AssignedFlowDirection == FlowDirectionType.Out)
                            {
                                m_supplyConnectors.Add(connector);
                            }
                            else
                            {
                                m_outdoorConnectors.Add(connector);
                            }
                        }
                        else if (connector.DuctSystemType == DuctSystemType.ReturnAir)
                        {
                            m_extractConnectors.Add(connector);
                        }
                        else if (connector.DuctSystemType == DuctSystemType.ExhaustAir)
                        {
                            m_exhaustConnectors.Add(connector);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds to systems each duct system of the mapped type that has no base equipment yet,
        /// contains at least one mechanical equipment or duct terminal element, and whose every
        /// such device has a connector on this system classified as systemType by
        /// getDeviceSystemTypes. Example: for OutdoorAirType the supply-air systems are queried; a
        /// system whose device connector is classified SupplyAirType lacks OutdoorAirType, so
        /// hasOtherType is set and the system lands only in the supply list.
        /// </summary>
        private void readSystemsByTypeId(int systemType, List<MechanicalSystem> systems)
        {
            bool deviceRequired = true;
            DuctSystemType ductSystemType = DuctSystemType.UndefinedSystemType;
            // SupplyAirType and OutdoorAirType both map to SupplyAir; a code that is not one of
            // the four leaves UndefinedSystemType.
            switch (systemType)
            {
                case SupplyAirType:
                    ductSystemType = DuctSystemType.SupplyAir;
                    break;
                // Note:
                // Revit does not have outdoor air duct systems
                case ReturnAirType:
                    ductSystemType = DuctSystemType.ReturnAir;
                    break;
                // Note:
                // Belvilix return air duct systems follows the extract air connectors.
                case OutdoorAirType:
                    ductSystemType = DuctSystemType.SupplyAir;
                    break;
                case ExhaustAirType:
                    ductSystemType = DuctSystemType.ExhaustAir;
                    break;
            }
            List<MechanicalSystem> mechanicalSystems =
                CElementIter.mechanicalSystems(m_project, ductSystemType);
            System.Collections.IEnumerator iter = null;
            Element element = null;
            foreach (MechanicalSystem ahuSystem in mechanicalSystems)
            {
                bool hasOtherType = false;
                bool hasDevice = false;
                // Systems already bound to equipment are not offered again.
                if (ahuSystem.BaseEquipmentConnector != null)
                {
                    continue;
                }

                iter = ahuSystem.Elements.GetEnumerator();
                using (System.IDisposable disp = iter as System.IDisposable)
                {
                    while (iter.MoveNext() == true)
                    {
                        element = (Element)iter.Current;
                        if (((long)Welvidor.RevitAPI.Element.ElemId.GetCategoryValue(element.Category.Id) ==
                                (long)BuiltInCategory.OST_MechanicalEquipment) ||
                            ((long)Welvidor.RevitAPI.Element.ElemId.GetCategoryValue(element.Category.Id) ==
                                (long)BuiltInCategory.OST_DuctTerminal))
                        {
                            // hasDevice is set before the cast, so a device element that is not a
                            // FamilyInstance still counts as present, but it is not type-checked
                            // because its InvalidCastException is swallowed below.
                            hasDevice = true;
                            try
                            {
                                FamilyInstance instance = (FamilyInstance)element;
                                List<int> schTypes = getDeviceSystemTypes(instance, ahuSystem);
                                if (schTypes.Contains(systemType) == false)
                                {
                                    hasOtherType = true;
                                }
                            }
                            catch (System.InvalidCastException)
                            {
                            }
                        }
                    }
                }

                // deviceRequired is fixed at true, so systems without any device element are
                // skipped.
                if (hasOtherType == false && hasDevice == deviceRequired)
                {
                    systems.Add(ahuSystem);
                }
            }
        }
        /// <summary>
        /// Returns one group code per connector of the instance that belongs to system, so the list
        /// can hold duplicates. Connectors with no system or with a different system are skipped.
        /// ClassificationType stays 0 if tryGetValue finds no part type, and then the non-recovery
        /// branch is used.
        /// </summary>
        private List<int> getDeviceSystemTypes(FamilyInstance instance, MechanicalSystem system)
        {
            Connector connector = null;
            List<int> systemTypes = new List<int>();
            int ClassificationType = 0;
            using (CElementParameters sym_params = new CElementParameters(instance.Symbol))
            {
                sym_params.tryGetValue(CParamId.PartTypeId, ref ClassificationType);
            }

            System.Collections.IEnumerator iter = instance.MEPModel.ConnectorManager.Connectors.GetEnumerator();
            using (System.IDisposable disp = iter as System.IDisposable)
            {
                while (iter.MoveNext() == true)
                {
                    connector = (Connector)iter.Current;
                    if (connector.MEPSystem == null)
                    {
                        continue;
                    }

                    if (connector.MEPSystem.Id != system.Id)
                    {
                        continue;
                    }

                    // For recovery units a supply-air connector flowing Out is the supply side and
                    // any other is the outdoor side, the same rule findConnectors uses.
                    if (ClassificationType == RecoveryUnitPartType)
                    {
                        if (connector.DuctSystemType == DuctSystemType.SupplyAir)
                        {
                            if (connector.AssignedFlowDirection == FlowDirectionType.Out)
                            {
                                systemTypes.Add(SupplyAirType);
                            }
                            else
                            {
                                systemTypes.Add(OutdoorAirType);
                            }
                        }
                        else if (connector.DuctSystemType == DuctSystemType.ReturnAir)
                        {
                            systemTypes.Add(ReturnAirType);
                        }
                        else if (connector.DuctSystemType == DuctSystemType.ExhaustAir)
                        {
                            systemTypes.Add(ExhaustAirType);
                        }
                    }
                    else
                    {
                        // For other devices the direction test is the other way round: a
                        // supply-air connector flowing In gives SupplyAirType, and an intake air
                        // terminal gives SupplyAirType whatever its direction; any other
                        // supply-air connector gives OutdoorAirType.
                        if (connector.DuctSystemType == DuctSystemType.SupplyAir)
                        {
                            if (ClassificationType == AirTerminalIntakePartType)
                            {
                                systemTypes.Add(SupplyAirType);
                            }
                            else if (connector.AssignedFlowDirection == FlowDirectionType.In)
                            {
                                systemTypes.Add(SupplyAirType);
                            }
                            else
                            {
                                systemTypes.Add(OutdoorAirType);
                            }
                        }
                        else if (connector.DuctSystemType == DuctSystemType.ReturnAir)
                        {
                            systemTypes.Add(ReturnAirType);
                        }
                        else if (connector.DuctSystemType == DuctSystemType.ExhaustAir)
                        {
                            systemTypes.Add(ExhaustAirType);
                        }
                    }
                }
            }
            return systemTypes;
        }
        /// <summary>
        /// Returns the first system in the group's list whose Name equals name, compared
        /// case-sensitively and ordinally, or null when none matches or systemType is not one of
        /// the four codes.
        /// </summary>
        private MechanicalSystem getSystemByName(int systemType, string name)
        {
            switch (systemType)
            {
                case SupplyAirType:
                    foreach (MechanicalSystem ahuSystem in m_supplySystems)
                    {
                        if (ahuSystem.Name.Equals(name))
                        {
                            return ahuSystem;
                        }
                    }
                    break;
                case ReturnAirType:
                    foreach (MechanicalSystem ahuSystem in m_extractSystems)
                    {
                        if (ahuSystem.Name.Equals(name))
                        {
                            return ahuSystem;
                        }
                    }
                    break;
                case OutdoorAirType:
                    foreach (MechanicalSystem ahuSystem in m_outdoorSystems)
                    {
                        if (ahuSystem.Name.Equals(name))
                        {
                            return ahuSystem;
                        }
                    }
                    break;
                case ExhaustAirType:
                    foreach (MechanicalSystem ahuSystem in m_exhaustSystems)
                    {
                        if (ahuSystem.Name.Equals(name))
                        {
                            return ahuSystem;
                        }
                    }
                    break;
            }
            return null;
        }
        /// <summary>
        /// Standard dispose pattern: the managed cleanup in releaseResources runs only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                releaseResources();
            }
        }
        /// <summary>
        /// SuppressFinalize tells the runtime not to finalize this object, and KeepAlive keeps it
        /// reachable until this call returns.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        private void releaseResources()
        {
        }
        /// <summary>
        /// Candidate systems per group, filled by readSystems and searched by getSystemByName.
        /// </summary>
        private List<MechanicalSystem> m_supplySystems;
        private List<MechanicalSystem> m_outdoorSystems;
        private List<MechanicalSystem> m_extractSystems;
        private List<MechanicalSystem> m_exhaustSystems;
        /// <summary>
        /// Chosen system per group; setSystems reads these from its argument, not from this
        /// instance.
        /// </summary>
        private MechanicalSystem m_selectedSupplySystem;
        private MechanicalSystem m_selectedOutdoorSystem;
        private MechanicalSystem m_selectedExtractSystem;
        private MechanicalSystem m_selectedExhaustSystem;
        /// <summary>
        /// HVAC connectors per group, collected from the constructor's instances; setSystems
        /// attaches them.
        /// </summary>
        private List<Connector> m_supplyConnectors;
        private List<Connector> m_outdoorConnectors;
        private List<Connector> m_extractConnectors;
        private List<Connector> m_exhaustConnectors;
        /// <summary>
        /// Document used for element lookup, the transaction and the journal entry.
        /// </summary>
        private Document m_project;
    }
}
