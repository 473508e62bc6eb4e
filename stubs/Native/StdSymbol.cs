// Stand-in for the maker's native C++ library: the one MSVC standard-library type the 2D symbol code names (an
// element of a symbol model's primitive list). Not the STL: a plain struct.
namespace std
{
	/// <summary>An element of a symbol model's primitive list: the primitive it holds (Module1.had gives it).</summary>
	public unsafe struct ml
	{
		public CMcSymbolPrimitive* primitive;
	}
}
