using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Services;

namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// The shunt commands: the circuits are read from the project (ShuntService), the shunt unit is dimensioned in
    /// the configurator (webApp: the configurator's shunt application) and the answer is placed, copied, or put in
    /// place of the unit it was recalculated for.
    /// </summary>
    public abstract class ShuntApplication : BasePluginApplication
    {
        /// <summary>The configurator's answer: the dimensioned shunt as XML.</summary>
        public const string ShuntDataFileName = "shunt.xml";

        /// <summary>
        /// The host's service, made when the host starts the application; shared with the application objects
        /// that the commands make.
        /// </summary>
        public static ShuntService ShuntService { get; set; }

        /// <summary>
        /// The user chooses the primary supply and return systems, picks the outermost primary pipes (the
        /// pressure available) and the secondary supply and return pipes; the configurator's shunt is placed.
        /// </summary>
        public virtual void CommandInsert(int webApp = 1)
        {
            try
            {
                var supplySystems = new List<BelviLixProjectSystem>();
                var returnSystems = new List<BelviLixProjectSystem>();
                GetHeatingAndCoolingSystems(ref supplySystems, ref returnSystems);
                List<string> systemIds = PrimarySystemSelection(supplySystems, returnSystems);
                if (systemIds.Count != 2)
                    return;

                var shunt = new Models.Shunt.Shunt
                {
                    PrimCircuit = ShuntService.ReadPrimaryCircuitDataFromSystem(supplySystems, returnSystems, systemIds)
                };
                double? primaryPressure = ShuntService.ReadPrimCircuitPipeData(supplySystems);
                if (primaryPressure == null)
                    return;
                ShuntService.UpdateShuntPressureReq(ref shunt, primaryPressure);

                SecondaryCircuit secCircuit = ShuntService.ReadSecCircuitPipeData(supplySystems, returnSystems);
                if (secCircuit == null)
                    return;
                shunt.SecCircuit = secCircuit;

                Models.Shunt.Shunt dimensioned = Dimension(shunt, webApp, false);
                if (dimensioned != null)
                    ShuntService.InsertShunt(dimensioned);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>Places another unit of the shunt.</summary>
        public virtual void CommandCopy(Models.Shunt.Shunt shunt = null, string userPrompt = null)
        {
            if (shunt == null)
                return;
            try
            {
                shunt.Handle = string.Empty;
                ShuntService.InsertShunt(shunt);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// Each shunt, with its circuits' temperatures refreshed from the systems, is dimensioned again; the same
        /// product is updated in place, another product replaces the unit where it stands.
        /// </summary>
        public virtual void CommandRecalculate(Shunts shunts = null, int webApp = 1, string userPrompt = null)
        {
            if (shunts == null)
                return;
            try
            {
                var (supplySystems, returnSystems) = ProjectSystems();
                foreach (Models.Shunt.Shunt original in shunts)
                {
                    Models.Shunt.Shunt shunt = original;
                    ShuntService.UpdateShuntData(ref shunt, supplySystems, returnSystems);
                    Models.Shunt.Shunt updated = Dimension(shunt, webApp, false);
                    if (updated == null)
                        continue;
                    if (updated.ProductId == shunt.ProductId)
                        ShuntService.UpdateShuntUnit(shunt, updated);
                    else
                        ShuntService.ReplaceShuntUnit(shunt, updated);
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>Opens the shunt's dimensioning, its circuits' temperatures refreshed from the systems, in the
        /// configurator; nothing in the model changes.</summary>
        public virtual void CommandView(Models.Shunt.Shunt shunt = null, string userPrompt = null)
        {
            if (shunt == null)
                return;
            try
            {
                var (supplySystems, returnSystems) = ProjectSystems();
                ShuntService.UpdateShuntData(ref shunt, supplySystems, returnSystems);
                Dimension(shunt, 1, true);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>The project's primary supply and return systems, read once for the shunts of a command.</summary>
        private (List<BelviLixProjectSystem>, List<BelviLixProjectSystem>) ProjectSystems()
        {
            var supplySystems = new List<BelviLixProjectSystem>();
            var returnSystems = new List<BelviLixProjectSystem>();
            GetHeatingAndCoolingSystems(ref supplySystems, ref returnSystems);
            return (supplySystems, returnSystems);
        }

        /// <summary>The project's primary supply and return systems.</summary>
        public abstract void GetHeatingAndCoolingSystems(ref List<BelviLixProjectSystem> supplySystems, ref List<BelviLixProjectSystem> returnSystems);

        /// <summary>The ids of the primary supply and return systems the user chose; empty when cancelled.</summary>
        public abstract List<string> PrimarySystemSelection(List<BelviLixProjectSystem> systems1, List<BelviLixProjectSystem> systems2);

        /// <summary>
        /// The configurator's shunt for the circuits of the shunt given (sent in the address; viewOnly: to look at
        /// it); null when the user closes it. The answer keeps the project's systems and the placed unit of the shunt given, and its
        /// product database is the file beside the answer, whose content it keeps.
        /// </summary>
        protected Models.Shunt.Shunt Dimension(Models.Shunt.Shunt shunt, int webApp, bool viewOnly)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            string address = string.Format(culture,
                "{0}?webApp={1}&mode={11}&productId={2}&primFlow={3}&primDrivingPressure={4}&primTempSupply={5}&primTempReturn={6}&secFlow={7}&secPressureDrop={8}&secTempSupply={9}&secTempReturn={10}",
                CustomerData.WebApplicationUrl, webApp, shunt.ProductId,
                shunt.PrimCircuit.Flow_ls, shunt.PrimCircuit.DrivingPressure_Pa, shunt.PrimCircuit.TempSupply, shunt.PrimCircuit.TempReturn,
                shunt.SecCircuit.Flow_ls, shunt.SecCircuit.PressureDrop_pa, shunt.SecCircuit.TempSupply, shunt.SecCircuit.TempReturn,
                viewOnly ? "view" : "dimension");

            string answerFile = new WebConnectorModule(new List<Type>()).OpenConfigurator(address, ShuntDataFileName, false, out bool? done);
            if (done != true || answerFile == null)
                return null;

            Models.Shunt.Shunt answer;
            using (var reader = new StreamReader(answerFile))
                answer = (Models.Shunt.Shunt)new XmlSerializer(typeof(Models.Shunt.Shunt)).Deserialize(reader);
            if (!string.IsNullOrEmpty(answer.QpdFileName))
            {
                answer.QpdFileName = Path.Combine(Path.GetDirectoryName(answerFile), Path.GetFileName(answer.QpdFileName));
                answer.Qpd = File.ReadAllText(answer.QpdFileName);
            }
            answer.Handle = shunt.Handle;
            answer.PrimCircuit.SystemId1 = shunt.PrimCircuit.SystemId1;
            answer.PrimCircuit.SystemId2 = shunt.PrimCircuit.SystemId2;
            answer.SecCircuit.SystemId1 = shunt.SecCircuit.SystemId1;
            answer.SecCircuit.SystemId2 = shunt.SecCircuit.SystemId2;
            return answer;
        }
    }
}
