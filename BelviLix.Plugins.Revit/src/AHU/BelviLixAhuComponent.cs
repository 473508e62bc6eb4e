/*
 * A child component of an air handling unit. When installed it places a Revit family instance of
 * its symbol, applies duct component parameters to it and keeps its element id in ComponentId.
 * BelviLixAhu.SetComponentIds later collects those ids. ComponentId is excluded from XML
 * serialization, and the part-type label is set at construction and before deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Welvidor.RevitCommonUtils;


namespace BelviLix.Plugins.Revit.AHU
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixAhuComponent : BaseBelviLixAhu
    {
        public BelviLixAhuComponent()
        {
            InitializeProperties();
            ComponentId = null;
        }

        [XmlIgnore]
        public ElementId ComponentId { get; set; }

        public static new List<Type> GetKnownTypes()
        {
            var known_types = BaseBelviLixAhu.GetKnownTypes();
            known_types.Add(typeof(BelviLixAhuComponent));
            return known_types;
        }

        public override bool Install()
        {
            return InstallToDrw(true);
        }

        public override void UpdateData(PluginAhu copyFrom)
        {
            // copyFrom must be a BelviLixAhuComponent, or the cast throws. Only the Revit instance
            // is copied across.
            var comp = (BelviLixAhuComponent)copyFrom;
            comp.Instance = Instance;
        }

        protected override bool InstallToDrw(bool move)
        {
            if (move)
            {
                // With no symbol there is nothing to place, yet the method still reports success.
                if (ElementSymbol == null) return true;

                var revitElements = new List<Element>();
                var instanceCreator = new CInstanceCreator(RvtApp, UiDoc, ElementSymbol);
                revitElements.AddRange(instanceCreator.placeInstances(true));
                if (revitElements.Count > 0)
                {
                    // Only the first placed element is used, and it must be a FamilyInstance.
                    var duct = (FamilyInstance)revitElements[0];
                    SetDuctComponentParameters(duct, this);
                    ComponentId = duct.Id;
                }
            }

            return true;
        }

        #region De-Serialization

        [OnDeserializing]
        void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            MagiPartType = "BelviLix Component";
            // Any customer data replaces the default label, even without a manufacturer name. A
            // null name gives " Component".
            if (CustomerData != default)
            {
                MagiPartType = string.Format("{0} Component", CustomerData.ManufacturerName);
            }
            IsComponent = true;
        }

        #endregion
    }
}
