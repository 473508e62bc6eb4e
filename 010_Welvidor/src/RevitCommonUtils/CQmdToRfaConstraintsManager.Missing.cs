using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
  partial class CQmdToRfaConstraintsManager
  {
    /// <summary>
    /// A constraints manager of one family document, with its views, standard reference planes and rotating
    /// coordinate system id (as a solid's own manager).
    /// </summary>
    public CQmdToRfaConstraintsManager(Document familyDoc, CRfaView rfaViews, CRfaRefrencePlane rfaRefPlanes, int rotating_CsId)
    {
      m_familyDoc = familyDoc;
      m_rfaViews = rfaViews;
      m_rfaRefPlanes = rfaRefPlanes;
      m_rotating_CsId = rotating_CsId;
    }

    /// <summary>
    /// The manager of a conversion: also the product database, the product family and the conversion.
    /// </summary>
    public unsafe CQmdToRfaConstraintsManager(Document familyDoc, CRfaView rfaViews, CRfaRefrencePlane rfaRefPlanes, int rotating_CsId, CQbase* qb, CProductFamily productFamily, CQmd2013ToRfa qmdRfa)
      : this(familyDoc, rfaViews, rfaRefPlanes, rotating_CsId)
    {
      m_qb = qb;
      m_productFamily = productFamily;
      m_qmdRfa = qmdRfa;
    }

    /// <summary>
    /// Phase B: dimensions each design plane of the model that is offset from another
    /// (CQmrDsgPlane.basePlaneId) to that plane, in the view of its normal, labelled with its offset
    /// variable (CQmdToRfaUtils.getDesignPlaneOffsetVariable) when it has one, locked otherwise
    /// (addDimRefToRef2).
    /// </summary>
    public unsafe void addDimToRefPlanes(CQmodelRfa* qmdRfaMdl)
    {
      throw new NotImplementedException("phase B: dimensions between the model's design planes");
    }

    /// <summary>
    /// Phase B: aligns each connector holder (CRfaElement: its host and lock design planes,
    /// conctHostDsgnPlnId / conctLockDsgnPlnIds) to its reference planes and labels its size dimensions
    /// with conctDParam / conctWParam / conctHParam.
    /// </summary>
    public unsafe void addConstrainsToConectorHolders(CQmodelRfa* qmdRfaMdl, List<CRfaElement> connectorHolders)
    {
      throw new NotImplementedException("phase B: constrain the connector holders");
    }

    /// <summary>
    /// Phase B: locks two references together in the view (FamilyItemFactory.NewAlignment), tracing a
    /// failure.
    /// </summary>
    private void addAligment(View view, Reference reference1, Reference reference2)
    {
      throw new NotImplementedException("phase B: align two references");
    }

    /// <summary>
    /// Phase B: on a circle-arc profile, dimensions the end points of the line sktCv (rfaCv) to the arc's
    /// centre reference planes, so the line follows the arc.
    /// </summary>
    private void addDimToLinesEndPointsOnCA(View view, ModelCurve sktCv, CRfaCurve rfaCv)
    {
      throw new NotImplementedException("phase B: dimension a line's end points on a circle-arc profile");
    }
  }
}
