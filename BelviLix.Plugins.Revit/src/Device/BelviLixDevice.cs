using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Revit.Device
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixDevice : BaseBelviLixDevice
    {
        public BelviLixDevice()
        {
            // This runs after the base constructor, so MagiPartType here replaces the empty value
            // set by the base.
            InitializeProperties();
        }

        /** \brief Manufacturer name of the device. */
        [DataMember]
        public string Vendor { get; set; }

        /**
         * \brief Returns a list of device known types needing for BelviLix Device serialization.
         * Serialization is used to save all device parameters in persistent string data.
         * After this BelviLix device data can be saved in Revit Family instance.
         * Then this device can be linked to device in drawing and all device data like outdoor temperature can be controlled by Revit User and
         * after update it also control visible device in drawing.
         * More detailed information you can check from .NET serialization.
         */
        public new static List<Type> GetKnownTypes()
        {
            List<Type> knownTypes = BaseBelviLixDevice.GetKnownTypes();
            knownTypes.Add(typeof(BelviLixDevice));
            return knownTypes;
        }

        /** \brief InitializedDevice function will initialize all mandatory properties of BelviLix Device. */
        public void InitializeProperties()
        {
            // With no customer data, MagiPartType gets a generic label instead of one built from
            // the manufacturer name.
            if (CustomerData != null)
            {
                MagiPartType = string.Format("{0} device", CustomerData.ManufacturerName);
            }
            else
            {
                MagiPartType = "BelviLix Device";
            }
        }

        /** \brief Device function will be called when string data is deserialized to device. */
        [OnDeserializing]
        private void OnDeserializingMethod(StreamingContext context)
        {
            // The base OnDeserializing runs first, and this handler then sets MagiPartType again.
            InitializeProperties();
        }

        public override bool Install()
        {
            return InstallToDrw(true);
        }

        public bool IsCalculated()
        {
            return true;
        }

        protected override bool InstallToDrw(bool move)
        {
            // The whole device, including Vendor, is serialized with the full known-type list so
            // ValidateXmlData can read it back as a BelviLixDevice.
            string xmlData = XmlSerializeUtils.SerializeObject(this, GetKnownTypes().ToArray());
            return InstallToPureRevit(xmlData);
        }
    }
}
