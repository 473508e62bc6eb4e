// Stand-in for the MSVC C++ standard library that the maker's native C++ library is built with: the std::vector
// plumbing of its qmd_* arrays (vector, _Compressed_pair, _Vector_val, allocator, tag types) and the C++/CLI
// placement-new tags, under the mangled names the decompiled Module1 gives them. Plain structs in the native layout:
// the allocator is empty and takes no room, so a vector, its _Mypair, the pair's allocator and its storage all
// start at one address (Module1 casts between them).

namespace std
{
	/// <summary>std::_Vector_val: a vector's storage – its first element, one past its last element and the end of
	/// its allocation.</summary>
	public unsafe struct _Vector_val<T> where T : unmanaged
	{
		public T* _Myfirst;
		public T* _Mylast;
		public T* _Myend;
	}

	/// <summary>The tag that chooses _Compressed_pair's constructor from one allocator and the storage's values.</summary>
	public struct _One_then_variadic_args_t
	{
	}

	// Per element kind: the vector (its _Mypair), its _Compressed_pair (allocator and storage) and its allocator.
	// qmd_elliptical_arc
	public struct pd { public vq _Mypair; }
	public struct vq { public _Vector_val<qmd_elliptical_arc> _Myval2; }
	public struct wp { }
	// qmd_circle
	public struct pe { public vr _Mypair; }
	public struct vr { public _Vector_val<qmd_circle> _Myval2; }
	public struct wq { }
	// qmd_circular_arc
	public struct pf { public vs _Mypair; }
	public struct vs { public _Vector_val<qmd_circular_arc> _Myval2; }
	public struct wr { }
	// qmd_polyline
	public struct pg { public vt _Mypair; }
	public struct vt { public _Vector_val<qmd_polyline> _Myval2; }
	public struct ws { }
	// qmd_connectionpoint
	public struct os { public ou _Mypair; }
	public struct ou { public _Vector_val<qmd_connectionpoint> _Myval2; }
	public struct ot { }
	// qmd_torus
	public struct ph { public vu _Mypair; }
	public struct vu { public _Vector_val<qmd_torus> _Myval2; }
	public struct wt { }
	// qmd_cpcollar
	public struct pj { public vv _Mypair; }
	public struct vv { public _Vector_val<qmd_cpcollar> _Myval2; }
	public struct wu { }
	// qmd_ball
	public struct pl { public vw _Mypair; }
	public struct vw { public _Vector_val<qmd_ball> _Myval2; }
	public struct wv { }
	// qmd_ballsegment
	public struct pm { public vx _Mypair; }
	public struct vx { public _Vector_val<qmd_ballsegment> _Myval2; }
	public struct ww { }
	// qmd_nut
	public struct pn { public vy _Mypair; }
	public struct vy { public _Vector_val<qmd_nut> _Myval2; }
	public struct wx { }
	// qmd_elbow
	public struct po { public vz _Mypair; }
	public struct vz { public _Vector_val<qmd_elbow> _Myval2; }
	public struct wy { }
	// qmd_paface_zero_width
	public struct pq { public wa _Mypair; }
	public struct wa { public _Vector_val<qmd_paface_zero_width> _Myval2; }
	public struct wz { }
	// qmd_paface
	public struct pr { public wb _Mypair; }
	public struct wb { public _Vector_val<qmd_paface> _Myval2; }
	public struct xa { }
	// qmd_box
	public struct ps { public wc _Mypair; }
	public struct wc { public _Vector_val<qmd_box> _Myval2; }
	public struct xb { }
	// qmd_Cir_Rect_Reduction
	public struct pu { public wd _Mypair; }
	public struct wd { public _Vector_val<qmd_Cir_Rect_Reduction> _Myval2; }
	public struct xc { }
	// qmd_cone
	public struct pv { public we _Mypair; }
	public struct we { public _Vector_val<qmd_cone> _Myval2; }
	public struct xd { }
	// qmd_cyl
	public struct pw { public wf _Mypair; }
	public struct wf { public _Vector_val<qmd_cyl> _Myval2; }
	public struct xe { }
	// qmd_cccollar
	public struct px { public wg _Mypair; }
	public struct wg { public _Vector_val<qmd_cccollar> _Myval2; }
	public struct xf { }
	// qmd_polyface
	public struct py { public wh _Mypair; }
	public struct wh { public _Vector_val<qmd_polyface> _Myval2; }
	public struct xg { }
	// qmd_circface
	public struct pz { public wi _Mypair; }
	public struct wi { public _Vector_val<qmd_circface> _Myval2; }
	public struct xh { }
	// qmd_arcface
	public struct qa { public wj _Mypair; }
	public struct wj { public _Vector_val<qmd_arcface> _Myval2; }
	public struct xi { }
	// qmd_ringsectface
	public struct qc { public wk _Mypair; }
	public struct wk { public _Vector_val<qmd_ringsectface> _Myval2; }
	public struct xj { }
	// qmd_segface
	public struct qd { public wl _Mypair; }
	public struct wl { public _Vector_val<qmd_segface> _Myval2; }
	public struct xk { }
	// qmd_sectface
	public struct qe { public wm _Mypair; }
	public struct wm { public _Vector_val<qmd_sectface> _Myval2; }
	public struct xl { }
	// qmd_point: the pair, its allocator and its storage, which is _Vector_val<qmd_point>.
	public struct qg { public qj _Myval2; }
	public struct qh { }
	public unsafe struct qj { public qmd_point* _Myfirst; public qmd_point* _Mylast; public qmd_point* _Myend; }
}

// The C++/CLI placement-new tags, one per compilation unit.
namespace j { public struct __clr_placement_new_t { } }
namespace ad { public struct __clr_placement_new_t { } }
namespace i { public struct __clr_placement_new_t { } }
namespace az { public struct __clr_placement_new_t { } }
