using System;
using System.Runtime.InteropServices;

// The native functions that Module1's code calls. The C++/CLI compiler made them machine code, so the decompiled
// Module1.cs holds no bodies for them: operator new, the vector's length error, and the inline constructors of the
// std:: and qmd_* types.
internal partial class Module1
{
	/// <summary>
	/// operator new: allocates _Size bytes of unmanaged memory, released with Marshal.FreeHGlobal as the
	/// native stand-in releases its arrays. A request that cannot be met throws OutOfMemoryException.
	/// </summary>
	internal unsafe static void* fai(ulong _Size)
	{
		return (void*)Marshal.AllocHGlobal((IntPtr)(long)_Size);
	}

	/// <summary>
	/// The vector's _Xlength: a requested element count is above the vector's limit, so std::length_error
	/// "vector too long" is thrown.
	/// </summary>
	internal static void eyh()
	{
		throw new ArgumentOutOfRangeException("_Count", "vector too long");
	}

	/// <summary>
	/// The copy constructor of qmd_polyline: copies _That into the storage at _This, with a copy of its points
	/// of its own (allocated with fai), and returns _This.
	/// </summary>
	internal unsafe static qmd_polyline* jfd(qmd_polyline* _This, qmd_polyline* _That)
	{
		*_This = *_That;
		if (_That->pointCount > 0)
		{
			long size = (long)_That->pointCount * sizeof(qmd_point);
			_This->point = (qmd_point*)fai((ulong)size);
			Buffer.MemoryCopy(_That->point, _This->point, size, size);
		}
		return _This;
	}

	/// <summary>
	/// std::forward of the allocator argument of _Compressed_pair's constructor: returns it unchanged.
	/// </summary>
	internal unsafe static std.qh* fed(std.qh* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// The constructor of _Vector_val&lt;qmd_point&gt;: stores the first element, one past the last element and
	/// the end of the allocation, and returns _This.
	/// </summary>
	internal unsafe static std.qj* fek(std.qj* _This, qmd_point* _First, qmd_point* _Last, qmd_point* _End)
	{
		_This->_Myfirst = _First;
		_This->_Mylast = _Last;
		_This->_Myend = _End;
		return _This;
	}
}
