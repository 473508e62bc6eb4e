/*
 * Models an air handling unit on the Revit side and serializes it through DataContract. Its
 * part-type label is set from customer data at construction and again before deserialization.
 * Install places the unit through InstallToPureRevit. Compare checks another unit by name, by
 * child components lacking a Revit instance, by main dimensions and by connections, in that order,
 * and stops at the first mismatch. The remaining methods use the Revit Instance and the Childs
 * list to push component element ids onto the unit, delete children from the drawing and check
 * that connected duct connections resolve to ducts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.AHU
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class BelviLixAhu : BaseBelviLixAhu
    {
        public BelviLixAhu()
        {
            InitializeProperties();
        }

        /// <summary>
        /// Adds this type and the component type to the base list, so a unit stored together with
        /// its children can be resolved. The KnownType attribute finds this method by its name, and
        /// `new` hides the base static method.
        /// </summary>
        public static new List<Type> GetKnownTypes()
        {
            var known_types = BaseBelviLixAhu.GetKnownTypes();
            known_types.Add(typeof(BelviLixAhu));           
            known_types.Add(typeof(BelviLixAhuComponent));
            return known_types;
        }

        public void InitializeProperties()
        {
            // A manufacturer name "X" gives the part type "X AHU". Missing customer data or an
            // empty name falls back to the fixed default.
            if (CustomerData != default && !string.IsNullOrEmpty(CustomerData.ManufacturerName))
            {
                MagiPartType = CustomerData.ManufacturerName + " AHU";
            }
            else
            {
                MagiPartType = "BelviLix Air Handling Unit";
            }
        }

        #region De-Serialization

        /// <summary>
        /// DataContract deserialization does not run the constructor, so the part type is set here
        /// before members are read.
        /// </summary>
        [OnDeserializing]
        void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        #endregion

        public override bool Install()
        {
            return InstallToDrw(true);
        }

        /// <summary>
        /// Marks both this unit and copyFrom for a Revit parameter update and deselects them. Each
        /// child of copyFrom is handed the current UI document and application. The warning appears
        /// when this unit has no Revit instance, but by then the flags have already been changed.
        /// </summary>
        public override void UpdateData(PluginAhu copyFrom)
        {
            UpdateAction = UpdateActions.RevitParameterUpdate;
            Selected = false;

            copyFrom.UpdateAction = UpdateAction;
            copyFrom.Selected = false;
            copyFrom.Childs.ForEach(c => ((BaseBelviLixAhu)c).AddRevitCommandData(UiDoc, RvtApp));
            if (Instance == null)
            {
                MessageBox.Show("Can not get the air handling unit instance from Revit.", "Update air handling unit data",
                                MessageBoxButton.OK);
            }
        }

        public override bool Compare(PluginAhu ahu)
        {
            if (Name != ahu.Name)
            {
                return false;
            }

            // The cast throws InvalidCastException if any child of the other unit is not a
            // BelviLixAhuComponent. If any child lacks an instance and an update is pending, the
            // units count as different.
            var noInstaceCount = ahu.Childs.Cast<BelviLixAhuComponent>()
                .Where(c => c.Instance == null)
                .ToList().Count();
            if (noInstaceCount > 0 && ahu.UpdateAction != UpdateActions.NoUpdate)
            {
                return false;
            }

            if (!CompareMainDimensions(ahu))
            {
                return false;
            }

            if (!CompareConnections(ahu))
            {
                return false;
            }
            return true;
        }

        public void SetComponentIds()
        {
            if (Instance == null)
            {
                throw new Exception("Cannot find ahu instance when setting component ids to ahu.");
            }

            // The ID filter runs before Cast, so a non-component child with an empty ID is dropped
            // without throwing. Components that were never placed have a null ComponentId and are
            // skipped.
            var ids = Childs
                .Where(c => c.ID != string.Empty)
                .Cast<BelviLixAhuComponent>()
                .Where(d => d.ComponentId != null)
                .Select(c => c.ComponentId)
                .ToList();
            SetComponentIdsToAhuInstance(Instance, ids);

        }

        public void RemoveChildren(UIDocument uiDocument, Autodesk.Revit.ApplicationServices.Application application, bool onlyManualUpdated = false)
        {
            // Walks backwards so that RemoveAt(i) never shifts a child that has not been visited
            // yet. The condition selects every child when onlyManualUpdated is false, and only
            // NewInstance children otherwise. A failed Remove throws, and children at higher
            // indices have already been taken out of the list by then.
            for (var i = Childs.Count - 1; i >= 0; i--)
            {
                var child = (BelviLixAhuComponent)Childs[i];
                if ((onlyManualUpdated && child.UpdateAction == UpdateActions.NewInstance) || !onlyManualUpdated)
                {
                    child.AddRevitCommandData(uiDocument, application);
                    if (child.Remove())
                    {
                        Childs.RemoveAt(i);
                    }
                    else
                    {
                        throw new Exception("Failed to remove external duct component from the drawing.");
                    }
                }
            }
        }

        public bool IsConnectedToDucts()
        {
            List<Element> ducts = new List<Element>();
            // For each connector on the instance, takes the first connection with the same system
            // type id. It collects that connection's duct when one is found and updates the
            // connection's status.
            var connectors = GetConnectors(Instance, this);
            foreach (var connData in connectors)
            {
                var connection = Connections.FirstOrDefault(c => c.SystemTypeID == connData.SystemTypeID);
                if (connection != null)
                {
                    var duct = GetDuct(connection);
                    if (duct != null)
                    {
                        ducts.Add(duct);
                    }
                    UpdateConnectionStatus(connData, connection);
                }

            }
            // Compares the number of duct connections whose status is true after the loop with the
            // number of ducts found. Two connected duct connections with two ducts gives true. Two
            // connected duct connections with one duct gives 2 against 1, so false.
            return Connections.Where(conn => conn.ConnectionType == "duct" && conn.ConnectionStatus).Count() == ducts.Count;
        }

        public bool IsCalculated()
        {
            return ValidatePressureDropValues();
        }

        /// <summary>
        /// The move flag is ignored, and placement always goes through InstallToPureRevit.
        /// </summary>
        protected override bool InstallToDrw(bool move)
        {
            return InstallToPureRevit(this);
        }
    }
}
