// Stand-in for the maker's native C++ library: the reader that fills its structs from the stand-in's own plain
// XML (not a native file format). An element is a struct, named after it; its attributes are the struct's fields,
// named after them; child elements fill the struct's array of that struct kind (a pointer field "p" with its
// length in the int field "pCount"). Values stand as the native library computes them: no expressions.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;

public static unsafe class NativeXml
{
	/// <summary>Reads one struct T, allocated in unmanaged memory, from the XML text of its element.</summary>
	public static T* Read<T>(string xml) where T : unmanaged
	{
		XElement e = XElement.Parse(xml);
		if (e.Name.LocalName != typeof(T).Name)
			throw new FormatException("Expected <" + typeof(T).Name + ">, found <" + e.Name.LocalName + ">.");
		IntPtr p = Alloc(typeof(T), 1);
		Fill(typeof(T), p, e);
		return (T*)p;
	}

	/// <summary>Releases a struct read by Read, with the arrays it holds.</summary>
	public static void Free<T>(T* p) where T : unmanaged
	{
		Release(typeof(T), (IntPtr)p, 1);
	}

	private static IntPtr Alloc(Type t, int count)
	{
		int size = Math.Max(1, Marshal.SizeOf(t) * count);
		IntPtr p = Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++) Marshal.WriteByte(p, i, 0);
		return p;
	}

	private static IntPtr At(Type t, IntPtr p, string field)
	{
		return p + (int)Marshal.OffsetOf(t, field);
	}

	private static FieldInfo ArrayField(Type t, string structName)
	{
		return t.GetFields().FirstOrDefault(f => f.FieldType.IsPointer && f.FieldType.GetElementType().Name == structName);
	}

	private static void Fill(Type t, IntPtr p, XElement e)
	{
		foreach (XAttribute a in e.Attributes())
		{
			FieldInfo f = t.GetField(a.Name.LocalName);
			if (f == null)
				throw new FormatException("<" + t.Name + "> has no field '" + a.Name.LocalName + "'.");
			IntPtr at = At(t, p, f.Name);
			FixedBufferAttribute text = f.GetCustomAttribute<FixedBufferAttribute>();
			CultureInfo c = CultureInfo.InvariantCulture;
			if (text != null)
			{
				if (a.Value.Length >= text.Length)
					throw new FormatException("'" + a.Value + "' is too long for " + t.Name + "." + f.Name + ".");
				for (int i = 0; i < a.Value.Length; i++) Marshal.WriteInt16(at, 2 * i, a.Value[i]);
			}
			else if (f.FieldType == typeof(double)) Marshal.WriteInt64(at, BitConverter.DoubleToInt64Bits(double.Parse(a.Value, c)));
			else if (f.FieldType == typeof(int)) Marshal.WriteInt32(at, int.Parse(a.Value, c));
			else if (f.FieldType == typeof(short)) Marshal.WriteInt16(at, short.Parse(a.Value, c));
			else
				throw new FormatException(t.Name + "." + f.Name + " is not read from XML.");
		}
		foreach (IGrouping<string, XElement> items in e.Elements().GroupBy(x => x.Name.LocalName))
		{
			FieldInfo f = ArrayField(t, items.Key);
			if (f == null)
				throw new FormatException("<" + t.Name + "> holds no <" + items.Key + ">.");
			Type it = f.FieldType.GetElementType();
			XElement[] list = items.ToArray();
			IntPtr array = Alloc(it, list.Length);
			for (int i = 0; i < list.Length; i++) Fill(it, array + i * Marshal.SizeOf(it), list[i]);
			Marshal.WriteIntPtr(At(t, p, f.Name), array);
			Marshal.WriteInt32(At(t, p, f.Name + "Count"), list.Length);
		}
	}

	private static void Release(Type t, IntPtr p, int count)
	{
		if (p == IntPtr.Zero) return;
		foreach (FieldInfo f in t.GetFields().Where(f => f.FieldType.IsPointer && t.GetField(f.Name + "Count") != null))
			for (int i = 0; i < count; i++)
			{
				IntPtr item = p + i * Marshal.SizeOf(t);
				Release(f.FieldType.GetElementType(), Marshal.ReadIntPtr(At(t, item, f.Name)), Marshal.ReadInt32(At(t, item, f.Name + "Count")));
			}
		Marshal.FreeHGlobal(p);
	}
}
