/*
 * Collects small unsafe pointer helpers for the qmd_ element types and the std container handles
 * that hold them. Most methods return the address they were given, either by widening it to nuint
 * and casting back or by loading the pointer stored behind a double pointer, so only the static
 * type changes. Element storage is requested from a count: methods such as gsj and gsm pass _Count
 * to a size helper in the gyt to gzk range, which compares it with a per-size limit, multiplies by
 * the element's byte size and hands the total to fai. Limit queries such as gsh return the same
 * bound their size helper checks. Placement @new overloads, a pointer exchange, a forwarding
 * helper and a degree-to-radian conversion complete the set.
 */
using System;

internal partial class Module1
{
	/// <summary>
	/// Returns _Arg unchanged: the address is widened to nuint and cast back to qmd_box*, so a null
	/// input comes back as null and no memory is read. gnj, gnk, gno, gnp and the later
	/// single-pointer helpers repeat this round trip for their own types.
	/// </summary>
	internal unsafe static qmd_box* gnf(qmd_box* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_box*)_Arg2;
	}

	/// <summary>
	/// Loads the qmd_box pointer stored at _Val and returns it; _Val is dereferenced with no null
	/// check, so it must point to readable pointer storage. gnm, gnr, gnw, gob, gog, gol, goq, gov,
	/// gpa and gpf do the same load for their types.
	/// </summary>
	internal unsafe static qmd_box* gnh(qmd_box** _Val)
	{
		qmd_box* _Val2 = *_Val;
		return _Val2;
	}

	/// <summary>
	/// gnj and gnk have identical bodies; either one hands back the qmd_Cir_Rect_Reduction address
	/// as given.
	/// </summary>
	internal unsafe static qmd_Cir_Rect_Reduction* gnj(qmd_Cir_Rect_Reduction* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_Cir_Rect_Reduction*)_Val2;
	}

	internal unsafe static qmd_Cir_Rect_Reduction* gnk(qmd_Cir_Rect_Reduction* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_Cir_Rect_Reduction*)_Arg2;
	}

	internal unsafe static qmd_Cir_Rect_Reduction* gnm(qmd_Cir_Rect_Reduction** _Val)
	{
		qmd_Cir_Rect_Reduction* _Val2 = *_Val;
		return _Val2;
	}

	/// <summary>
	/// The qmd_cone trio gno, gnp and gnr follows the same shape as the box and Cir_Rect_Reduction
	/// groups: two identity casts, then one load through a double pointer.
	/// </summary>
	internal unsafe static qmd_cone* gno(qmd_cone* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_cone*)_Val2;
	}

	internal unsafe static qmd_cone* gnp(qmd_cone* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_cone*)_Arg2;
	}

	internal unsafe static qmd_cone* gnr(qmd_cone** _Val)
	{
		qmd_cone* _Val2 = *_Val;
		return _Val2;
	}

	internal unsafe static qmd_cyl* gnt(qmd_cyl* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_cyl*)_Val2;
	}

	internal unsafe static qmd_cyl* gnu(qmd_cyl* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_cyl*)_Arg2;
	}

	internal unsafe static qmd_cyl* gnw(qmd_cyl** _Val)
	{
		qmd_cyl* _Val2 = *_Val;
		return _Val2;
	}

	internal unsafe static qmd_cccollar* gny(qmd_cccollar* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_cccollar*)_Val2;
	}

	internal unsafe static qmd_cccollar* gnz(qmd_cccollar* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_cccollar*)_Arg2;
	}

	internal unsafe static qmd_cccollar* gob(qmd_cccollar** _Val)
	{
		qmd_cccollar* _Val2 = *_Val;
		return _Val2;
	}

	/// <summary>
	/// qmd_polyface gets the same trio here; the face types that follow down to qmd_sectface each
	/// repeat it.
	/// </summary>
	internal unsafe static qmd_polyface* god(qmd_polyface* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_polyface*)_Val2;
	}

	internal unsafe static qmd_polyface* goe(qmd_polyface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_polyface*)_Arg2;
	}

	internal unsafe static qmd_polyface* gog(qmd_polyface** _Val)
	{
		qmd_polyface* _Val2 = *_Val;
		return _Val2;
	}

	internal unsafe static qmd_circface* goi(qmd_circface* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_circface*)_Val2;
	}

	internal unsafe static qmd_circface* goj(qmd_circface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_circface*)_Arg2;
	}

	internal unsafe static qmd_circface* gol(qmd_circface** _Val)
	{
		qmd_circface* _Val2 = *_Val;
		return _Val2;
	}

	internal unsafe static qmd_arcface* gon(qmd_arcface* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_arcface*)_Val2;
	}

	internal unsafe static qmd_arcface* goo(qmd_arcface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_arcface*)_Arg2;
	}

	internal unsafe static qmd_arcface* goq(qmd_arcface** _Val)
	{
		qmd_arcface* _Val2 = *_Val;
		return _Val2;
	}

	internal unsafe static qmd_ringsectface* gos(qmd_ringsectface* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_ringsectface*)_Val2;
	}

	internal unsafe static qmd_ringsectface* got(qmd_ringsectface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_ringsectface*)_Arg2;
	}

	internal unsafe static qmd_ringsectface* gov(qmd_ringsectface** _Val)
	{
		qmd_ringsectface* _Val2 = *_Val;
		return _Val2;
	}

	internal unsafe static qmd_segface* gox(qmd_segface* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_segface*)_Val2;
	}

	internal unsafe static qmd_segface* goy(qmd_segface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_segface*)_Arg2;
	}

	internal unsafe static qmd_segface* gpa(qmd_segface** _Val)
	{
		qmd_segface* _Val2 = *_Val;
		return _Val2;
	}

	internal unsafe static qmd_sectface* gpc(qmd_sectface* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_sectface*)_Val2;
	}

	internal unsafe static qmd_sectface* gpd(qmd_sectface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_sectface*)_Arg2;
	}

	internal unsafe static qmd_sectface* gpf(qmd_sectface** _Val)
	{
		qmd_sectface* _Val2 = *_Val;
		return _Val2;
	}

	/// <summary>
	/// gph has no matching load helper for qmd_connectionpoint; it only returns the address as
	/// given.
	/// </summary>
	internal unsafe static qmd_connectionpoint* gph(qmd_connectionpoint* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_connectionpoint*)_Val2;
	}

	/// <summary>
	/// gpk and gpl both return a qmd_point address unchanged; gyr further down does the same.
	/// </summary>
	internal unsafe static qmd_point* gpk(qmd_point* _Val)
	{
		nuint _Val2 = (nuint)_Val;
		return (qmd_point*)_Val2;
	}

	internal unsafe static qmd_point* gpl(qmd_point* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_point*)_Arg2;
	}

	/// <summary>
	/// Returns the largest count gsj may request: gyt rejects counts above this same value, and
	/// 146402730743726600 × 126 = 18446744073709551600, which still fits under the ulong maximum of
	/// 18446744073709551615. The argument is not read.
	/// </summary>
	internal unsafe static ulong gsh(std.wp* A_0)
	{
		return 146402730743726600uL;
	}

	/// <summary>
	/// Retypes a as std.wp* in two steps, the cast to std.vq* here and the nuint round trip in jgi,
	/// so the returned address equals a. Each later jf* method pairs with one jg* helper the same
	/// way.
	/// </summary>
	internal unsafe static std.wp* jfl(std.pd* a)
	{
		std.wp* _Result = jgi((std.vq*)a);
		return _Result;
	}

	/// <summary>
	/// Gets storage for _Count elliptical arcs: gyt checks _Count against the bound that gsh
	/// reports and multiplies it by 126, fai receives that byte total, and the pointer fai returns
	/// is cast to the element type. For _Count = 3 fai receives 378; for _Count = 0 it receives 0.
	/// </summary>
	internal unsafe static qmd_elliptical_arc* gsj(std.wp* a, ulong _Count)
	{
		qmd_elliptical_arc* result = (qmd_elliptical_arc*)fai(gyt(_Count));
		return result;
	}

	/// <summary>
	/// Count limit for qmd_circle storage, equal to the bound in gyu, where each element takes 70
	/// bytes.
	/// </summary>
	internal unsafe static ulong gsk(std.wq* A_0)
	{
		return 263524915338707880uL;
	}

	internal unsafe static std.wq* jfm(std.pe* a)
	{
		std.wq* _Result = jgj((std.vr*)a);
		return _Result;
	}

	/// <summary>
	/// Same path as gsj through gyu: _Count = 10 asks fai for 700 bytes.
	/// </summary>
	internal unsafe static qmd_circle* gsm(std.wq* a, ulong _Count)
	{
		qmd_circle* result = (qmd_circle*)fai(gyu(_Count));
		return result;
	}

	/// <summary>
	/// Count limit paired with gyv, at 190 bytes per qmd_circular_arc.
	/// </summary>
	internal unsafe static ulong gsn(std.wr* A_0)
	{
		return 97088126703734482uL;
	}

	internal unsafe static std.wr* jfn(std.pf* a)
	{
		std.wr* _Result = jgk((std.vs*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gyv, so _Count = 2 requests 380 bytes.
	/// </summary>
	internal unsafe static qmd_circular_arc* gsp(std.wr* a, ulong _Count)
	{
		qmd_circular_arc* result = (qmd_circular_arc*)fai(gyv(_Count));
		return result;
	}

	/// <summary>
	/// Count limit paired with gyw; its 38-byte element size also appears in the placement call in
	/// gvp.
	/// </summary>
	internal unsafe static ulong gsq(std.ws* A_0)
	{
		return 485440633518672410uL;
	}

	internal unsafe static std.ws* jfo(std.pg* a)
	{
		std.ws* _Result = jgl((std.vt*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gyw: _Count = 5 requests 190 bytes.
	/// </summary>
	internal unsafe static qmd_polyline* gss(std.ws* a, ulong _Count)
	{
		qmd_polyline* result = (qmd_polyline*)fai(gyw(_Count));
		return result;
	}

	/// <summary>
	/// Count limit for qmd_connectionpoint storage, matching gzk at 164 bytes per element, the
	/// helper that gva uses.
	/// </summary>
	internal unsafe static ulong gst(std.ot* A_0)
	{
		return 112480146790911900uL;
	}

	/// <summary>
	/// Same value as guk, because qmd_torus and qmd_circface both size through gyx at 74 bytes.
	/// </summary>
	internal unsafe static ulong gsu(std.wt* A_0)
	{
		return 249280325320399346uL;
	}

	internal unsafe static std.wt* jfp(std.ph* a)
	{
		std.wt* _Result = jgm((std.vu*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gyx: _Count = 4 requests 296 bytes.
	/// </summary>
	internal unsafe static qmd_torus* gsw(std.wt* a, ulong _Count)
	{
		qmd_torus* result = (qmd_torus*)fai(gyx(_Count));
		return result;
	}

	/// <summary>
	/// Same value as gtj, since qmd_cpcollar and qmd_elbow both size through gyy at 114 bytes.
	/// </summary>
	internal unsafe static ulong gsx(std.wu* A_0)
	{
		return 161813544506224136uL;
	}

	internal unsafe static std.wu* jfq(std.pj* a)
	{
		std.wu* _Result = jgn((std.vv*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gyy: _Count = 2 requests 228 bytes.
	/// </summary>
	internal unsafe static qmd_cpcollar* gsz(std.wu* a, ulong _Count)
	{
		qmd_cpcollar* result = (qmd_cpcollar*)fai(gyy(_Count));
		return result;
	}

	internal unsafe static ulong gta(std.wv* A_0)
	{
		return 439208192231179800uL;
	}

	internal unsafe static std.wv* jfr(std.pl* a)
	{
		std.wv* _Result = jgo((std.vw*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gyz at 42 bytes per ball: _Count = 4 requests 168 bytes.
	/// </summary>
	internal unsafe static qmd_ball* gtc(std.wv* a, ulong _Count)
	{
		qmd_ball* result = (qmd_ball*)fai(gyz(_Count));
		return result;
	}

	/// <summary>
	/// Same value as gue, because qmd_ballsegment and qmd_cccollar share gza at 122 bytes.
	/// </summary>
	internal unsafe static ulong gtd(std.ww* A_0)
	{
		return 151202820276307800uL;
	}

	internal unsafe static std.ww* jfs(std.pm* a)
	{
		std.ww* _Result = jgp((std.vx*)a);
		return _Result;
	}

	internal unsafe static qmd_ballsegment* gtf(std.ww* a, ulong _Count)
	{
		qmd_ballsegment* result = (qmd_ballsegment*)fai(gza(_Count));
		return result;
	}

	internal unsafe static ulong gtg(std.wx* A_0)
	{
		return 180850432095191682uL;
	}

	internal unsafe static std.wx* jft(std.pn* a)
	{
		std.wx* _Result = jgq((std.vy*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gzb at 102 bytes per element: _Count = 3 requests 306 bytes.
	/// </summary>
	internal unsafe static qmd_nut* gti(std.wx* a, ulong _Count)
	{
		qmd_nut* result = (qmd_nut*)fai(gzb(_Count));
		return result;
	}

	internal unsafe static ulong gtj(std.wy* A_0)
	{
		return 161813544506224136uL;
	}

	internal unsafe static std.wy* jfu(std.po* a)
	{
		std.wy* _Result = jgr((std.vz*)a);
		return _Result;
	}

	/// <summary>
	/// Reuses gyy, the 114-byte helper gsz also calls, so a qmd_elbow request is sized exactly like
	/// a qmd_cpcollar request of the same count.
	/// </summary>
	internal unsafe static qmd_elbow* gtl(std.wy* a, ulong _Count)
	{
		qmd_elbow* result = (qmd_elbow*)fai(gyy(_Count));
		return result;
	}

	internal unsafe static ulong gtm(std.wz* A_0)
	{
		return 174025887487825958uL;
	}

	internal unsafe static std.wz* jfv(std.pq* a)
	{
		std.wz* _Result = jgs((std.wa*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gzc at 106 bytes per element.
	/// </summary>
	internal unsafe static qmd_paface_zero_width* gto(std.wz* a, ulong _Count)
	{
		qmd_paface_zero_width* result = (qmd_paface_zero_width*)fai(gzc(_Count));
		return result;
	}

	internal unsafe static ulong gtp(std.xa* A_0)
	{
		return 119784052426685400uL;
	}

	internal unsafe static std.xa* jfw(std.pr* a)
	{
		std.xa* _Result = jgt((std.wb*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gzd at 154 bytes, the same helper gup uses for qmd_arcface.
	/// </summary>
	internal unsafe static qmd_paface* gtr(std.xa* a, ulong _Count)
	{
		qmd_paface* result = (qmd_paface*)fai(gzd(_Count));
		return result;
	}

	internal unsafe static ulong gts(std.xb* A_0)
	{
		return 87841638446235960uL;
	}

	internal unsafe static std.xb* jfx(std.ps* a)
	{
		std.xb* _Result = jgu((std.wc*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gze at 210 bytes per qmd_box: _Count = 2 requests 420 bytes.
	/// </summary>
	internal unsafe static qmd_box* gtu(std.xb* a, ulong _Count)
	{
		qmd_box* result = (qmd_box*)fai(gze(_Count));
		return result;
	}

	/// <summary>
	/// gtv and gty both return gzf's bound, since qmd_Cir_Rect_Reduction and qmd_cone both take 170
	/// bytes.
	/// </summary>
	internal unsafe static ulong gtv(std.xc* A_0)
	{
		return 108510259257115009uL;
	}

	internal unsafe static std.xc* jfy(std.pu* a)
	{
		std.xc* _Result = jgv((std.wd*)a);
		return _Result;
	}

	internal unsafe static qmd_Cir_Rect_Reduction* gtx(std.xc* a, ulong _Count)
	{
		qmd_Cir_Rect_Reduction* result = (qmd_Cir_Rect_Reduction*)fai(gzf(_Count));
		return result;
	}

	internal unsafe static ulong gty(std.xd* A_0)
	{
		return 108510259257115009uL;
	}

	internal unsafe static std.xd* jfz(std.pv* a)
	{
		std.xd* _Result = jgw((std.we*)a);
		return _Result;
	}

	internal unsafe static qmd_cone* gua(std.xd* a, ulong _Count)
	{
		qmd_cone* result = (qmd_cone*)fai(gzf(_Count));
		return result;
	}

	internal unsafe static ulong gub(std.xe* A_0)
	{
		return 170803185867681033uL;
	}

	internal unsafe static std.xe* jga(std.pw* a)
	{
		std.xe* _Result = jgx((std.wf*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gzg at 108 bytes per element.
	/// </summary>
	internal unsafe static qmd_cyl* gud(std.xe* a, ulong _Count)
	{
		qmd_cyl* result = (qmd_cyl*)fai(gzg(_Count));
		return result;
	}

	internal unsafe static ulong gue(std.xf* A_0)
	{
		return 151202820276307800uL;
	}

	internal unsafe static std.xf* jgb(std.px* a)
	{
		std.xf* _Result = jgy((std.wg*)a);
		return _Result;
	}

	internal unsafe static qmd_cccollar* gug(std.xf* a, ulong _Count)
	{
		qmd_cccollar* result = (qmd_cccollar*)fai(gza(_Count));
		return result;
	}

	internal unsafe static ulong guh(std.xg* A_0)
	{
		return 66355194509746588uL;
	}

	internal unsafe static std.xg* jgc(std.py* a)
	{
		std.xg* _Result = jgz((std.wh*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gzh at 278 bytes per polyface, the largest element size here, which is why its
	/// limit, 66355194509746588, is the smallest.
	/// </summary>
	internal unsafe static qmd_polyface* guj(std.xg* a, ulong _Count)
	{
		qmd_polyface* result = (qmd_polyface*)fai(gzh(_Count));
		return result;
	}

	internal unsafe static ulong guk(std.xh* A_0)
	{
		return 249280325320399346uL;
	}

	internal unsafe static std.xh* jgd(std.pz* a)
	{
		std.xh* _Result = jha((std.wi*)a);
		return _Result;
	}

	internal unsafe static qmd_circface* gum(std.xh* a, ulong _Count)
	{
		qmd_circface* result = (qmd_circface*)fai(gyx(_Count));
		return result;
	}

	internal unsafe static ulong gun(std.xi* A_0)
	{
		return 119784052426685400uL;
	}

	internal unsafe static std.xi* jge(std.qa* a)
	{
		std.xi* _Result = jhb((std.wj*)a);
		return _Result;
	}

	internal unsafe static qmd_arcface* gup(std.xi* a, ulong _Count)
	{
		qmd_arcface* result = (qmd_arcface*)fai(gzd(_Count));
		return result;
	}

	internal unsafe static ulong guq(std.xj* A_0)
	{
		return 81622761388095361uL;
	}

	internal unsafe static std.xj* jgf(std.qc* a)
	{
		std.xj* _Result = jhc((std.wk*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gzi at 226 bytes per element.
	/// </summary>
	internal unsafe static qmd_ringsectface* gus(std.xj* a, ulong _Count)
	{
		qmd_ringsectface* result = (qmd_ringsectface*)fai(gzi(_Count));
		return result;
	}

	internal unsafe static ulong gut(std.xk* A_0)
	{
		return 126347562148695559uL;
	}

	internal unsafe static std.xk* jgg(std.qd* a)
	{
		std.xk* _Result = jhd((std.wl*)a);
		return _Result;
	}

	internal unsafe static qmd_segface* guv(std.xk* a, ulong _Count)
	{
		qmd_segface* result = (qmd_segface*)fai(gzj(_Count));
		return result;
	}

	internal unsafe static ulong guw(std.xl* A_0)
	{
		return 126347562148695559uL;
	}

	internal unsafe static std.xl* jgh(std.qe* a)
	{
		std.xl* _Result = jhe((std.wm*)a);
		return _Result;
	}

	/// <summary>
	/// qmd_segface and qmd_sectface share gzj at 146 bytes, so equal counts request equal byte
	/// totals.
	/// </summary>
	internal unsafe static qmd_sectface* guy(std.xl* a, ulong _Count)
	{
		qmd_sectface* result = (qmd_sectface*)fai(gzj(_Count));
		return result;
	}

	/// <summary>
	/// Retypes a as std.ot* through std.ou* and jfc; the address does not change.
	/// </summary>
	internal unsafe static std.ot* jfb(std.os* a)
	{
		std.ot* _Result = jfc((std.ou*)a);
		return _Result;
	}

	/// <summary>
	/// Sizes through gzk at 164 bytes per connection point: _Count = 5 requests 820 bytes.
	/// </summary>
	internal unsafe static qmd_connectionpoint* gva(std.ot* a, ulong _Count)
	{
		qmd_connectionpoint* result = (qmd_connectionpoint*)fai(gzk(_Count));
		return result;
	}

	/// <summary>
	/// The double-pointer helpers gvc, gvg, gvk and their later counterparts return their argument
	/// with no cast change and no dereference.
	/// </summary>
	internal unsafe static qmd_elliptical_arc** gvc(qmd_elliptical_arc** _Arg)
	{
		return (qmd_elliptical_arc**)_Arg;
	}

	internal unsafe static qmd_elliptical_arc* gve(qmd_elliptical_arc* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_elliptical_arc*)_Arg2;
	}

	internal unsafe static qmd_circle** gvg(qmd_circle** _Arg)
	{
		return (qmd_circle**)_Arg;
	}

	internal unsafe static qmd_circle* gvi(qmd_circle* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_circle*)_Arg2;
	}

	internal unsafe static qmd_circular_arc** gvk(qmd_circular_arc** _Arg)
	{
		return (qmd_circular_arc**)_Arg;
	}

	internal unsafe static qmd_circular_arc* gvm(qmd_circular_arc* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_circular_arc*)_Arg2;
	}

	internal unsafe static qmd_polyline* gvo(qmd_polyline* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_polyline*)_Arg2;
	}

	internal unsafe static void gvp(std.ws* __unnamed000, qmd_polyline* _Ptr, qmd_polyline* a)
	{
		jfd((qmd_polyline*)@new(38uL, _Ptr), gvo(a));
	}

	internal unsafe static qmd_torus** gvq(qmd_torus** _Arg)
	{
		return (qmd_torus**)_Arg;
	}

	internal unsafe static qmd_torus* gvs(qmd_torus* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_torus*)_Arg2;
	}

	internal unsafe static qmd_cpcollar** gvu(qmd_cpcollar** _Arg)
	{
		return (qmd_cpcollar**)_Arg;
	}

	internal unsafe static qmd_cpcollar* gvw(qmd_cpcollar* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_cpcollar*)_Arg2;
	}

	internal unsafe static qmd_ball** gvy(qmd_ball** _Arg)
	{
		return (qmd_ball**)_Arg;
	}

	internal unsafe static qmd_ball* gwa(qmd_ball* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_ball*)_Arg2;
	}

	internal unsafe static qmd_ballsegment** gwc(qmd_ballsegment** _Arg)
	{
		return (qmd_ballsegment**)_Arg;
	}

	internal unsafe static qmd_ballsegment* gwe(qmd_ballsegment* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_ballsegment*)_Arg2;
	}

	internal unsafe static qmd_nut** gwg(qmd_nut** _Arg)
	{
		return (qmd_nut**)_Arg;
	}

	internal unsafe static qmd_nut* gwi(qmd_nut* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_nut*)_Arg2;
	}

	internal unsafe static qmd_elbow** gwk(qmd_elbow** _Arg)
	{
		return (qmd_elbow**)_Arg;
	}

	internal unsafe static qmd_elbow* gwm(qmd_elbow* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_elbow*)_Arg2;
	}

	internal unsafe static qmd_paface_zero_width** gwo(qmd_paface_zero_width** _Arg)
	{
		return (qmd_paface_zero_width**)_Arg;
	}

	internal unsafe static qmd_paface_zero_width* gwq(qmd_paface_zero_width* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_paface_zero_width*)_Arg2;
	}

	internal unsafe static qmd_paface** gws(qmd_paface** _Arg)
	{
		return (qmd_paface**)_Arg;
	}

	internal unsafe static qmd_paface* gwu(qmd_paface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_paface*)_Arg2;
	}

	internal unsafe static qmd_box** gww(qmd_box** _Arg)
	{
		return (qmd_box**)_Arg;
	}

	internal unsafe static qmd_box* gwy(qmd_box* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_box*)_Arg2;
	}

	internal unsafe static qmd_Cir_Rect_Reduction** gxa(qmd_Cir_Rect_Reduction** _Arg)
	{
		return (qmd_Cir_Rect_Reduction**)_Arg;
	}

	internal unsafe static qmd_Cir_Rect_Reduction* gxc(qmd_Cir_Rect_Reduction* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_Cir_Rect_Reduction*)_Arg2;
	}

	internal unsafe static qmd_cone** gxe(qmd_cone** _Arg)
	{
		return (qmd_cone**)_Arg;
	}

	internal unsafe static qmd_cone* gxg(qmd_cone* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_cone*)_Arg2;
	}

	internal unsafe static qmd_cyl** gxi(qmd_cyl** _Arg)
	{
		return (qmd_cyl**)_Arg;
	}

	internal unsafe static qmd_cyl* gxk(qmd_cyl* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_cyl*)_Arg2;
	}

	internal unsafe static qmd_cccollar** gxm(qmd_cccollar** _Arg)
	{
		return (qmd_cccollar**)_Arg;
	}

	internal unsafe static qmd_cccollar* gxo(qmd_cccollar* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_cccollar*)_Arg2;
	}

	internal unsafe static qmd_polyface** gxq(qmd_polyface** _Arg)
	{
		return (qmd_polyface**)_Arg;
	}

	internal unsafe static qmd_polyface* gxs(qmd_polyface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_polyface*)_Arg2;
	}

	internal unsafe static qmd_circface** gxu(qmd_circface** _Arg)
	{
		return (qmd_circface**)_Arg;
	}

	internal unsafe static qmd_circface* gxw(qmd_circface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_circface*)_Arg2;
	}

	internal unsafe static qmd_arcface** gxy(qmd_arcface** _Arg)
	{
		return (qmd_arcface**)_Arg;
	}

	internal unsafe static qmd_arcface* gya(qmd_arcface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_arcface*)_Arg2;
	}

	internal unsafe static qmd_ringsectface** gyc(qmd_ringsectface** _Arg)
	{
		return (qmd_ringsectface**)_Arg;
	}

	internal unsafe static qmd_ringsectface* gye(qmd_ringsectface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_ringsectface*)_Arg2;
	}

	internal unsafe static qmd_segface** gyg(qmd_segface** _Arg)
	{
		return (qmd_segface**)_Arg;
	}

	internal unsafe static qmd_segface* gyi(qmd_segface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_segface*)_Arg2;
	}

	internal unsafe static qmd_sectface** gyk(qmd_sectface** _Arg)
	{
		return (qmd_sectface**)_Arg;
	}

	internal unsafe static qmd_sectface* gym(qmd_sectface* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_sectface*)_Arg2;
	}

	internal unsafe static qmd_connectionpoint** gyo(qmd_connectionpoint** _Arg)
	{
		return (qmd_connectionpoint**)_Arg;
	}

	internal unsafe static qmd_point* gyr(qmd_point* _Arg)
	{
		nuint _Arg2 = (nuint)_Arg;
		return (qmd_point*)_Arg2;
	}

	/// <summary>
	/// Converts an element count to a byte total for 126-byte elements. Counts above
	/// 146402730743726600 are passed to eyh before the product is formed; that bound is the largest
	/// count whose product stays within ulong, since one more would need 18446744073709551726
	/// bytes.
	/// </summary>
	internal static ulong gyt(ulong _Count)
	{
		if (_Count > 146402730743726600uL)
		{
			eyh();
		}
		// For _Count = 4 the result is 504.
		ulong _Result = _Count * 126;
		return _Result;
	}

	/// <summary>
	/// 70-byte elements: the bound times 70 is 18446744073709551600, just under the ulong maximum.
	/// </summary>
	internal static ulong gyu(ulong _Count)
	{
		if (_Count > 263524915338707880uL)
		{
			eyh();
		}
		ulong _Result = _Count * 70;
		return _Result;
	}

	internal static ulong gyv(ulong _Count)
	{
		if (_Count > 97088126703734482uL)
		{
			eyh();
		}
		ulong _Result = _Count * 190;
		return _Result;
	}

	/// <summary>
	/// 38-byte elements: 485440633518672410 × 38 = 18446744073709551580, so every count that passes
	/// the check multiplies without wrapping.
	/// </summary>
	internal static ulong gyw(ulong _Count)
	{
		if (_Count > 485440633518672410uL)
		{
			eyh();
		}
		ulong _Result = _Count * 38;
		return _Result;
	}

	/// <summary>
	/// 74-byte elements, shared by gsw and gum.
	/// </summary>
	internal static ulong gyx(ulong _Count)
	{
		if (_Count > 249280325320399346uL)
		{
			eyh();
		}
		ulong _Result = _Count * 74;
		return _Result;
	}

	/// <summary>
	/// 114-byte elements, shared by gsz and gtl.
	/// </summary>
	internal static ulong gyy(ulong _Count)
	{
		if (_Count > 161813544506224136uL)
		{
			eyh();
		}
		ulong _Result = _Count * 114;
		return _Result;
	}

	/// <summary>
	/// 42-byte elements, used by gtc.
	/// </summary>
	internal static ulong gyz(ulong _Count)
	{
		if (_Count > 439208192231179800uL)
		{
			eyh();
		}
		ulong _Result = _Count * 42;
		return _Result;
	}

	/// <summary>
	/// 122-byte elements, shared by gtf and gug.
	/// </summary>
	internal static ulong gza(ulong _Count)
	{
		if (_Count > 151202820276307800uL)
		{
			eyh();
		}
		ulong _Result = _Count * 122;
		return _Result;
	}

	internal static ulong gzb(ulong _Count)
	{
		if (_Count > 180850432095191682uL)
		{
			eyh();
		}
		ulong _Result = _Count * 102;
		return _Result;
	}

	internal static ulong gzc(ulong _Count)
	{
		if (_Count > 174025887487825958uL)
		{
			eyh();
		}
		ulong _Result = _Count * 106;
		return _Result;
	}

	internal static ulong gzd(ulong _Count)
	{
		if (_Count > 119784052426685400uL)
		{
			eyh();
		}
		ulong _Result = _Count * 154;
		return _Result;
	}

	/// <summary>
	/// 210-byte elements: 87841638446235960 × 210 = 18446744073709551600.
	/// </summary>
	internal static ulong gze(ulong _Count)
	{
		if (_Count > 87841638446235960uL)
		{
			eyh();
		}
		ulong _Result = _Count * 210;
		return _Result;
	}

	/// <summary>
	/// 170-byte elements, shared by gtx and gua.
	/// </summary>
	internal static ulong gzf(ulong _Count)
	{
		if (_Count > 108510259257115009uL)
		{
			eyh();
		}
		ulong _Result = _Count * 170;
		return _Result;
	}

	internal static ulong gzg(ulong _Count)
	{
		if (_Count > 170803185867681033uL)
		{
			eyh();
		}
		ulong _Result = _Count * 108;
		return _Result;
	}

	/// <summary>
	/// 278-byte elements: _Count = 2 yields 556.
	/// </summary>
	internal static ulong gzh(ulong _Count)
	{
		if (_Count > 66355194509746588uL)
		{
			eyh();
		}
		ulong _Result = _Count * 278;
		return _Result;
	}

	internal static ulong gzi(ulong _Count)
	{
		if (_Count > 81622761388095361uL)
		{
			eyh();
		}
		ulong _Result = _Count * 226;
		return _Result;
	}

	/// <summary>
	/// 146-byte elements, shared by guv and guy.
	/// </summary>
	internal static ulong gzj(ulong _Count)
	{
		if (_Count > 126347562148695559uL)
		{
			eyh();
		}
		ulong _Result = _Count * 146;
		return _Result;
	}

	/// <summary>
	/// 164-byte elements, used by gva; gst reports the same bound.
	/// </summary>
	internal static ulong gzk(ulong _Count)
	{
		if (_Count > 112480146790911900uL)
		{
			eyh();
		}
		ulong _Result = _Count * 164;
		return _Result;
	}

	/// <summary>
	/// Second step of jfl: the nuint round trip keeps the address, so a null or misaligned input
	/// comes back as is. jgj through jhe and jfc do the same for their pairs.
	/// </summary>
	internal unsafe static std.wp* jgi(std.vq* a)
	{
		nuint _Ptr = (nuint)a;
		std.wp* _Result = (std.wp*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wq* jgj(std.vr* a)
	{
		nuint _Ptr = (nuint)a;
		std.wq* _Result = (std.wq*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wr* jgk(std.vs* a)
	{
		nuint _Ptr = (nuint)a;
		std.wr* _Result = (std.wr*)_Ptr;
		return _Result;
	}

	internal unsafe static std.ws* jgl(std.vt* a)
	{
		nuint _Ptr = (nuint)a;
		std.ws* _Result = (std.ws*)_Ptr;
		return _Result;
	}

	internal unsafe static std.ot* jfc(std.ou* a)
	{
		nuint _Ptr = (nuint)a;
		std.ot* _Result = (std.ot*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wt* jgm(std.vu* a)
	{
		nuint _Ptr = (nuint)a;
		std.wt* _Result = (std.wt*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wu* jgn(std.vv* a)
	{
		nuint _Ptr = (nuint)a;
		std.wu* _Result = (std.wu*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wv* jgo(std.vw* a)
	{
		nuint _Ptr = (nuint)a;
		std.wv* _Result = (std.wv*)_Ptr;
		return _Result;
	}

	internal unsafe static std.ww* jgp(std.vx* a)
	{
		nuint _Ptr = (nuint)a;
		std.ww* _Result = (std.ww*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wx* jgq(std.vy* a)
	{
		nuint _Ptr = (nuint)a;
		std.wx* _Result = (std.wx*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wy* jgr(std.vz* a)
	{
		nuint _Ptr = (nuint)a;
		std.wy* _Result = (std.wy*)_Ptr;
		return _Result;
	}

	internal unsafe static std.wz* jgs(std.wa* a)
	{
		nuint _Ptr = (nuint)a;
		std.wz* _Result = (std.wz*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xa* jgt(std.wb* a)
	{
		nuint _Ptr = (nuint)a;
		std.xa* _Result = (std.xa*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xb* jgu(std.wc* a)
	{
		nuint _Ptr = (nuint)a;
		std.xb* _Result = (std.xb*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xc* jgv(std.wd* a)
	{
		nuint _Ptr = (nuint)a;
		std.xc* _Result = (std.xc*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xd* jgw(std.we* a)
	{
		nuint _Ptr = (nuint)a;
		std.xd* _Result = (std.xd*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xe* jgx(std.wf* a)
	{
		nuint _Ptr = (nuint)a;
		std.xe* _Result = (std.xe*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xf* jgy(std.wg* a)
	{
		nuint _Ptr = (nuint)a;
		std.xf* _Result = (std.xf*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xg* jgz(std.wh* a)
	{
		nuint _Ptr = (nuint)a;
		std.xg* _Result = (std.xg*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xh* jha(std.wi* a)
	{
		nuint _Ptr = (nuint)a;
		std.xh* _Result = (std.xh*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xi* jhb(std.wj* a)
	{
		nuint _Ptr = (nuint)a;
		std.xi* _Result = (std.xi*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xj* jhc(std.wk* a)
	{
		nuint _Ptr = (nuint)a;
		std.xj* _Result = (std.xj*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xk* jhd(std.wl* a)
	{
		nuint _Ptr = (nuint)a;
		std.xk* _Result = (std.xk*)_Ptr;
		return _Result;
	}

	internal unsafe static std.xl* jhe(std.wm* a)
	{
		nuint _Ptr = (nuint)a;
		std.xl* _Result = (std.xl*)_Ptr;
		return _Result;
	}

	/// <summary>
	/// Returns the std.qh pointer unchanged.
	/// </summary>
	internal unsafe static std.qh* gzl(std.qh* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Exchanges a pointer slot: reads the current value at _Val, stores the pointer found at
	/// *_New_val into it, and returns the old value. If *_Val held P and *_New_val held Q,
	/// afterward *_Val is Q and P is returned. Both arguments are dereferenced without checks.
	/// </summary>
	internal unsafe static qmd_point* gzm(qmd_point** _Val, void** _New_val)
	{
		qmd_point* _Old_val = *_Val;
		*_Val = (qmd_point*)(*_New_val);
		return _Old_val;
	}

	/// <summary>
	/// Calls fed with _Val1 first, then fek on a viewed as std.qj*, with the three qmd_point
	/// pointers loaded from c, e and m in that order; a is returned unchanged so the caller can
	/// keep using it. The tag parameter only selects this overload.
	/// </summary>
	internal unsafe static std.qg* gzn(std.qg* a, std._One_then_variadic_args_t __unnamed000, std.qh* _Val1, qmd_point** c, qmd_point** e, qmd_point** m)
	{
		fed(_Val1);
		fek((std.qj*)a, *gzo(c), *gzo(e), *gzo(m));
		return a;
	}

	/// <summary>
	/// Identity helper; gzn sends each double pointer through it before dereferencing.
	/// </summary>
	internal unsafe static qmd_point** gzo(qmd_point** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Placement form: the size and the tag are ignored and _Where is returned as is, so the object
	/// occupies memory the caller already holds, which gvp relies on. The four overloads differ
	/// only in tag type, which decides which one a call binds to; this one also takes calls that
	/// omit the tag.
	/// </summary>
	internal unsafe static void* @new(ulong __unnamed000, void* _Where, j.__clr_placement_new_t __unnamed002 = default)
	{
		return _Where;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, ad.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, i.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, az.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Multiplies by π/180 (0.017453292519943295), turning degrees into radians: 90 gives about
	/// 1.5708 and 180 about 3.14159. Negative, zero and NaN inputs go through the same
	/// multiplication.
	/// </summary>
	internal static double gzp(double a)
	{
		return 0.017453292519943295 * a;
	}
}
