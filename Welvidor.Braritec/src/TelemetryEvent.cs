/*
 * Plain data record for one telemetry event, with string properties naming the action,
 * manufacturer, module, host platform, plugin, product and variant codes, discipline and classes,
 * each settable on its own.
 */
namespace Welvidor.Braritec
{
    using System;

	#region Struct TelemetryEvent

	public struct TelemetryEvent
	{
		public string Action { get; set; }
		public string ManufacturerName { get; set; }
		public string ManufacturerId { get; set; }
		public string ModuleName { get; set; }
		public string ModuleId { get; set; }
		public string Platform { get; set; }
		public string PlatformVersion { get; set; }
		public string PluginName { get; set; }
		public string PluginVersion { get; set; }
		public string ProductCode { get; set; }
		public string VariantCode { get; set; }
		public string Discipline { get; set; }
		public string ProductClass { get; set; }
		public string CustomClass { get; set; }

		/// <summary>
		/// Value to put in Action when the event records an insert.
		/// </summary>
		public const string ActionInsert = "Insert";
	}
	#endregion
}
