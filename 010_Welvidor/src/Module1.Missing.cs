using System;

internal partial class Module1
{
	/// <summary>
	/// The window that has the focus (the owner of the dialogs the creators show).
	/// </summary>
	internal unsafe static HWND__* GetActiveWindow()
	{
		return NativeMethods.GetActiveWindow();
	}

	/// <summary>
	/// The index-th value of a native float array (operating-area radii in mm, angles in degrees).
	/// </summary>
	internal unsafe static float hjz(CFloatArray* array, int index)
	{
		return array->value[index];
	}

	/// <summary>
	/// The name of a 2D symbol model.
	/// </summary>
	internal unsafe static char* hkh(CMcSymbolModel* model)
	{
		return model->name;
	}

	/// <summary>
	/// The primitive an element of a symbol model's primitive list holds.
	/// </summary>
	internal unsafe static CMcSymbolPrimitive* had(std.ml* element)
	{
		return element->primitive;
	}

	/// <summary>
	/// The kind (CMcSymbolParser.primitiveTypeId) of a symbol primitive, as a number to sort by.
	/// </summary>
	internal unsafe static int hnm(CMcSymbolPrimitive* primitive)
	{
		return (int)primitive->type;
	}

	/// <summary>
	/// First of the four steps CQmdToRfaConstraintsManager.addConstrainsToBlendTopFace takes to find the design
	/// plane of a blend's top profile: the solid's profile list (the list of its CQmrSolid.profileIds).
	/// </summary>
	internal unsafe static int hpl(CQmrSolid* solid)
	{
		throw new NotImplementedException("phase B: the solid's profile list");
	}

	/// <summary>
	/// Second step: the index-th entry of the profile list hpl gave (1: the blend's top profile).
	/// </summary>
	internal static int hro(int profileList, int index)
	{
		throw new NotImplementedException("phase B: an entry of a solid's profile list");
	}

	/// <summary>
	/// Third step: the profile curve of that entry in the model, standing for its sketch (CQmrProfileCurve.planeId).
	/// </summary>
	internal unsafe static int hrx(CQmodelRfa* model, int profileEntry)
	{
		throw new NotImplementedException("phase B: the model's profile curve of a profile list entry");
	}

	/// <summary>
	/// Last step: the id of the design plane the profile curve lies on; its reference plane is named by it.
	/// </summary>
	internal static int hoy(int profileCurve)
	{
		throw new NotImplementedException("phase B: the design plane id of a profile curve");
	}
}
