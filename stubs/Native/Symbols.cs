// Stand-in for the maker's native C++ library: the 2D symbol model CMcSymbolModel with its primitives, the symbol
// database CMcSymbolDb, the symbol parser's primitive kinds, the text alignment flags of models and the list element
// std.ml the symbol code names. Not the native library: plain structs in unmanaged memory, filled from the
// stand-in's own XML (phase B). Lengths are in mm and angles in degrees.
using System.Runtime.InteropServices;

/// <summary>A 2D symbol: its name and its primitives (lines, arcs, shapes, texts, attributes).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CMcSymbolModel
{
	/// <summary>The symbol's name (Module1.hkh), which names its family and type.</summary>
	public fixed char name[64];
	public CMcSymbolPrimitive* primitives;
	public int primitivesCount;
}

/// <summary>A primitive of a symbol (its type says which): a curve, a shape, a text or an attribute (a text shown by a
/// tag's parameter).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CMcSymbolPrimitive
{
	public CMcSymbolParser.primitiveTypeId type;
	/// <summary>Points, mm, in the symbol's plane.</summary>
	public CMcSymbolPoint* points;
	public int pointsCount;
	/// <summary>Arc: center is the first point, radius mm, angles degrees.</summary>
	public double radius, startAngle, endAngle;
	/// <summary>True for a filled circle or shape.</summary>
	public bool filled;
	/// <summary>Text and attribute: the text, the attribute's tag, the height (mm), the direction angle (degrees) and
	/// the alignment (a Welvidor.SymbolUtils.textAlignmentFlag value).</summary>
	public fixed char text[128];
	public fixed char tag[64];
	public double height, angle;
	public int alignment;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct CMcSymbolPoint
{
	public double x, y;
}

/// <summary>An open 2D symbol database; its fields are the reader's own (phase B).</summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public unsafe struct CMcSymbolDb
{
}

/// <summary>The symbol parser's names.</summary>
public static class CMcSymbolParser
{
	/// <summary>The kinds of primitive a symbol holds: a text, an attribute, a polyline through its points, an arc
	/// (center point, radius, angles), a circle (center point, radius; filled or not), a closed shape through its
	/// points (filled or not) and a system connector (a line from its first to its second point).</summary>
	public enum primitiveTypeId
	{
		Text = 1,
		Attribute = 2,
		Line = 3,
		Arc = 4,
		Circle = 5,
		Shape = 6,
		Connector = 7,
	}
}

public unsafe partial struct CGmModel
{
	/// <summary>Text alignment of the model's texts; managed textAlignmentFlag values are cast to it, so the order
	/// stays.</summary>
	public enum taFlags
	{
		taLeftBaseline = 0,
		taRightBaseline = 1,
		taCenterBaseline = 2,
		taLeftMiddle = 3,
		taRightMiddle = 4,
		taCenterMiddle = 5,
		taLeftBottom = 6,
		taRightBottom = 7,
		taCenterBottom = 8,
		taLeftTop = 9,
		taRightTop = 10,
		taCenterTop = 11,
		taAligned = 12,
	}
}

public static unsafe partial class NativeMethods
{
	/// <summary>Releases a symbol model the library made (with its primitives when deep is 1); returns null.</summary>
	public static void* deleteSymbolModel(CMcSymbolModel* model, int deep)
	{
		if (model != null) NativeXml.Free(model);
		return null;
	}

	/// <summary>Whether trace lines are written: when the environment variable MTRACE is set.</summary>
	public static bool __MTraceEnabledFunc()
	{
		return !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("MTRACE"));
	}

	/// <summary>Writes a trace line (ANSI text) with its level to the error output.</summary>
	public static void MTraceWrite(uint level, sbyte* text)
	{
		System.Console.Error.WriteLine(level + " " + new string(text));
	}
}

namespace std
{
	/// <summary>An element of a symbol model's primitive list (the MSVC standard-library type the 2D symbol code
	/// names): the primitive it holds (Module1.had gives it).</summary>
	public unsafe struct ml
	{
		public CMcSymbolPrimitive* primitive;
	}
}
