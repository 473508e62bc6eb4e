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
    /// Dimensions each design plane of the model that is offset from another (CQmrDsgPlane.basePlaneId) to
    /// that plane, in the view that sees both edge-on, labelled with its offset variable
    /// (CQmdToRfaUtils.getDesignPlaneOffsetVariable) when the family has that parameter, locked otherwise
    /// (addDimRefToRef2); a plane on its base plane is aligned to it.
    /// </summary>
    public unsafe void addDimToRefPlanes(CQmodelRfa* qmdRfaMdl)
    {
      for (int index = 0; index < qmdRfaMdl->designPlanesCount; index++)
      {
        CQmrDsgPlane* plane = qmdRfaMdl->designPlanes + index;
        CQmrDsgPlane* basePlane = plane->basePlaneId == 0 ? null : CQmdToRfaUtils.QmdRfaMdl_DesignPlane(qmdRfaMdl, plane->basePlaneId);
        ReferencePlane refPlane = basePlane == null ? null : CQmdToRfaUtils.getRefPlane(Convert.ToString(plane->id), m_familyDoc);
        ReferencePlane baseRefPlane = basePlane == null ? null : CQmdToRfaUtils.getRefPlane(Convert.ToString(plane->basePlaneId), m_familyDoc);
        if (refPlane == null || baseRefPlane == null)
        {
          continue;
        }
        View view = m_rfaViews.getPerpendicularCutPlaneView(refPlane);
        XYZ end = CQmdToRfaUtils.ftXYZ(plane->x, plane->y, plane->z);
        XYZ start = end.Subtract(refPlane.Normal.Multiply(end.Subtract(CQmdToRfaUtils.ftXYZ(basePlane->x, basePlane->y, basePlane->z)).DotProduct(refPlane.Normal)));
        if (start.DistanceTo(end) < 1e-9)
        {
          addAligment(view, baseRefPlane.GetReference(), refPlane.GetReference());
          continue;
        }
        ReferenceArray references = new ReferenceArray();
        references.Append(baseRefPlane.GetReference());
        references.Append(refPlane.GetReference());
        string variable = CQmdToRfaUtils.getDesignPlaneOffsetVariable(qmdRfaMdl, plane->id);
        FamilyParameter parameter = string.IsNullOrEmpty(variable) ? null : m_familyDoc.FamilyManager.get_Parameter(variable);
        if (parameter != null)
        {
          addDimRefToRef2(view, references, start, end, parameter, false);
        }
        else
        {
          addDimRefToRef2(view, references, start, end, true);
        }
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Constrains each connector holder (CRfaElement): its face aligned to its host design plane
    /// (conctHostDsgnPlnId), the centre of a round holder aligned to its lock design planes
    /// (conctLockDsgnPlnIds), and its size dimensions labelled with conctDParam (diameter) or conctWParam /
    /// conctHParam (width and height between opposite sides) when the family has those parameters.
    /// </summary>
    public unsafe void addConstrainsToConectorHolders(CQmodelRfa* qmdRfaMdl, List<CRfaElement> connectorHolders)
    {
      if (connectorHolders == null)
      {
        return;
      }
      foreach (CRfaElement holderElement in connectorHolders)
      {
        try
        {
          Extrusion holder = m_familyDoc.GetElement(holderElement.rfaElementId) as Extrusion;
          if (holder == null)
          {
            continue;
          }
          Sketch sketch = holder.Sketch;
          View view = m_rfaViews.getView2(sketch.SketchPlane);
          ReferencePlane hostPlane = holderElement.conctHostDsgnPlnId == 0 ? null : CQmdToRfaUtils.getRefPlane(Convert.ToString(holderElement.conctHostDsgnPlnId), m_familyDoc);
          if (hostPlane != null)
          {
            addAligment(m_rfaViews.getPerpendicularCutPlaneView(hostPlane), hostPlane.GetReference(), sketch.SketchPlane.GetPlaneReference());
          }
          List<ModelCurve> sides = new List<ModelCurve>();
          foreach (Curve curve in sketch.Profile.get_Item(0))
          {
            sides.Add((ModelCurve)m_familyDoc.GetElement(curve.Reference));
          }
          if (sides.Count == 1 && sides[0] is ModelArc)
          {
            ModelArc arc = (ModelArc)sides[0];
            foreach (int planeId in holderElement.conctLockDsgnPlnIds)
            {
              ReferencePlane lockPlane = CQmdToRfaUtils.getRefPlane(Convert.ToString(planeId), m_familyDoc);
              if (lockPlane != null)
              {
                addAligment(view, lockPlane.GetReference(), arc.CenterPointReference);
              }
            }
            FamilyParameter diameter = string.IsNullOrEmpty(holderElement.conctDParam) ? null : m_familyDoc.FamilyManager.get_Parameter(holderElement.conctDParam);
            Dimension dimension = m_familyDoc.FamilyCreate.NewDiameterDimension(view, arc.GeometryCurve.Reference, arc.GeometryCurve.Evaluate(0.5, true));
            if (diameter != null)
            {
              dimension.FamilyLabel = diameter;
            }
          }
          else if (sides.Count == 4)
          {
            string[] names = { holderElement.conctWParam, holderElement.conctHParam };
            for (int side = 0; side < 2; side++)
            {
              ReferenceArray references = new ReferenceArray();
              references.Append(sides[side + 1].GeometryCurve.Reference);
              references.Append(sides[(side + 3) % 4].GeometryCurve.Reference);
              FamilyParameter size = string.IsNullOrEmpty(names[side]) ? null : m_familyDoc.FamilyManager.get_Parameter(names[side]);
              XYZ start = sides[side + 1].GeometryCurve.Evaluate(0.5, true), end = sides[(side + 3) % 4].GeometryCurve.Evaluate(0.5, true);
              if (size != null)
              {
                addDimRefToRef2(view, references, start, end, size, false);
              }
              else
              {
                addDimRefToRef2(view, references, start, end, true);
              }
            }
          }
        }
        catch (Exception ex)
        {
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToConectorHolders, exception: " + ex.Message);
        }
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Locks two references together in the view (FamilyItemFactory.NewAlignment), tracing a failure.
    /// </summary>
    private void addAligment(View view, Reference reference1, Reference reference2)
    {
      try
      {
        m_familyDoc.FamilyCreate.NewAlignment(view, reference1, reference2);
      }
      catch (Exception ex)
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addAligment, exception: " + ex.Message);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// On a circle-arc profile, dimensions each end point of the line sktCv (rfaCv) to the reference planes of
    /// its point (the arc's centre planes), labelled with the planes' variables, or aligns it to a plane it
    /// lies on, so the line follows the arc.
    /// </summary>
    private void addDimToLinesEndPointsOnCA(View view, ModelCurve sktCv, CRfaCurve rfaCv)
    {
      for (int end = 0; end < 2; end++)
      {
        XYZ point = sktCv.GeometryCurve.GetEndPoint(end);
        foreach (CRfaReference rfaRef in rfaCv.getEndPoint(end).rfaDimensions)
        {
          ReferencePlane refPlane = m_rfaRefPlanes.getRefrencePlane(Convert.ToString(rfaRef.referenceId));
          if (refPlane == null)
          {
            continue;
          }
          XYZ onPlane = CQmdToRfaUtils.projectToPlane(refPlane.GetPlane(), point);
          if (onPlane.DistanceTo(point) < 1e-9)
          {
            addAligment(view, refPlane.GetReference(), sktCv.GeometryCurve.GetEndPointReference(end));
            continue;
          }
          ReferenceArray references = new ReferenceArray();
          references.Append(refPlane.GetReference());
          references.Append(sktCv.GeometryCurve.GetEndPointReference(end));
          FamilyParameter parameter = string.IsNullOrEmpty(rfaRef.referenceParameter) ? null : m_familyDoc.FamilyManager.get_Parameter(rfaRef.referenceParameter);
          if (parameter != null)
          {
            addDimRefToRef2(view, references, onPlane, point, parameter, false);
          }
          else
          {
            addDimRefToRef2(view, references, onPlane, point, false);
          }
        }
      }
      GC.KeepAlive(this);
    }
  }
}
