using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitAPI.Unit.ForgeSupport
{
	public static class ForgeTypeIds
	{
		/// <summary>
		/// The empty id: no group or type assigned.
		/// </summary>
		public static ForgeTypeId INVALID_VALUE { get { return new ForgeTypeId(); } }
	}

	/// <summary>
	/// Parameter types (spec type ids) by their names, e.g. "Length", "HVACAirflow" or "YesNo".
	/// </summary>
	public static class FParameterType
	{
		/// <summary>
		/// Types whose id does not follow from the name by the prefix rule below.
		/// </summary>
		private static readonly Dictionary<string, ForgeTypeId> s_ids = new Dictionary<string, ForgeTypeId>
		{
			{ "Text", SpecTypeId.String.Text },
			{ "Integer", SpecTypeId.Int.Integer },
			{ "YesNo", SpecTypeId.Boolean.YesNo },
			{ "Number", SpecTypeId.Number },
			{ "HVACAirflow", SpecTypeId.AirFlow },
			{ "HVACPressure", SpecTypeId.HvacPressure },
			{ "HVACDuctSize", SpecTypeId.DuctSize },
			{ "URL", new ForgeTypeId("autodesk.spec.string:url-2.0.0") },
			{ "MultilineText", new ForgeTypeId("autodesk.spec.string:multilineText-2.0.0") },
		};

		/// <summary>
		/// Name prefix and the spec namespace it stands for; other names are in "autodesk.spec.aec".
		/// </summary>
		private static readonly string[,] s_prefixes =
		{
			{ "HVAC", "autodesk.spec.aec.hvac" },
			{ "Piping", "autodesk.spec.aec.piping" },
			{ "Electrical", "autodesk.spec.aec.electrical" },
			{ "", "autodesk.spec.aec" },
		};

		/// <summary>
		/// E.g. "Length" gives autodesk.spec.aec:length-2.0.0 and "PipingFlow" autodesk.spec.aec.piping:flow-2.0.0.
		/// </summary>
		public static ForgeTypeId GetId(string name)
		{
			ForgeTypeId id;
			if (s_ids.TryGetValue(name, out id))
				return id;
			for (int i = 0; i < s_prefixes.GetLength(0); i++)
			{
				string prefix = s_prefixes[i, 0];
				if (name.StartsWith(prefix) && name.Length > prefix.Length)
				{
					string rest = name.Substring(prefix.Length);
					return new ForgeTypeId(s_prefixes[i, 1] + ":" + char.ToLowerInvariant(rest[0]) + rest.Substring(1) + "-2.0.0");
				}
			}
			return ForgeTypeIds.INVALID_VALUE;
		}

		/// <summary>
		/// The name GetId takes for the id; null for an id that is no spec.
		/// </summary>
		public static string GetName(ForgeTypeId id)
		{
			string name = s_ids.Where(e => e.Value == id).Select(e => e.Key).FirstOrDefault();
			int colon = id.TypeId.IndexOf(':'), dash = id.TypeId.LastIndexOf('-');
			if (name != null || colon < 0 || dash < colon + 2)
				return name;
			string space = id.TypeId.Substring(0, colon), rest = id.TypeId.Substring(colon + 1, dash - colon - 1);
			for (int i = 0; i < s_prefixes.GetLength(0); i++)
				if (s_prefixes[i, 1] == space)
					return s_prefixes[i, 0] + char.ToUpperInvariant(rest[0]) + rest.Substring(1);
			return null;
		}
	}

	/// <summary>
	/// Parameter groups (group type ids) by their built-in group names, e.g. "PG_IDENTITY_DATA".
	/// </summary>
	public static class FBuiltInParameterGroup
	{
		private const string c_groupSpace = "autodesk.parameter.group:";

		/// <summary>
		/// Groups whose id does not follow from the name.
		/// </summary>
		private static readonly Dictionary<string, ForgeTypeId> s_ids = new Dictionary<string, ForgeTypeId>
		{
			{ "INVALID", ForgeTypeIds.INVALID_VALUE },
			{ "PG_AELECTRICAL", GroupTypeId.Electrical },
			{ "PG_ELECTRICAL", GroupTypeId.ElectricalEngineering },
		};

		/// <summary>
		/// E.g. "PG_IDENTITY_DATA" gives autodesk.parameter.group:identityData-1.0.0.
		/// </summary>
		public static ForgeTypeId GetId(string name)
		{
			ForgeTypeId id;
			if (s_ids.TryGetValue(name, out id))
				return id;
			string[] words = name.Substring(name.StartsWith("PG_") ? 3 : 0).ToLowerInvariant().Split('_');
			string camel = words[0] + string.Concat(words.Skip(1).Where(w => w.Length > 0).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
			return new ForgeTypeId(c_groupSpace + camel + "-1.0.0");
		}

		/// <summary>
		/// The name GetId takes for the id; null for an id that is no group.
		/// </summary>
		public static string GetName(ForgeTypeId id)
		{
			string name = s_ids.Where(e => e.Value == id).Select(e => e.Key).FirstOrDefault();
			int dash = id.TypeId.LastIndexOf('-');
			if (name != null || !id.TypeId.StartsWith(c_groupSpace) || dash < c_groupSpace.Length)
				return name;
			string camel = id.TypeId.Substring(c_groupSpace.Length, dash - c_groupSpace.Length);
			return "PG_" + string.Concat(camel.Select(c => char.IsUpper(c) ? "_" + c : char.ToUpperInvariant(c).ToString()));
		}
	}

	/// <summary>
	/// Revit calls that take parameter groups and types as ForgeTypeIds.
	/// </summary>
	public static class ForgeCalls
	{
		public static bool BindingMap_Insert(BindingMap map, Definition definition, Binding binding, ForgeTypeId groupTypeId)
		{
			return map.Insert(definition, binding, groupTypeId);
		}

		public static bool BindingMap_ReInsert(BindingMap map, Definition definition, Binding binding, ForgeTypeId groupTypeId)
		{
			return map.ReInsert(definition, binding, groupTypeId);
		}

		public static FamilyParameter FamilyManager_AddParameter(FamilyManager familyManager, string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance)
		{
			return familyManager.AddParameter(parameterName, groupTypeId, specTypeId, isInstance);
		}

		public static ForgeTypeId Definition_ParameterGroup(Definition definition)
		{
			return definition.GetGroupTypeId();
		}

		public static ForgeTypeId Definition_ParameterType(Definition definition)
		{
			return definition.GetDataType();
		}
	}
}
