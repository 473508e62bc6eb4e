// Stand-in for the maker's native C++ library: the reader that fills its structs from the stand-in's own plain
// XML (not a native file format). An element is a struct, named after it; its attributes are the struct's fields,
// named after them; child elements fill the struct's array of that struct kind (a pointer field "p" with its
// length in the int field "pCount"; a single embedded child, such as CQmodel.rfa, is such an array of one).
// Attribute values: numbers (invariant culture) for double, float, int and short fields; true/false (or 1/0) for
// bool fields; a member name or number for enum fields; text for fixed char buffers; a space-separated list for a
// pointer field to numbers (e.g. CFloatArray value="1 2") and for an embedded struct that holds one such list
// (e.g. CQmrSolid profileIds="3 4" fills its CQmrIdArray). Each item of an array is linked to the next one of its
// array by its next* field (a pointer to its own kind that has no Count field); the last one's is null. Fields
// are written at the structs' real unmanaged offsets (those of T*), which differ from the marshalled ones when a
// struct has bool fields. Values stand as the native library computes them: no expressions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;

public static unsafe class NativeXml
{
	/// <summary>Reads one struct T, allocated in unmanaged memory, from the XML text of its element.</summary>
	public static T* Read<T>(string xml) where T : unmanaged
	{
		T* p = New<T>();
		try
		{
			Fill(p, xml);
		}
		catch
		{
			Free(p);
			throw;
		}
		return p;
	}

	/// <summary>A zeroed struct T in unmanaged memory, released by Free.</summary>
	public static T* New<T>() where T : unmanaged
	{
		return (T*)Alloc(typeof(T), 1);
	}

	/// <summary>Fills the zeroed struct at p from the XML text of its element; what it allocates is released by
	/// Free with the struct.</summary>
	public static void Fill<T>(T* p, string xml) where T : unmanaged
	{
		XElement e = XElement.Parse(xml);
		if (e.Name.LocalName != typeof(T).Name)
			throw new FormatException("Expected <" + typeof(T).Name + ">, found <" + e.Name.LocalName + ">.");
		Fill(typeof(T), (IntPtr)p, e);
	}

	/// <summary>Releases a struct read by Read (or made by New), with the arrays it holds.</summary>
	public static void Free<T>(T* p) where T : unmanaged
	{
		if (p == null) return;
		Release(typeof(T), (IntPtr)p, 1);
		Marshal.FreeHGlobal((IntPtr)p);
	}

	/// <summary>The real unmanaged layout of a struct: its size and its fields' offsets.</summary>
	private sealed class Layout
	{
		public int Size;
		public Dictionary<string, int> Offsets = new Dictionary<string, int>();
	}

	private static readonly Dictionary<Type, Layout> s_layouts = new Dictionary<Type, Layout>();

	/// <summary>Measures the type as the runtime lays it out for T*: sizeof and the address of each field
	/// (ldflda) from the struct's address, through small dynamic methods.</summary>
	private static Layout LayoutOf(Type t)
	{
		lock (s_layouts)
		{
			Layout layout;
			if (s_layouts.TryGetValue(t, out layout)) return layout;
			layout = new Layout();
			DynamicMethod size = new DynamicMethod("sizeof_" + t.Name, typeof(int), Type.EmptyTypes, typeof(NativeXml).Module, true);
			ILGenerator il = size.GetILGenerator();
			il.Emit(OpCodes.Sizeof, t);
			il.Emit(OpCodes.Ret);
			layout.Size = (int)size.Invoke(null, null);
			IntPtr probe = Marshal.AllocHGlobal(Math.Max(1, layout.Size));
			try
			{
				foreach (FieldInfo f in Fields(t))
				{
					DynamicMethod offset = new DynamicMethod("offsetof_" + t.Name + "_" + f.Name, typeof(int), new[] { typeof(IntPtr) }, typeof(NativeXml).Module, true);
					il = offset.GetILGenerator();
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Ldflda, f);
					il.Emit(OpCodes.Conv_I);
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Sub);
					il.Emit(OpCodes.Conv_I4);
					il.Emit(OpCodes.Ret);
					layout.Offsets[f.Name] = (int)offset.Invoke(null, new object[] { probe });
				}
			}
			finally
			{
				Marshal.FreeHGlobal(probe);
			}
			s_layouts[t] = layout;
			return layout;
		}
	}

	private static FieldInfo[] Fields(Type t)
	{
		return t.GetFields(BindingFlags.Public | BindingFlags.Instance);
	}

	private static IntPtr Alloc(Type t, int count)
	{
		int size = Math.Max(1, SizeOf(t) * count);
		IntPtr p = Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++) Marshal.WriteByte(p, i, 0);
		return p;
	}

	private static int SizeOf(Type t)
	{
		return t.IsPrimitive ? Marshal.SizeOf(t) : LayoutOf(t).Size;
	}

	private static IntPtr At(Type t, IntPtr p, string field)
	{
		return p + LayoutOf(t).Offsets[field];
	}

	/// <summary>An array field: a pointer with its length in the int field of its name plus "Count".</summary>
	private static bool IsArray(Type t, FieldInfo f)
	{
		return f.FieldType.IsPointer && t.GetField(f.Name + "Count") != null;
	}

	/// <summary>An embedded struct (not a number, enum or fixed buffer), such as CQmrSolid.profileIds.</summary>
	private static bool IsEmbedded(FieldInfo f)
	{
		Type ft = f.FieldType;
		return ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && !ft.IsPointer && f.GetCustomAttribute<FixedBufferAttribute>() == null;
	}

	private static void Fill(Type t, IntPtr p, XElement e)
	{
		foreach (XAttribute a in e.Attributes())
		{
			FieldInfo f = t.GetField(a.Name.LocalName);
			if (f == null)
				throw new FormatException("<" + t.Name + "> has no field '" + a.Name.LocalName + "'.");
			WriteValue(t, p, f, a.Value);
		}
		foreach (IGrouping<string, XElement> items in e.Elements().GroupBy(x => x.Name.LocalName))
		{
			FieldInfo f = Fields(t).FirstOrDefault(x => IsArray(t, x) && x.FieldType.GetElementType().Name == items.Key);
			if (f == null)
				throw new FormatException("<" + t.Name + "> holds no <" + items.Key + ">.");
			Type it = f.FieldType.GetElementType();
			XElement[] list = items.ToArray();
			int size = SizeOf(it);
			IntPtr array = Alloc(it, list.Length);
			Marshal.WriteIntPtr(At(t, p, f.Name), array);
			Marshal.WriteInt32(At(t, p, f.Name + "Count"), list.Length);
			for (int i = 0; i < list.Length; i++) Fill(it, array + i * size, list[i]);
			foreach (FieldInfo next in Fields(it).Where(x => x.FieldType == it.MakePointerType() && !IsArray(it, x)))
				for (int i = 0; i + 1 < list.Length; i++)
					Marshal.WriteIntPtr(At(it, array + i * size, next.Name), array + (i + 1) * size);
		}
	}

	private static void WriteValue(Type t, IntPtr p, FieldInfo f, string value)
	{
		IntPtr at = At(t, p, f.Name);
		CultureInfo c = CultureInfo.InvariantCulture;
		Type ft = f.FieldType;
		FixedBufferAttribute text = f.GetCustomAttribute<FixedBufferAttribute>();
		if (text != null)
		{
			if (value.Length >= text.Length)
				throw new FormatException("'" + value + "' is too long for " + t.Name + "." + f.Name + ".");
			for (int i = 0; i < value.Length; i++) Marshal.WriteInt16(at, 2 * i, value[i]);
		}
		else if (ft.IsEnum)
			WriteNumber(at, Enum.GetUnderlyingType(ft), Convert.ChangeType(Enum.Parse(ft, value), Enum.GetUnderlyingType(ft), c).ToString());
		else if (ft == typeof(bool))
			Marshal.WriteByte(at, (byte)(value == "1" || (value != "0" && bool.Parse(value)) ? 1 : 0));
		else if (ft.IsPrimitive)
			WriteNumber(at, ft, value);
		else if (IsArray(t, f) && ft.GetElementType().IsPrimitive)
		{
			string[] items = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			Type it = ft.GetElementType();
			int size = Marshal.SizeOf(it);
			IntPtr array = Alloc(it, items.Length);
			for (int i = 0; i < items.Length; i++) WriteNumber(array + i * size, it, items[i]);
			Marshal.WriteIntPtr(at, array);
			Marshal.WriteInt32(At(t, p, f.Name + "Count"), items.Length);
		}
		else if (IsEmbedded(f) && Fields(ft).Count(x => IsArray(ft, x)) == 1)
			WriteValue(ft, at, Fields(ft).First(x => IsArray(ft, x)), value);
		else
			throw new FormatException(t.Name + "." + f.Name + " is not read from an attribute.");
	}

	private static void WriteNumber(IntPtr at, Type type, string value)
	{
		CultureInfo c = CultureInfo.InvariantCulture;
		if (type == typeof(double)) Marshal.WriteInt64(at, BitConverter.DoubleToInt64Bits(double.Parse(value, c)));
		else if (type == typeof(float)) Marshal.WriteInt32(at, BitConverter.ToInt32(BitConverter.GetBytes(float.Parse(value, c)), 0));
		else if (type == typeof(int)) Marshal.WriteInt32(at, int.Parse(value, c));
		else if (type == typeof(short)) Marshal.WriteInt16(at, short.Parse(value, c));
		else throw new FormatException(type.Name + " values are not read from XML.");
	}

	/// <summary>Releases what the count structs of type t at p hold (not p itself): their arrays, with what
	/// their items hold, and what their embedded structs hold.</summary>
	private static void Release(Type t, IntPtr p, int count)
	{
		if (t.IsPrimitive) return;
		int size = SizeOf(t);
		foreach (FieldInfo f in Fields(t))
		{
			bool array = IsArray(t, f);
			if (!array && !IsEmbedded(f)) continue;
			for (int i = 0; i < count; i++)
			{
				IntPtr at = At(t, p + i * size, f.Name);
				if (!array)
				{
					Release(f.FieldType, at, 1);
					continue;
				}
				IntPtr items = Marshal.ReadIntPtr(at);
				if (items == IntPtr.Zero) continue;
				Release(f.FieldType.GetElementType(), items, Marshal.ReadInt32(At(t, p + i * size, f.Name + "Count")));
				Marshal.FreeHGlobal(items);
			}
		}
	}
}
