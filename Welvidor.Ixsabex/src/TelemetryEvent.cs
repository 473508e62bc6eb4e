/*
 * Mutable value type of string fields describing one telemetry action for a product and plugin;
 * each field is null until set.
 */
namespace Welvidor.Ixsabex;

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
	/// Predefined value to assign to Action.
	/// </summary>
	public const string ActionInsert = "Insert";
}
