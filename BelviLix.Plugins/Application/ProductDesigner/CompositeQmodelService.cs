using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace BelviLix.Plugins.Application.ProductDesigner.Design
{
    /// <summary>How a sub-model joins a main model.</summary>
    [Flags]
    public enum QmdSubModelFlags
    {
        None = 0,
        /// <summary>The sub-model is a product part of its own (it gets a part id).</summary>
        Part = 1,
        /// <summary>The sub-model's connection points are kept.</summary>
        Connectors = 2,
    }

    /// <summary>The platforms a sub-model is shown on: the BelviLix add-in (Mc) and Revit (Rvt).</summary>
    [Flags]
    public enum QmdSubModelPlatforms
    {
        Mc = 1,
        Rvt = 2,
    }

    /// <summary>The main Q-model of a composite product: the model (the native stand-in's CQmodel XML), the values
    /// of its variables, and the variables whose design planes carry the sub-models, in their order.</summary>
    public class QmdMainModel
    {
        public QmdMainModel(MemoryStream model, Dictionary<string, string> parameters, List<string> designPlaneVariables)
        {
            Model = model;
            Parameters = parameters ?? new Dictionary<string, string>();
            DesignPlaneVariables = designPlaneVariables ?? new List<string>();
        }

        public MemoryStream Model { get; }
        public Dictionary<string, string> Parameters { get; }
        public List<string> DesignPlaneVariables { get; }
    }

    /// <summary>A sub-model of a composite product: its Q-model, the values of its variables, how it joins and
    /// where it shows.</summary>
    public class QmdSubModel
    {
        public QmdSubModel(MemoryStream model, Dictionary<string, string> parameters, QmdSubModelFlags flags, QmdSubModelPlatforms platforms)
        {
            Model = model;
            Parameters = parameters ?? new Dictionary<string, string>();
            Flags = flags;
            Platforms = platforms;
        }

        public MemoryStream Model { get; }
        public Dictionary<string, string> Parameters { get; }
        public QmdSubModelFlags Flags { get; }
        public QmdSubModelPlatforms Platforms { get; }
    }

    /// <summary>Combines Q-models into the model of one composite product.</summary>
    public static class CompositeQmodelService
    {
        /// <summary>
        /// The main model, its variables set to its parameters, holding each sub-model shown in Revit as a nested
        /// model (its variables set to its parameters, its connection points dropped unless its flags keep them,
        /// a part id of its own when it is a part) placed on the main model's design plane driven by the
        /// corresponding design-plane variable (the main model's origin when there is none), its x axis along
        /// the main model's.
        /// </summary>
        public static MemoryStream CombineModels(QmdMainModel mainModel, List<QmdSubModel> subModels)
        {
            XElement main = Load(mainModel.Model);
            XElement mainRfa = main.Element("CQmodelRfa") ?? throw new InvalidDataException("The main model has no CQmodelRfa.");
            SetVariables(mainRfa, mainModel.Parameters);

            int nextId = mainRfa.Elements("CQmodelRfa").Select(m => (int?)m.Attribute("id") ?? 0).DefaultIfEmpty(0).Max() + 1;
            int nextRefId = mainRfa.Elements("CQmrSubmodelRef").Select(r => (int?)r.Attribute("id") ?? 0).DefaultIfEmpty(0).Max() + 1;
            int nextPartId = mainRfa.Elements("CQmodelRfa").Select(m => (int?)m.Attribute("partId") ?? 0).DefaultIfEmpty(0).Max() + 1;

            for (int index = 0; index < subModels.Count; index++)
            {
                QmdSubModel subModel = subModels[index];
                if (!subModel.Platforms.HasFlag(QmdSubModelPlatforms.Rvt))
                    continue;

                XElement subRfa = new XElement(Load(subModel.Model).Element("CQmodelRfa") ?? throw new InvalidDataException("A sub-model has no CQmodelRfa."));
                SetVariables(subRfa, subModel.Parameters);
                if (!subModel.Flags.HasFlag(QmdSubModelFlags.Connectors))
                    subRfa.Elements("CQmrConnectionPoint").Remove();
                int id = nextId++;
                subRfa.SetAttributeValue("type", "SUBMODEL");
                subRfa.SetAttributeValue("id", id);
                subRfa.SetAttributeValue("partId", subModel.Flags.HasFlag(QmdSubModelFlags.Part) ? nextPartId++ : 0);

                XElement plane = HostPlane(mainRfa, index < mainModel.DesignPlaneVariables.Count ? mainModel.DesignPlaneVariables[index] : null);
                var reference = new XElement("CQmrSubmodelRef",
                    new XAttribute("id", nextRefId++),
                    new XAttribute("subModelId", id),
                    new XAttribute("hostPlaneId", (int?)plane?.Attribute("id") ?? 0),
                    new XAttribute("x", Coordinate(plane, "x")),
                    new XAttribute("y", Coordinate(plane, "y")),
                    new XAttribute("z", Coordinate(plane, "z")),
                    new XAttribute("dx", 1));

                // The native reader fills an array from consecutive children of one kind, so each new item goes
                // after the last of its kind.
                AddAfterLast(mainRfa, "CQmrSubmodelRef", reference);
                AddAfterLast(mainRfa, "CQmodelRfa", subRfa);
            }
            return new MemoryStream(Encoding.UTF8.GetBytes(main.ToString()));
        }

        private static XElement Load(MemoryStream model)
        {
            return XDocument.Load(new MemoryStream(model.ToArray())).Root;
        }

        private static void SetVariables(XElement rfa, Dictionary<string, string> parameters)
        {
            foreach (XElement variable in rfa.Elements("CQmrVariable"))
                if (parameters.TryGetValue((string)variable.Attribute("name") ?? string.Empty, out string value))
                    variable.SetAttributeValue("value", value);
        }

        /// <summary>The design plane whose offset the variable drives; null when there is none.</summary>
        private static XElement HostPlane(XElement rfa, string variable)
        {
            return string.IsNullOrEmpty(variable) ? null
                : rfa.Elements("CQmrDsgPlane").FirstOrDefault(plane => (string)plane.Attribute("offsetVariable") == variable);
        }

        private static double Coordinate(XElement plane, string name)
        {
            return plane == null ? 0 : double.Parse((string)plane.Attribute(name) ?? "0", CultureInfo.InvariantCulture);
        }

        private static void AddAfterLast(XElement parent, string name, XElement item)
        {
            XElement last = parent.Elements(name).LastOrDefault();
            if (last != null) last.AddAfterSelf(item);
            else parent.Add(item);
        }
    }
}
