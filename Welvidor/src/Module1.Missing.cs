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
	/// The native items the profile lookups (hpl, hrx) hand on as ints: handle n stands for the item at
	/// index n - 1; one item keeps one handle.
	/// </summary>
	private static readonly System.Collections.Generic.List<IntPtr> s_nativeHandles = new System.Collections.Generic.List<IntPtr>();

	private unsafe static int nativeHandle(void* item)
	{
		lock (s_nativeHandles)
		{
			int index = s_nativeHandles.IndexOf((IntPtr)item);
			if (index < 0)
			{
				s_nativeHandles.Add((IntPtr)item);
				index = s_nativeHandles.Count - 1;
			}
			return index + 1;
		}
	}

	private unsafe static void* nativeItem(int handle)
	{
		lock (s_nativeHandles)
		{
			return (void*)s_nativeHandles[handle - 1];
		}
	}

	/// <summary>
	/// First of the four steps CQmdToRfaConstraintsManager.addConstrainsToBlendTopFace takes to find the design
	/// plane of a blend's top profile: the solid's profile list (the handle of its CQmrSolid.profileIds).
	/// </summary>
	internal unsafe static int hpl(CQmrSolid* solid)
	{
		return nativeHandle(&solid->profileIds);
	}

	/// <summary>
	/// Second step: the index-th entry of the profile list hpl gave (1: the blend's top profile), the id of a
	/// profile curve.
	/// </summary>
	internal unsafe static int hro(int profileList, int index)
	{
		return MagiQCore.QmrNative.getIdAt((CQmrIdArray*)nativeItem(profileList), index);
	}

	/// <summary>
	/// Third step: the profile curve of that id in the model, standing for its sketch (the handle of the
	/// CQmrProfileCurve).
	/// </summary>
	internal unsafe static int hrx(CQmodelRfa* model, int profileEntry)
	{
		CQmrProfileCurve* curve = MagiQCore.QmrNative.findProfileCurve(model, profileEntry);
		if (curve == null)
		{
			throw new ArgumentException("The model has no profile curve " + profileEntry + ".");
		}
		return nativeHandle(curve);
	}

	/// <summary>
	/// Last step: the id of the design plane the profile curve lies on (CQmrProfileCurve.planeId); its
	/// reference plane is named by it.
	/// </summary>
	internal unsafe static int hoy(int profileCurve)
	{
		return ((CQmrProfileCurve*)nativeItem(profileCurve))->planeId;
	}
}
