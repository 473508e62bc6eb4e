/*
 * Links a plugin device to Revit and installs it there as a family instance. AddRevitCommandData
 * must run first, because the install path and GetPlatformVersion use UiDoc and RvtApp.
 * InstallToPureRevit builds an XML request, has CPluginFamilyCreator make a family symbol from it,
 * then places instances. A duct accessory whose two end connectors point in different directions
 * is treated as a bend silencer and replaces a duct bend. Any other symbol is placed by
 * CInstanceCreator. Afterwards, flow and zero-valued shared parameters are written to every placed
 * instance, all inside one transaction group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.QPD;
using BelviLix.Plugins.Revit.Selections;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.Device
{
    /**
    * \brief Base device of BelviLix plugin. This device has all basic functions that BelviLix Devices require.
    */
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BaseBelviLixDevice : global::BelviLix.Plugins.Models.Device.PluginDevice
    {
        /**
        * In Revit, everything is feet. I.e. a scale and all distances presents with a unit of Feet.
        */
        private const double FeetToMillimeters = 304.8;
        /// <summary>
        /// 0.00328084 is about 1/304.8, the number of feet in one millimetre, so 1000 mm times this
        /// gives about 3.28 ft.
        /// </summary>
        private const double MillimetersToRevitInternalUnit = 0.00328084;
        /// <summary>
        /// This value equals the number of litres in one cubic foot: 0.3048³ × 1000 = 28.316846592.
        /// </summary>
        private const double LiterPerSecondToRevitInternalUnit = 28.316846592000005;
        /// <summary>
        /// Revit's internal pressure unit is kg/(ft·s²), so 1 Pa = 1 kg/(m·s²) equals 0.3048
        /// internal units.
        /// </summary>
        private const double PaToRevitInternalUnit = 0.3048;

        /**
        * \brief Base constructor will call InitializedDevice function.
         */
        public BaseBelviLixDevice()
        {
            // DataContractSerializer does not run constructors, so the OnDeserializing hook calls
            // the same initializer to give deserialized objects the same defaults.
            InitializeProperties();
        }

        /** \brief A Revit Document device. This instance will be linked to Revit and after this BelviLix Device can be linked to created device in drawing. */
        [System.Xml.Serialization.XmlIgnore]
        public FamilyInstance Instance { get; set; }

        /** \brief Parent instance like AHU for device inside ahu */
        [System.Xml.Serialization.XmlIgnore]
        public FamilyInstance ParentInstance { get; set; }

        /** \brief Block name for device installation if QPD code is not avalilable */
        public string CustomPartGeometry_ACAD_BlockName { get; set; }

        /** \brief Device type in Drawing: manufacturer specific / unspecified / BelviLix device */
        public string MagiPartType { get; set; }

        /** \brief A Revit Family symbol of device. This symbol is needed to create Revit device from BelviLix device. */
        [System.Xml.Serialization.XmlIgnore]
        public FamilySymbol ElementSymbol { get; set; }

        /** \brief Static Revit UI Document. UI Document can be used for example get selection or create element to active view etc. */
        [System.Xml.Serialization.XmlIgnore]
        public UIDocument UiDoc { get; private set; }

        /** \brief Static Revit Application. */
        [System.Xml.Serialization.XmlIgnore]
        public Autodesk.Revit.ApplicationServices.Application RvtApp { get; private set; }

        /**
         * \brief Returns a list of device known types needing for BelviLix Device serialization.
         * Serialization is used to save all device parameters in persistent string data.
         * After this BelviLix device data can be saved in Revit Family instance.
         * Then this device can be linked to device in drawing and all device data like outdoor temperature can be controlled by Revit User and
         * after update it also control visible device in drawing.
         * More detailed information you can check from .NET serialization.
         */
        public static List<Type> GetKnownTypes()
        {
            // The list returned from the AHU model is extended in place, and
            // BelviLixDevice.GetKnownTypes appends its own type to this result in the same way.
            List<Type> knownTypes = PluginAhu.GetKnownTypes();
            knownTypes.Add(typeof(BaseBelviLixDevice));
            return knownTypes;
        }

        /**
         * \brief OnDeserializingMethod is deserialization function. Deserialization function will be called when string data is deserialized to device.
         * After this function device data will be updated. For example device is deserialized, if BelviLix plugin logic will be changed
         * more information can be filled in to device and client side will required certain information etc.
         */
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            // Runs before member values are read from the stream, so any member present in the
            // data overwrites these defaults.
            InitializeProperties();
        }

        /** \brief InitializedDevice function will initialize all mandatory properties of Headerless BelviLix Device. */
        private void InitializeProperties()
        {
            // These start as empty strings rather than null, so a device never given a system,
            // code, block name or part type still carries string values.
            SystemID                                = string.Empty;
            UserCode                                = string.Empty;
            CustomPartGeometry_ACAD_BlockName       = string.Empty;
            MagiPartType                            = string.Empty;

            // The Revit handles belong to one open document and are XmlIgnore, so they start empty
            // and must be set again after construction or deserialization.
            ElementSymbol = null;
            Instance = null;
            ParentInstance = null;
        }

        /**
         * \brief AddCommandData add Revit UIDocument and Application to BelviLix Device. All BelviLix Devices are needed this
         * because Revit Application and Document are needed to Device Installation or Modification to drawing.
         */
        public void AddRevitCommandData(UIDocument uiDocument, Autodesk.Revit.ApplicationServices.Application application)
        {
            // Both values are kept on the device, so they must be set before Install.
            // GetPlatformVersion dereferences RvtApp, which stays null until this method is
            // called.
            UiDoc = uiDocument;
            RvtApp = application;
        }

        /** \brief Platform name needed on Modeless part selection */
        public override String GetPlatform()
        {
            return "Revit";
        }

        /** \brief Revit version number, for example "2020" */
        public override String GetPlatformVersion()
        {
            return RvtApp.VersionNumber;
        }

        /// <summary>
        /// The base device cannot install itself and reports failure. BelviLixDevice overrides this
        /// to serialize itself and call InstallToPureRevit.
        /// </summary>
        protected virtual bool InstallToDrw(bool move)
        {
            return false;
        }

        /**
         * \brief Installation to Revit
         */
        protected bool InstallToPureRevit(string xmlData)
        {
            // For a BelviLixDevice the XML is rebuilt with ProductCode and Vendor filled in; for
            // any other type it is passed through unchanged.
            xmlData = ValidateXmlData(xmlData);

            // The flow is the one read from the duct or bend the device is placed on; the other
            // values have no source here and are written as zeros.
            double flowRateLs = Properties.GetPropertyValue<double>("AirFlow_ls");
            double outputKw = 0;
            double shutOffPowerW = 0;
            double minFlowRateLs = 0;
            double maxFlowRateLs = 0;
            double totalPressureLossPa = 0;
            double staticPressurePa = 0;

            // The result is constant, so once a family symbol is created the method returns true
            // even if no instance is placed or the parameter writes are abandoned.
            const bool bResult = true;
            string installationFolder = InstallationInfo.GetInstance().GetInstallationDirectory();

            // CreateXmlForFamilyCreator fills this stream, and CPluginFamilyCreator reads the
            // family request from it.
            MemoryStream imagexmldata = new MemoryStream();
            if (!CreateXmlForFamilyCreator(imagexmldata))
            {
                return false;
            }

            // Every transaction below runs inside this group. Assimilate merges them into one undo
            // step, and RollBack on the bend silencer failure path discards them all.
            TransactionGroup insertFamily = new TransactionGroup(UiDoc.Document, "Insert family");
            insertFamily.Start();

            CPluginFamilyCreator famCreator = new CPluginFamilyCreator(RvtApp, UiDoc.Document, imagexmldata);

            FamilySymbol famSymbol = famCreator.CreateFamily();
            if (famSymbol != null)
            {
                List<Element> instances = null;
                    
                // Revit only allows model changes inside an open transaction. IsBendSilencer
                // places a probe instance, so the transaction must be started before that call.
                Transaction instalationTransaction = new Transaction(UiDoc.Document,"Install bend silencer");
                instalationTransaction.Start();
                if (IsBendSilencer(famSymbol))
                {
                    // The bend silencer path places, aligns and connects the silencer itself. A
                    // null result means a step failed or the user cancelled, so the transaction
                    // and the whole group are rolled back.
                    instances = InstallBendSilencer(RvtApp, UiDoc, famSymbol);
                    if (instances == null)
                    {
                        instalationTransaction.RollBack();
                        insertFamily.RollBack();
                        return false;
                    }

                    // Commiting needed here because later at some point all transactions will roll back
                    instalationTransaction.Commit();
                }
                else
                {
                    // Rolling back removes any probe instance IsBendSilencer left after deciding
                    // the symbol is not a bend silencer. CInstanceCreator then places the ordinary
                    // device.
                    instalationTransaction.RollBack();
                    CInstanceCreator instCreator = new CInstanceCreator(RvtApp, UiDoc, famSymbol);
                    instances = instCreator.placeInstances();
                }

                // A null or empty instance list skips the parameter writes, and the method still
                // returns true.
                if (instances != null)
                {
                    if (instances.Count > 0)
                    {
                        try
                        {
                            Transaction trans = new Transaction(UiDoc.Document, "Set instance parameters");
                            trans.Start();
                            foreach (var tmpInst in instances)
                            {
                                CElementParameters instElemParams = new CElementParameters(tmpInst);

                                // Duct terminals take the flow through Revit's built-in duct flow
                                // parameter. Every other category gets the full set of shared
                                // parameters, each converted from the given display unit.
                                if (tmpInst.CategoryIdValue() == (long)BuiltInCategory.OST_DuctTerminal)
                                {
                                    instElemParams.setValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, flowRateLs, UnitTypeId.LitersPerSecond);
                                }
                                else
                                {
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_220_v, flowRateLs, UnitTypeId.LitersPerSecond);
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_252_q, outputKw, UnitTypeId.Watts);
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_234_q, shutOffPowerW, UnitTypeId.Watts);
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_218_v, minFlowRateLs, UnitTypeId.LitersPerSecond);
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_219_v, maxFlowRateLs, UnitTypeId.LitersPerSecond);
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_214_dp, totalPressureLossPa, UnitTypeId.Pascals);
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_213_dp, staticPressurePa, UnitTypeId.Pascals);
                                    // Parameters 214 and 208 both receive the total pressure loss,
                                    // and 213 and 249 both receive the static pressure. All of
                                    // these are zero here.
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_208_dp, totalPressureLossPa, UnitTypeId.Pascals);
                                    instElemParams.setValue(CSharedParamId.ExP_SharedParam_249_dp, staticPressurePa, UnitTypeId.Pascals);
                                }
                            }
                            trans.Commit();
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                        {
                        }
                    }
                }
            }
            else
            {
                // If family creation fails, the group is still assimilated, so whatever the
                // creator changed stays in the model as one undo step.
                MessageBox.Show("Family creation failed.", CustomerData.ApplicationName, MessageBoxButton.OK);
                insertFamily.Assimilate();
                return false;
            }

            insertFamily.Assimilate();
            return bResult;
        }

        /**
         * \brief InstallBendSilencer install and connects silencer into bend
         */
        private List<Element> InstallBendSilencer(Autodesk.Revit.ApplicationServices.Application application, UIDocument uiDocument, FamilySymbol familySymbol)
        {
            // The method returns a one-element list on success. On any failed step it returns
            // null, which makes InstallToPureRevit roll everything back.
            List<Element> instances = new List<Element>();
            familySymbol.Activate();
            // The silencer is first placed far from the model origin, at -1000 ft on X and Y,
            // which is -304800 mm. Regenerate then gives its connectors real positions before they
            // are read.
            FamilyInstance silencer = familySymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), familySymbol, StructuralType.NonStructural);
            if (silencer == null)
            {
                return null;
            }
            familySymbol.Document.Regenerate();

            XYZ flowDir = null;
            // The element to replace comes from the plugin device. If it is missing or is not a
            // FamilyInstance, GetFlowDirection asks the user to pick a bend.
            FamilyInstance bend = this.ReplaceableElement as FamilyInstance;
            if (!GetFlowDirection(UiDoc, silencer, ref bend, ref flowDir))
            {
                return null;
            }
            if (!AlignSilencer(silencer, bend, flowDir))
            {
                return null;
            }

            if (!ConnectBendSilencer(silencer, bend))
            {
                return null;
            }

            instances.Add(silencer);
            return instances;
        }

        /**
         * \brief ConnectBendSilencer connects bend and silencer together and set right size
         */
        private bool ConnectBendSilencer(FamilyInstance silencer, FamilyInstance bend)
        {
            if (bend == null)
            {
                return false;
            }

            Autodesk.Revit.DB.Document doc = silencer.Document;
            // The code assumes the bend has two end connectors and reads indices 0 and 1.
            var bendConnectors = BelviLixMgr.GetEndConnectors(bend);

            // The neighbouring duct connectors are found before the bend is deleted, because
            // deleting the bend removes the connections used to find them.
            var neighbourDuct1 = GetNeighbourDuctConnector(bendConnectors[0]);
            var neighbourDuct2 = GetNeighbourDuctConnector(bendConnectors[1]);

            doc.Delete(bend.Id);
            if (neighbourDuct1 != null)
            {
                // After the bend is gone, the first other element still referenced through a
                // Logical connector of this duct end is deleted, and the search stops.
                foreach (Connector conn in neighbourDuct1.AllRefs)
                {
                    if (conn.ConnectorType == ConnectorType.Logical)
                    {
                        if (conn.Owner.Id.ElementIdValue() != neighbourDuct1.Owner.Id.ElementIdValue())
                        {
                            doc.Delete(conn.Owner.Id);
                            break;
                        }
                    }
                }
            }

            if (neighbourDuct2 != null)
            {
                foreach (Connector conn in neighbourDuct2.AllRefs)
                {
                    if (conn.ConnectorType == ConnectorType.Logical)
                    {
                        if (conn.Owner.Id.ElementIdValue() != neighbourDuct2.Owner.Id.ElementIdValue())
                        {
                            doc.Delete(conn.Owner.Id);
                            break;
                        }
                    }
                }
            }
            // Regenerating applies the deletions before the silencer's connectors are read and
            // joined.
            doc.Regenerate();

            try
            {
                var connectors = BelviLixMgr.GetEndConnectors(silencer);
                if (neighbourDuct1 != null)
                {
                    Connector silencerConnector1 = null;
                    // The silencer connector nearer to the duct end is used. For example, with
                    // distances of 0.2 ft and 1.5 ft, connectors[0] is chosen. A tie picks
                    // connectors[1].
                    if (connectors[0].Origin.DistanceTo(neighbourDuct1.Origin) < connectors[1].Origin.DistanceTo(neighbourDuct1.Origin))
                    {
                        silencerConnector1 = connectors[0];
                    }
                    else
                    {
                        silencerConnector1 = connectors[1];
                    }
                    // The duct end is moved onto the silencer connector so that the two coincide.
                    // Regenerating applies the move before ConnectTo.
                    neighbourDuct1.Origin = silencerConnector1.Origin;

                    doc.Regenerate();
                    silencerConnector1.ConnectTo(neighbourDuct1);
                    bool bTransition = false;
                    if (silencerConnector1.Shape == ConnectorProfileType.Round)
                    {
                        // Sizes are compared in feet, rounded to five decimals. Radii that round
                        // equal, such as 0.416667 and 0.416671 (both become 0.41667), count as a
                        // match. Any other difference adds a transition fitting between duct and
                        // silencer.
                        if (Math.Round(silencerConnector1.Radius, 5) != Math.Round(neighbourDuct1.Radius, 5))
                        {
                            bTransition = true;
                        }
                    }
                    else if (silencerConnector1.Shape == ConnectorProfileType.Rectangular)
                    {
                        // A rectangular end needs a transition if either width or height differs
                        // after rounding. Other connector shapes never get a transition.
                        if (Math.Round(silencerConnector1.Width, 5) != Math.Round(neighbourDuct1.Width, 5) || Math.Round(silencerConnector1.Height, 5) != Math.Round(neighbourDuct1.Height, 5))
                        {
                            bTransition = true;
                        }
                    }

                    if (bTransition)
                    {
                        doc.Create.NewTransitionFitting(neighbourDuct1, silencerConnector1);
                    }
                }
                // The second bend neighbour is handled the same way. Its nearest silencer
                // connector is chosen on its own, so if both ducts are nearer the same connector,
                // that connector is used for both.
                if (neighbourDuct2 != null)
                {
                    Connector silencerConnector2 = null;
                    if (connectors[0].Origin.DistanceTo(neighbourDuct2.Origin) < connectors[1].Origin.DistanceTo(neighbourDuct2.Origin))
                    {
                        silencerConnector2 = connectors[0];
                    }
                    else
                    {
                        silencerConnector2 = connectors[1];
                    }
                    neighbourDuct2.Origin = silencerConnector2.Origin;

                    doc.Regenerate();
                    silencerConnector2.ConnectTo(neighbourDuct2);
                    bool bTransition = false;
                    if (silencerConnector2.Shape == ConnectorProfileType.Round)
                    {
                        if (Math.Round(silencerConnector2.Radius, 5) != Math.Round(neighbourDuct2.Radius, 5))
                        {
                            bTransition = true;
                        }
                    }
                    else if (silencerConnector2.Shape == ConnectorProfileType.Rectangular)
                    {
                        if (Math.Round(silencerConnector2.Width, 5) != Math.Round(neighbourDuct2.Width, 5) || Math.Round(silencerConnector2.Height, 5) != Math.Round(neighbourDuct2.Height, 5))
                        {
                            bTransition = true;
                        }
                    }

                    if (bTransition)
                    {
                        doc.Create.NewTransitionFitting(neighbourDuct2, silencerConnector2);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Can't connect the silencer", CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        /**
         * \brief AlignSilencer moves silencer to bend and turns it along flow direction
         */
        private bool AlignSilencer(FamilyInstance silencer, FamilyInstance bend, XYZ flowDir)
        {
            if (bend == null)
            {
                return false;
            }

            // The bend is assumed to be point-located, and the silencer is moved to that point.
            var location = bend.Location as LocationPoint;
            // Move silencer to middle of bend
            if (!CInstanceCreator.moveTo(silencer, location.Point))
            {
                return false;
            }

            XYZ handDir = bend.HandOrientation;
            XYZ faceDir = bend.HandOrientation.CrossProduct(bend.FacingOrientation);
            var bendConnectors = BelviLixMgr.GetEndConnectors(bend);
            // The silencer is first turned to match the bend's two end connectors, using
            // CInstanceCreator.
            if (!CInstanceCreator.rotateInstance(silencer, bendConnectors))
            {
                return false;
            }

            // If the longer end connector's Z axis does not match the chosen flow direction, the
            // silencer is turned half a turn about flowDir. After that it is turned in quarter
            // turns about the axis normal to both end connectors until the axes match.
            var longerConnector1 = BelviLixMgr.GetLongerEndConnector(silencer);
            if (longerConnector1 != null)
            {
                if (!longerConnector1.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                {
                    CInstanceCreator.rotateInstance(silencer, flowDir, Math.PI);
                    silencer.Document.Regenerate();

                    int iteration = 0;

                    var silencerConnectors = BelviLixMgr.GetEndConnectors(silencer);
                    while (!longerConnector1.CoordinateSystem.BasisZ.IsAlmostEqualTo(flowDir))
                    {
                        XYZ rotationDir = silencerConnectors[0].CoordinateSystem.BasisZ.CrossProduct(silencerConnectors[1].CoordinateSystem.BasisZ);

                        CInstanceCreator.rotateInstance(silencer, rotationDir, Math.PI / 2);
                        silencer.Document.Regenerate();

                        // The counter rises after each quarter turn. On the eleventh turn the
                        // method returns false without checking whether that turn succeeded.
                        if (++iteration > 10)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /**
         * \brief GetFlowDirection gets flow direction
         */
        private bool GetFlowDirection(UIDocument uiDocument, FamilyInstance silencer, ref FamilyInstance bend, ref XYZ flowDir)
        {
            // If the silencer has no longer end connector, nothing is asked of the user. The
            // method returns true with bend and flowDir unchanged, and AlignSilencer then skips
            // its flow rotation.
            var longerConnector = BelviLixMgr.GetLongerEndConnector(silencer);
            if (longerConnector != null)
            {
                if (bend == null)
                {
                    // The user is asked to pick a bend only when the device carries no bend to
                    // replace.
                    DuctSelection ductSel = new DuctSelection(uiDocument);
                    Element elem = ductSel.SelectBendDuct("Select bend where device will be replaced");

                    if (elem != null)
                    {
                        if (elem is FamilyInstance)
                        {
                            bend = elem as FamilyInstance;
                        }
                    }
                }

                // If the user cancelled the bend selection or picked a non-instance, bend is null
                // here and the installation ends.
                if (bend == null)
                {
                    return false;
                }
                var neighbourConnectors = BelviLixMgr.GetEndConnectors(bend);

                var neighbourDuct1 = GetNeighbourDuctConnector(neighbourConnectors[0]);
                var neighbourDuct2 = GetNeighbourDuctConnector(neighbourConnectors[1]);

                Connector targetElementConnector = null;

                CSelection ductSelection = new CSelection(uiDocument);
                ductSelection.addFilter(BuiltInCategory.OST_DuctCurves);

                // The prompt repeats until the user picks one of the two ducts found next to the
                // bend. Cancelling deletes the probe silencer and returns false.
                while (targetElementConnector == null)
                {
                    Element elem = ductSelection.selectElement("Select an adjacent duct to show flow direction");
                    if (elem == null)
                    {
                        silencer.Document.Delete(silencer.Id);
                        return false;
                    }

                    // A null neighbour connector is skipped, so only an end of the bend that
                    // reaches a duct can be picked.
                    if (neighbourDuct1 != null && elem.Id.ElementIdValue() == neighbourDuct1.Owner.Id.ElementIdValue())
                    {
                        targetElementConnector = neighbourDuct1;
                    }
                    if (neighbourDuct2 != null && elem.Id.ElementIdValue() == neighbourDuct2.Owner.Id.ElementIdValue())
                    {
                        targetElementConnector = neighbourDuct2;
                    }
                    if (targetElementConnector == null)
                    {
                        MessageBox.Show("Please, select an adjacent duct to show flow direction", CustomerData.ApplicationName, MessageBoxButton.OK);
                    }
                    else
                    {
                        // The flow direction is the reverse of the Z axis of the chosen duct's
                        // connector at the bend end.
                        flowDir = targetElementConnector.CoordinateSystem.BasisZ.Negate();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first duct connector this connector references through a Logical connector.
        /// When the reference belongs to a duct fitting, the search looks one fitting further for a
        /// duct not owned by the starting element. If no duct is found, it returns null.
        /// </summary>
        private Connector GetNeighbourDuctConnector(Connector connector)
        {
            foreach (Connector connRef in connector.AllRefs)
            {
                if (connRef.ConnectorType == ConnectorType.Logical)
                {
                    if (connRef.Owner.Category.Id.ElementIdValue() == (long)BuiltInCategory.OST_DuctCurves)
                    {
                        return connRef;
                    }
                    else if (connRef.Owner.Category.Id.ElementIdValue() == (long)BuiltInCategory.OST_DuctFitting)
                    {
                        var endbend = connRef.Owner as FamilyInstance;
                        if (endbend != null)
                        {
                            foreach (Connector endbendConnector in endbend.MEPModel.ConnectorManager.Connectors)
                            {
                                if (endbendConnector.ConnectorType == ConnectorType.Logical)
                                {
                                    foreach (Connector endbendConnectorReferense in endbendConnector.AllRefs)
                                    {
                                        if (endbendConnectorReferense.ConnectorType == ConnectorType.Logical && endbendConnectorReferense.Owner.Id.ElementIdValue() != connector.Owner.Id.ElementIdValue())
                                        {
                                            if (endbendConnectorReferense.Owner.Category.Id.ElementIdValue() == (long)BuiltInCategory.OST_DuctCurves)
                                            {
                                                return endbendConnectorReferense;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        
        private bool IsBendSilencer(FamilySymbol familySymbol)
        {
            // Only duct accessories can be bend silencers. Any other category returns false before
            // a probe instance is created.
            if (familySymbol.Category.Id.ElementIdValue() != (long)(BuiltInCategory.OST_DuctAccessory))
            {
                return false;
            }

            familySymbol.Activate();
            // A temporary instance is placed at the same distant point, so its connector
            // directions can be read after Regenerate.
            FamilyInstance silencer = familySymbol.Document.Create.NewFamilyInstance(new XYZ(-1000, -1000, 0), familySymbol, StructuralType.NonStructural);
            if (silencer == null)
            {
                return false;
            }
            familySymbol.Document.Regenerate();
            var connectors = BelviLixMgr.GetEndConnectors(silencer);
            if (connectors == null)
            {
                return false;
            }

            // The cross product of the two end connector axes is near zero when they are parallel
            // or opposite, as in a straight silencer: (1,0,0) × (-1,0,0) = 0. For an elbow,
            // (1,0,0) × (0,1,0) = (0,0,1), with length 1, so the symbol counts as a bend silencer.
            XYZ axis = connectors[0].CoordinateSystem.BasisZ.CrossProduct(connectors[1].CoordinateSystem.BasisZ);
            if (axis.GetLength() < 0.0001)
            {
                return false;
            }
            // The probe is deleted only on the true path. On false paths it stays until the caller
            // rolls back its transaction.
            familySymbol.Document.Delete(silencer.Id);
            return true;
        }

        /**
         * \brief CreateXmlForFamilyCreator create xml
         * \param pXmlStream pointer to xml stream.
         * \return True if successful. False if fails.
         */
        private bool CreateXmlForFamilyCreator(MemoryStream xmlStream)
        {
            string instDir = InstallationInfo.GetInstance().GetInstallationDirectory() + "\\";
            string templatepath = instDir;
            string tempdir = instDir + "FamilyTemplates";

            CXmlParser xmlParser = new CXmlParser();

            string productID = null;
            string classname = null;
            string templateFile = null;

            productID = ID;
            classname = ClassName;

            // The shape property selects the family template. The two rectangle shapes have their
            // own files, and any other value uses the third template.
            switch (Properties.GetPropertyValue<int>("Shape_ID"))
            {
                case (int)DeviceShape.RectangleFixed:
                    templateFile = "mcx1130gen_r001.rfa";
                    break;
                case (int)DeviceShape.RectangleAdjustable:
                    templateFile = "mcx1130gen_r002.rfa";
                    break;
                default:
                    templateFile = "mcx1130gen_c001.rfa";
                    break;
            }

            //Create XML
            if (xmlParser.createXmlFile("CreateFamily"))
            {
                xmlParser.insertStringValue("QPDClass/Name", classname);
                xmlParser.insertStringValue("ProductID", productID);
                // The product database is read from the application's temp file path, while the
                // dictionary file is taken from the installation folder.
                xmlParser.insertStringValue("QPD/Filename", CustomerData.GetApplicationTempFilePath(DatabaseFileName));
                xmlParser.insertStringValue("DDQ/Filename", templatepath + DictionaryFileName);
                xmlParser.insertStringValue("TemplateFolder", tempdir);
                xmlParser.insertStringValue("Application/Name", CustomerData.ApplicationName);
                xmlParser.insertStringValue("SymbolRfaName", templateFile);
            }

            if (!xmlParser.saveXmlStream(xmlStream))
            {
                MessageBox.Show("Can't save XML stream:\n" + xmlParser.errorDesc(), CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /**
         * \brief GetQpdProductData get product class and product id
         */
        private bool GetQpdProductData(string productId, string productClass)
        {
            QPDManager qpd = new QPDManager(DictionaryFileName, DatabaseFileName);

            if (!qpd.OpenDatabase())
            {
                MessageBox.Show("Can't open product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }

            // The fixed class number is converted first. The record lookup runs only when the
            // conversion gives a positive id; otherwise the class id is read from the database's
            // current state.
            int classId = QpdExtensions.ToQpdSrvClassId(5462081u);
            if (classId > 0)
            {
                // A failed lookup closes the database before returning false. A failed open
                // returns without a close call.
                if (!qpd.FetchEqualRec((uint)classId, ID))
                {
                    MessageBox.Show("Can not find device in product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                    qpd.CloseDatabase();
                    return false;
                }
            }

            uint cidClassId = 0;
            qpd.GetClassId(ref cidClassId);
            productClass = QpdUtils.partClassCIDToName(cidClassId.ToString());

            if (!qpd.CloseDatabase())
            {
                MessageBox.Show("Can not close product database", CustomerData.ApplicationName, MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        private string ValidateXmlData(string xmlData)
        {
            // Only BelviLixDevice data is rewritten; XML for other device types is returned
            // unchanged.
            if (this is BelviLixDevice)
            {
                var belviLixdevice = XmlSerializeUtils.DeserializeObject<BelviLixDevice>(xmlData, BelviLixDevice.GetKnownTypes().ToArray());

                if (string.IsNullOrWhiteSpace(this.ProductCode))
                {
                    // A missing product code falls back to the name with colons removed, so
                    // "AB:12" becomes "AB12". This is applied to both this object and the
                    // deserialized copy.
                    this.ProductCode = this.Name.Replace(":", String.Empty);
                }

                if (string.IsNullOrWhiteSpace(belviLixdevice.ProductCode))
                {
                    belviLixdevice.ProductCode = belviLixdevice.Name.Replace(":", String.Empty);
                }

                belviLixdevice.Vendor = CustomerData.ManufacturerName;
                
                IEnumerable<FamilySymbol> collectionOfProducts = new FilteredElementCollector(this.UiDoc.Document)
                        .WherePasses(new ElementClassFilter(typeof(FamilySymbol)))
                        .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment))
                        .Cast<FamilySymbol>().Where(family => family.Name.Contains(this.ProductCode));

                // The copy, now with ProductCode and Vendor filled in, is serialized again with
                // the same known-type list used to read it.
                return XmlSerializeUtils.SerializeObject(belviLixdevice, BelviLixDevice.GetKnownTypes().ToArray());
            }

            return xmlData;
        }

        private bool SetConnectorToMechanicalSystem(Connector connector, MechanicalSystem system)
        {
            var systemType = UiDoc.Document.GetElement(system.GetTypeId()) as MechanicalSystemType;
            // The mechanical system's classification and the connector's duct system type are
            // compared as integers. A mismatch shows a dialog and returns false without opening a
            // transaction.
            if ((int)systemType.SystemClassification != (int)connector.DuctSystemType)
            {
                TaskDialog.Show("Base Equipment", "Cannot set base equipment to mechanical system.");
                return false;
            }

            try
            {
                Transaction trans = new Transaction(UiDoc.Document, "Set system");
                trans.Start();
                // The first connector added becomes the system's base equipment; later connectors
                // join the system as ordinary members.
                if (system.BaseEquipmentConnector == null)
                {
                    system.BaseEquipmentConnector = connector;
                }
                else
                {
                    ConnectorSet cset = new ConnectorSet();
                    cset.Insert(connector);
                    system.Add(cset);
                }
                trans.Commit();
            }
            catch (System.Exception e)
            {
                // Any exception while assigning shows its message and returns false.
                TaskDialog.Show("Set system", "Cannot set the system. " + e.Message.ToString());
                return false;
            }
            return true;
        }
    }
}
