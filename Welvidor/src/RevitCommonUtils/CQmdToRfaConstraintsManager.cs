/*
 * Turns the dimension and alignment data carried by sketch curves (CRfaSketch, CRfaCurve,
 * CRfaProfilePoint) into Revit family constraints in m_familyDoc. These constraints are labeled
 * linear, radial, diameter and angular dimensions, alignments to reference planes, and short
 * dimensions between the shared end points of neighbouring curves. addConstrainsToProfileCurves is
 * the entry for a whole sketch. It sends polygon and rectangle loops to their own builders, then
 * passes each curve to the line, arc or circle helpers, and ends with lockVertices. Views come
 * from m_rfaViews, reference planes from m_rfaRefPlanes or CQmdToRfaUtils.getRefPlane, and every
 * new element is made through m_familyDoc.FamilyCreate. Most methods catch their own exceptions
 * and report them through StaticUtils.traceError, so a failed constraint is logged and the build
 * goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Globalization;

namespace Welvidor.RevitCommonUtils
{
  partial class CQmdToRfaConstraintsManager
  {
    /// <summary>
    /// Passed to FamilyManager_AddParameter when the polygon methods create their CenSd_ helper
    /// parameter.
    /// </summary>
    public bool isSubModel = false;
    /// <summary>
    /// Supplies the sketch-plane, normal-based and perpendicular cut-plane views in which the
    /// constraints are placed.
    /// </summary>
    private CRfaView m_rfaViews = null;
    /// <summary>
    /// Looks up reference planes by the string form of a numeric reference id; the
    /// addAligmentToPoint overloads use it.
    /// </summary>
    private CRfaRefrencePlane m_rfaRefPlanes;
    /// <summary>
    /// Family document that receives every dimension, alignment, reference line, parameter and
    /// formula made here. It must be non-null before any method runs, because even the error paths
    /// read its Application.
    /// </summary>
    private Autodesk.Revit.DB.Document m_familyDoc = null;
    private int m_rotating_CsId;
    private unsafe CQbase* m_qb = null;
    private CProductFamily m_productFamily = null;
    private CQmd2013ToRfa m_qmdRfa;

    /// <summary>
    /// Places a linear dimension across refArray along a line from startPoint toward endPoint and
    /// labels it with Param1, so the measured distance follows that family parameter. The polygon,
    /// rectangle and arc-height builders call it whenever a parameter exists.
    /// </summary>
    public void addDimRefToRef2(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.ReferenceArray refArray, Autodesk.Revit.DB.XYZ startPoint,
            XYZ endPoint, FamilyParameter Param1, bool lockDim)
    {
      Line geomLine = null;
      Dimension newDim = null;
      DimensionType dimensionType = null;

      newDim = null;
      geomLine = null;
      Exception exRet = null;
      // if distance too small use default.
      if (startPoint.DistanceTo(endPoint) != 0 && startPoint.DistanceTo(endPoint) < CQmdToRfaUtils.ft(0.8))
      {
        // Example: a non-zero span shorter than ft(0.8) keeps its direction but is stretched to
        // exactly ft(0.8) from startPoint, while a zero span skips this branch and goes to
        // Line.CreateBound unchanged. Line creation sits outside the try, so any exception it
        // raises reaches the caller.
        geomLine = Line.CreateBound(startPoint, startPoint.Add(endPoint.Subtract(startPoint).Normalize().Multiply(CQmdToRfaUtils.ft(0.8))));
      }
      else
      {
        geomLine = Line.CreateBound(startPoint, endPoint);
      }        

      try
      {
        // A dimension is only attempted when the family has a linear dimension type; otherwise the
        // method does nothing and reports nothing.
        dimensionType = CElementIter.findDimensionType(m_familyDoc, DimensionStyleType.Linear);
        if (dimensionType != null)
        {
          newDim = m_familyDoc.FamilyCreate.NewDimension(view, geomLine, refArray, dimensionType);
        }
        if (newDim != null)
          newDim.FamilyLabel = Param1;
      }
      catch (Exception ex)
      {
        exRet = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addDimRefToRef2, exception: " + exRet.Message);
      }
      // GC.KeepAlive(this) keeps this instance reachable up to this point; the same call closes
      // most methods of the class.
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Unlabeled overload: it builds the line the same way, but the dimension carries no parameter
    /// and is locked when lockDim is true. Every call in this class passes false, which leaves a
    /// plain reference dimension.
    /// </summary>
    public void addDimRefToRef2(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.ReferenceArray refArray, Autodesk.Revit.DB.XYZ startPoint,
           XYZ endPoint, bool lockDim)
      {
      Line geomLine = null;
      Dimension newDim = null;
      DimensionType dimensionType = null;

      newDim = null;
      geomLine = null;
      Exception exRet = null;
      // if distance too small use default.
      if (startPoint.DistanceTo(endPoint) != 0 && startPoint.DistanceTo(endPoint) < CQmdToRfaUtils.ft(0.8))
      {
        geomLine = Line.CreateBound(startPoint, startPoint.Add(endPoint.Subtract(startPoint).Normalize().Multiply(CQmdToRfaUtils.ft(0.8))));
      }
      else
      {
        geomLine = Line.CreateBound(startPoint, endPoint);
      }

      try
      {
        dimensionType = CElementIter.findDimensionType(m_familyDoc, DimensionStyleType.Linear);
        if (dimensionType != null)
        {
          newDim = m_familyDoc.FamilyCreate.NewDimension(view, geomLine, refArray, dimensionType);
        }
        // Locking only applies when a dimension was actually created.
        if (newDim != null && lockDim)
        {
          newDim.IsLocked = true;
        }
      }
      catch (Exception ex)
      {
        exRet = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addDimRefToRef2, exception: " + exRet.Message);
      }
      GC.KeepAlive(this);
    }


    /**
    * Add constrains to profile curves in given sketch.
    * <p>
    * WORKPLANE for the added constraints is internally retrieved from
    * "rfaSketch" input variable.
    *
    * @param rfaSketch   Input sketch to add constraints to.
    */
    public void addConstrainsToProfileCurves(CRfaSketch rfaSketch)
    {
      CRfaCurve rfaCurveCI;
      CRfaCurve rfaCurve;
      List<CRfaCurve> currentCurveLoop;
      Autodesk.Revit.DB.View vW_Profile = null;
      Autodesk.Revit.DB.ModelCurve modelCurve;
      currentCurveLoop = null;
      CRfaCircle rfaCircle, rfaCircle0 = null;
      FamilyParameter polygonRadParam, checkForWidthParam, checkForLngthParam;
      String widthParamName, lengthParamName;
      FamilyParameter checkforRadiusParam;
      rfaCircle0 = null;
      CurveArrArray sketchProfile;
      Exception exRet;
      String radiusParamName;
      bool isSngle;
      CRfaCurve rfaCurveCI0 = null;
      checkForWidthParam = null;
      widthParamName = null;
      checkForLngthParam = null;
      lengthParamName = null;
      modelCurve = null;
      rfaCircle = null;
      List<Autodesk.Revit.DB.ModelCurve> modelCurve1;
      Autodesk.Revit.DB.Arc circleArc, rfaCurveArc;
      Autodesk.Revit.DB.ModelCurve rfaCurveCa, modelCurve0;
      modelCurve1 = null;
      modelCurve0 = null;
      circleArc = null;
      rfaCurveArc = null;
      exRet = null;
      try
      {
        // Runs before any constraint is placed. lockVertices at the end of this method reads
        // neighbourP0, neighbourP1 and their indices from these same curves.
        rfaSketch.setRfaCurveNeighbours();
        sketchProfile = rfaSketch.profile;        
        // All constraints for this sketch go into the view matched to its sketch plane.
        vW_Profile = m_rfaViews.getView2(rfaSketch.rfaSketch.SketchPlane);
        // Each inner list is one closed curve loop of the sketch.
        foreach (List<CRfaCurve> currentList in rfaSketch.curveLstList)
        {
          currentCurveLoop = currentList;
          isSngle = false;
          // A loop of a single curve, such as a full circle, is flagged and passed to the arc
          // helper as isCircle.
          if (currentCurveLoop.Count == 1)
          {
            isSngle = true;
          }
          // Special loops: more than three curves with a CRfaCircle first mark a generated shape,
          // where profileType 2 is a regular polygon and 3 is a rectangle. The circle's center
          // carries the name of the driving parameter.
          if (currentCurveLoop.Count > 3)
          {
            rfaCurveCI0 = currentCurveLoop[0];
            if (rfaCurveCI0.GetType() == typeof(CRfaCircle))
            {
              rfaCircle0 = (CRfaCircle)rfaCurveCI0;
              if (rfaCircle0.profileType == 2)
              {
                radiusParamName = rfaCircle0.center.variableName;
                polygonRadParam = null;
                // An empty name or an unknown parameter skips the polygon builder, but the
                // per-curve loop below still runs for this loop.
                if (!string.IsNullOrEmpty(radiusParamName))
                {
                  polygonRadParam = m_familyDoc.FamilyManager.get_Parameter(radiusParamName);
                }
                if (polygonRadParam != null)
                {
                  this.addConstrainsToPolygonProfile2(vW_Profile, rfaSketch, currentCurveLoop, polygonRadParam, rfaCircle0.isByDiameter);                 
                }
              }
              else if (rfaCircle0.profileType == 3)
              {
                // For a rectangle, the circle's center names the width and the first end point of
                // the second curve names the length.
                rfaCurveCI = currentCurveLoop[1];
                widthParamName = rfaCircle0.center.variableName;
                lengthParamName = rfaCurveCI.getEndPoint(0).variableName;
                checkForWidthParam = null;
                checkForLngthParam = null;
                if (!string.IsNullOrEmpty(widthParamName))
                {
                  checkForWidthParam = m_familyDoc.FamilyManager.get_Parameter(widthParamName);
                }
                if (!string.IsNullOrEmpty(lengthParamName))
                {
                  checkForLngthParam = m_familyDoc.FamilyManager.get_Parameter(lengthParamName);
                }
                // The rectangle builder runs if at least one of the two parameters exists, and
                // only for exactly five curves: the circle plus four sides.
                if (checkForWidthParam != null || checkForLngthParam != null)
                {
                  if (currentCurveLoop.Count == 5)
                  {
                    // The parameters go in the order lengthParam, widthParam; inside, widthParam
                    // labels the sm == 0 pair.
                    this.addConstrainsToRectProfile(vW_Profile, rfaSketch, currentCurveLoop, checkForLngthParam, checkForWidthParam);
                  }
                }
              }
            }
          }
          // Every curve of the loop, including those in polygon and rectangle loops, also gets its
          // own constraints here.
          foreach (CRfaCurve curveOfLoop in currentCurveLoop)
          {
            rfaCurve = curveOfLoop;
            modelCurve = null;
            modelCurve = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurve, sketchProfile);
            // When no sketch curve matches, the curve from getOppositeCurve is tried instead, and
            // from here on rfaCurve refers to that curve.
            if (modelCurve == null)
            {
              rfaCurve = rfaCurve.getOppositeCurve();
              modelCurve = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurve, sketchProfile);
            }
            // A miss is only traced; the dispatch below still runs with a null modelCurve.
            if (modelCurve == null)
              StaticUtils.traceError(m_familyDoc.Application, "matched Model Curve not found");
            // Circles get a diameter or radius dimension and center alignments; only the first
            // matching model arc is used because of the break.
            if (rfaCurve.GetType() == typeof(CRfaCircle))
            {
              rfaCircle = (CRfaCircle)rfaCurve;
              modelCurve1 = CQmdToRfaUtils.getRfaSketchCurves(m_familyDoc, rfaCurve, sketchProfile);
              foreach (Autodesk.Revit.DB.ModelCurve modelCurve01 in modelCurve1)
              {
                rfaCurveCa = modelCurve01;
                Autodesk.Revit.DB.ModelArc geomCA = (Autodesk.Revit.DB.ModelArc)rfaCurveCa;
                if (rfaCircle.isByDiameter)         
                  this.addDimByDiameter(vW_Profile, geomCA, rfaCircle);
                else
                  this.addDimByRadius(vW_Profile, geomCA, rfaCircle);
                circleArc = rfaCircle.rfaCurve as Autodesk.Revit.DB.Arc;
                // The source arc's normal is the sketch normal, so only reference planes
                // perpendicular to the sketch align the center.
                this.addAligmentToPoint(vW_Profile, rfaCircle.center, geomCA.CenterPointReference, circleArc.Normal);
                break;
              }
            }
            else if (rfaCurve.isCyclic)
            {
              // Arcs are dimensioned by radius or by height, and rfaSketch.isRotatable is passed
              // on as isCAProfile.
              this.addConstrainsToProfileCurves_Arcs(modelCurve, rfaCurve, vW_Profile, rfaSketch.isRotatable, isSngle, rfaSketch.qmdSktPlnId);
            }
            else
            {
              // A line with no dimensions on either end and no reference plane has nothing to
              // constrain, so it is only traced.
              if ((rfaCurve.getEndPoint(0).rfaDimensions.Count == 0 && rfaCurve.getEndPoint(1).rfaDimensions.Count == 0) && rfaCurve.getReferenceId() == 0)
              {
                StaticUtils.traceError(m_familyDoc.Application, "Constrains not found");
              }
              else
              {
                // isRotatable selects the end-points-on-CA path inside the line helper.
                this.addConstrainsToProfileCurves_Lines(modelCurve, rfaCurve, vW_Profile, rfaSketch.isRotatable);
              }
            }
          }
        }
        // The end-point dimensions are added last, after every curve of every loop has been
        // constrained.
        lockVertices(vW_Profile, ref rfaSketch);
      }
      catch (Exception ex)
      {
        // Any exception here stops the rest of the sketch, lockVertices included, and is only
        // traced.
        exRet = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToProfileCurves, exception: " + exRet.Message);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Constrains a regular polygon loop whose first curve is a circle. A reference copy of the
    /// circle is aligned at the center. Each straight side then gets two dimensions from that
    /// center: one to the side, labeled with the derived CenSd_ parameter, and one to the side's
    /// start point, labeled with polygonRadParam. addConstrainsToProfileCurves calls
    /// addConstrainsToPolygonProfile2 instead.
    /// </summary>
    public void addConstrainsToPolygonProfile(Autodesk.Revit.DB.View vW_Profile, CRfaSketch rfaSketch, List<CRfaCurve> currentCurveLoop,
      FamilyParameter polygonRadParam, bool isDimByDiameter)
    {
      ModelCurve rfaCurveCa;
      FamilyParameter refRadiusParam;
      ReferenceArray references1, referenceArray47;
      Autodesk.Revit.DB.Arc circleArcLoc, circleArc;
      ModelArc geomCA;
      ModelCurve modelCurveRef;
      String refRadiusName;
      int polygonSidesCount;
      CRfaCurve rfaCurveCI;
      Parameter circleArcL, circleArcRoci;
      CRfaCircle rfaCircle;
      ElementArray arrayOfCurves;
      String radiusFormula;
      double rotation;
      List<Autodesk.Revit.DB.ModelCurve> profLines;
      Autodesk.Revit.DB.Line rfaLineCurve0, rfaLineCurve1 = null;
      rfaLineCurve1 = null;
      rfaLineCurve0 = null;
      refRadiusName = null;
      refRadiusParam = null;
      profLines = null;
      rfaCircle = null;
      radiusFormula = null;
      circleArcL = null;
      geomCA = null;
      circleArcRoci = null;
      circleArc = null;
      rfaCurveCI = null;
      rfaCurveCa = null;
      modelCurveRef = null;
      references1 = null;
      circleArcLoc = null;
      referenceArray47 = null;
      polygonSidesCount = 0;
      // One segment is referenlce line, skip it.
      polygonSidesCount = currentCurveLoop.Count - 1;

      refRadiusName = null;
      refRadiusParam = null;
      if (polygonRadParam != null)
      {
        // Example: a hexagon loop holds 7 curves, so polygonSidesCount is 6 and the helper is
        // named CenSd_<radius name>_6. A parameter that already has that name is reused, not added
        // again.
        refRadiusName = "CenSd_" + polygonRadParam.Definition.Name + "_" + Convert.ToString(polygonSidesCount);
        refRadiusParam = m_familyDoc.FamilyManager.get_Parameter(refRadiusName);
        if (refRadiusParam == null)
        {          
          refRadiusParam = Welvidor.RevitAPI.Unit.ForgeSupport.ForgeCalls.FamilyManager_AddParameter(m_familyDoc.FamilyManager, refRadiusName,
                     Welvidor.RevitAPI.Unit.ForgeSupport.FBuiltInParameterGroup.GetId("PG_GEOMETRY"),
                     Welvidor.RevitAPI.Unit.ForgeSupport.FParameterType.GetId("Length"), isSubModel);
        }

        // Derives the center-to-side distance from the vertex radius. For 6 sides rotation is 60,
        // which gives '<radius>*Cos(30)'; a diameter parameter is halved first, giving
        // '0.5*<diameter>*Cos(30)'. InvariantCulture keeps a dot as the decimal separator in the
        // formula text.
        rotation = 360.0 / polygonSidesCount;
        radiusFormula = polygonRadParam.Definition.Name + "*" + "Cos(" + Convert.ToString(rotation / 2, CultureInfo.InvariantCulture) + ")";
        if (isDimByDiameter)
        {
          radiusFormula = "0.5" + "*" + polygonRadParam.Definition.Name + "*" + "Cos(" + Convert.ToString(rotation / 2, CultureInfo.InvariantCulture) + ")";
        }
        m_familyDoc.FamilyManager.SetFormula(refRadiusParam, radiusFormula);
      }

      rfaCircle = (CRfaCircle)currentCurveLoop[0];
      // The reference copy of the circle provides a center point reference that dimensions can
      // attach to.
      rfaCurveCa = m_familyDoc.FamilyCreate.NewModelCurve(rfaCircle.rfaCurve, rfaSketch.rfaSketch.SketchPlane);
      rfaCurveCa.ChangeToReferenceLine();
      circleArcL = rfaCurveCa.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);
      if (circleArcL != null)
      {
        circleArcL.Set(0);
      }
      geomCA = (ModelArc)rfaCurveCa;
      circleArc = (Autodesk.Revit.DB.Arc)geomCA.GeometryCurve;

      addAligmentToPoint(vW_Profile, rfaCircle.center, geomCA.CenterPointReference);

      profLines = new List<Autodesk.Revit.DB.ModelCurve>();
      // Only straight sides are dimensioned; the cyclic first entry is skipped.
      foreach (CRfaCurve rfaCurveCI01 in currentCurveLoop)
      {
        if (!rfaCurveCI01.isCyclic)
        {
          rfaCurveCa = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurveCI01, rfaSketch.profile);
          references1 = new ReferenceArray();
          references1.Append(geomCA.CenterPointReference);
          references1.Append(rfaCurveCa.GeometryCurve.Reference);
          referenceArray47 = new ReferenceArray();
          referenceArray47.Append(geomCA.CenterPointReference);
          referenceArray47.Append(rfaCurveCa.GeometryCurve.GetEndPointReference(0));

          // Without a helper parameter, both dimensions are placed unlabeled.
          if (refRadiusParam == null)
          {
            addDimRefToRef2(vW_Profile, references1, circleArc.Center, rfaCurveCa.GeometryCurve.Evaluate(0.5, true), false);                
            addDimRefToRef2(vW_Profile, referenceArray47, circleArc.Center, rfaCurveCa.GeometryCurve.Evaluate(0.0, true), false);
          }
          else
          {
            addDimRefToRef2(vW_Profile, references1, circleArc.Center, rfaCurveCa.GeometryCurve.Evaluate(0.5, true), refRadiusParam, false);
            addDimRefToRef2(vW_Profile, referenceArray47, circleArc.Center, rfaCurveCa.GeometryCurve.Evaluate(0.0, true), polygonRadParam, false);
          }
        }
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Constrains a regular polygon loop (a CRfaCircle first, then the straight sides) through
    /// reference lines instead of a reference circle. For each side direction it builds one
    /// reference line that starts at the circle center and runs parallel to that side. A linear
    /// dimension between that line and the side then measures the center-to-side distance and is
    /// labeled with the CenSd_ parameter. Neighbouring reference lines are finally tied by locked
    /// angular dimensions.
    /// </summary>
    public void addConstrainsToPolygonProfile2(Autodesk.Revit.DB.View vW_Profile, CRfaSketch rfaSketch, List<CRfaCurve> currentCurveLoop,
      FamilyParameter polygonRadParam, bool isDimByDiameter)
    {
      ModelCurve rfaCurveCa, modelCurveRef;
      List<ModelCurve> profLines;
      FamilyParameter refRadiusParam;
      CRfaCircle rfaCircle;
      int index;
      ReferenceArray references1;
      ModelCurve modelCurve0, modelCurve1;
      Line refCurve0, sktCurve0;
      int crvLstRef, crvLstSketch;
      String refRadiusName;
      Parameter check;
      Line rfaLineCurve0, rfaLineCurve1, rfaLineCurveRef, rfaLineCurveSkt;
      ModelCurve rfaCurveCi, rfaCurveCa01;
      CRfaCurve rfaCurveCI01;
      String radiusFormula;
      double rotation;
      ModelLine ml, ml01;
      Exception exr;      
      rfaLineCurveRef = null;
      rfaLineCurveSkt = null;
      refRadiusName = null;
      refRadiusParam = null;
      rfaCurveCa = null;
      profLines = null;
      rfaCircle = null;
      radiusFormula = null;
      rfaCurveCi = null;
      rfaCurveCI01 = null;
      rfaLineCurveRef = null;
      rfaLineCurveSkt = null;
      rfaCurveCa = null;
      rfaCurveCa01 = null;
      modelCurveRef = null;
      references1 = null;
      modelCurve0 = null;
      rfaLineCurve0 = null;
      exr = null;
      check = null;
      modelCurve1 = null;
      references1 = null;
      ml = null;
      ml01 = null;
      sktCurve0 = null;
      refCurve0 = null;
      // One segment is referenlce line, skip it.
      crvLstRef = currentCurveLoop.Count - 1;

      refRadiusName = null;
      refRadiusParam = null;
      if (polygonRadParam != null)
      {
        // Same helper parameter and formula as addConstrainsToPolygonProfile: for a square (5
        // curves) the name ends in _4 and the formula is '<radius>*Cos(45)'.
        refRadiusName = "CenSd_" + polygonRadParam.Definition.Name + "_" + Convert.ToString(crvLstRef);
        refRadiusParam = m_familyDoc.FamilyManager.get_Parameter(refRadiusName);
        if (refRadiusParam == null)
        {          
          refRadiusParam = Welvidor.RevitAPI.Unit.ForgeSupport.ForgeCalls.FamilyManager_AddParameter(m_familyDoc.FamilyManager, refRadiusName,
                     Welvidor.RevitAPI.Unit.ForgeSupport.FBuiltInParameterGroup.GetId("PG_GEOMETRY"),
                     Welvidor.RevitAPI.Unit.ForgeSupport.FParameterType.GetId("Length"), isSubModel);
        }

        rotation = 360.0 / crvLstRef;
        radiusFormula = polygonRadParam.Definition.Name + "*" + "Cos(" + Convert.ToString(rotation / 2, CultureInfo.InvariantCulture) + ")";
        if (isDimByDiameter)
        {
          radiusFormula = "0.5" + "*" + polygonRadParam.Definition.Name + "*" + "Cos(" + Convert.ToString(rotation / 2, CultureInfo.InvariantCulture) + ")";
        }
        m_familyDoc.FamilyManager.SetFormula(refRadiusParam, radiusFormula);
      }

      rfaCircle = (CRfaCircle)currentCurveLoop[0];
      profLines = new List<Autodesk.Revit.DB.ModelCurve>();
      // Entry 0 is the circle, so the sides are currentCurveLoop[1] through
      // currentCurveLoop[crvLstRef].
      for (index = 0; index < crvLstRef; index++)
      {
        rfaCurveCI01 = currentCurveLoop[index + 1];        
        rfaLineCurve0 = (Line)rfaCurveCI01.rfaCurve;
        modelCurve0 = null;
        // Looks for an existing reference line parallel or anti-parallel to this side. On a
        // hexagon, sides 1 and 4 are opposite and share one line, so only three reference lines
        // are made.
        foreach (ModelCurve modlCurve in profLines)
        {
          rfaLineCurve1 = (Line)modlCurve.GeometryCurve;
          if (rfaLineCurve1.Direction.IsAlmostEqualTo(rfaLineCurve0.Direction, 1e-6)
              || rfaLineCurve1.Direction.IsAlmostEqualTo(rfaLineCurve0.Direction.Negate(), 1e-6))
          {
            modelCurve0 = modlCurve;
          }
        }
        if (modelCurve0 == null)
        {
          //modelCurve0 is just the references for dims,hence keeping the Line starts from 
          //center of the circle; to avoid duplicate entries to the List.
          rfaLineCurveRef = Line.CreateBound(rfaCircle.center.rfaPoint, rfaCircle.center.rfaPoint.Add(rfaLineCurve0.Direction.Multiply(rfaLineCurve0.Length * 0.5)));
          rfaCurveCa = null;
          try
          {
            rfaCurveCa = m_familyDoc.FamilyCreate.NewModelCurve(rfaLineCurveRef, rfaSketch.rfaSketch.SketchPlane);
          }
          catch (Exception ex)
          {
            // A failure to create a reference line ends the whole method, so no angular dimensions
            // are added.
            exr = ex;
            StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToPolygonProfile2, exception: " + exr.Message);    
            GC.KeepAlive(this);
            return;
          }
          if (rfaCurveCa == null)
          {
            StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToPolygonProfile2, Failed to create reference line: ");
            GC.KeepAlive(this);
            return;
          }

          rfaCurveCa.ChangeToReferenceLine();
          check = rfaCurveCa.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);
          if (check != null)
          {
            check.Set(0);
          }
          // The reference line's start is aligned to the planes that dimension the circle center,
          // which pins it at the center.
          addAligmentToPoint(vW_Profile, rfaCircle.center, rfaCurveCa.GeometryCurve.GetEndPointReference(0));
          profLines.Add(rfaCurveCa);
          //modelCurve0 is just the references for dims,hence keeping the Line starts from 
          //center of the circle; to avoid duplicate entries to the List.
          modelCurve0 = rfaCurveCa;
        }
              
        // The matching sketch side. If none is found the method returns, and the reference lines
        // and dimensions made so far remain.
        rfaCurveCa01 = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurveCI01, rfaSketch.profile);
        if (rfaCurveCa01 == null)
        {
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToPolygonProfile2, Not found mattched sketch curve  ");
          GC.KeepAlive(this);
          return;
        }          

        // Both references are parallel lines, so the dimension measures the perpendicular distance
        // from the center to the side.
        references1 = new ReferenceArray();
        references1.Append(modelCurve0.GeometryCurve.Reference);
        references1.Append(rfaCurveCa01.GeometryCurve.Reference);

        if (refRadiusParam == null)
        {
          addDimRefToRef2(vW_Profile, references1, rfaCircle.center.rfaPoint, rfaCurveCa01.GeometryCurve.Evaluate(0.5, true), false);
        }
        else
        {
          addDimRefToRef2(vW_Profile, references1, rfaCircle.center.rfaPoint, rfaCurveCa01.GeometryCurve.Evaluate(0.5, true), refRadiusParam, false);
        }
      }

      // Adds angular dimensions between neighbouring reference lines, wrapping from the last line
      // back to the first; crvLstRef is reused as the next index. With three lines this gives the
      // pairs 0-1, 1-2 and 2-0. All the lines start at the center, so addNewAngularDimension takes
      // its shared-start branch.
      for (crvLstSketch = 0; crvLstSketch < profLines.Count; crvLstSketch++)
      {
        crvLstRef = crvLstSketch + 1;
        if (crvLstRef == profLines.Count)
        {
          crvLstRef = 0;
        }
        ml = (ModelLine)profLines[crvLstSketch];
        ml01 = (ModelLine)profLines[crvLstRef];
        addNewAngularDimension(vW_Profile, ml, ml01, true);
      }
    }

    /// <summary>
    /// Constrains a loop made of a circle plus four sides. A reference copy of the circle marks the
    /// center. For each pair of opposite sides, an equal-segment dimension through the center keeps
    /// the shape centered, and a second dimension labeled with width or length sets the distance
    /// between the two sides.
    /// </summary>
    public void addConstrainsToRectProfile(Autodesk.Revit.DB.View vW_Profile, CRfaSketch rfaSketch,
       List<CRfaCurve> currentCurveLoop, FamilyParameter lengthParam, FamilyParameter widthParam)
    {
      ModelArc rfaCurveCA;
      ReferenceArray dimRefArray;
      Line dimensionLine;
      List<Autodesk.Revit.DB.ModelCurve> profLines;
      Dimension ParamDim;
      ModelCurve rfaCurveCA1;
      CRfaCurve rfaCurveCI;
      Parameter rfaCurveCAL;
      CRfaCircle rfaCircle = null;
      rfaCurveCA = null;
      rfaCurveCAL = null;
      rfaCurveCA1 = null;
      profLines = null;
      rfaCurveCI = null;      
      Autodesk.Revit.DB.ModelCurve modelCurve0 = null;
      dimRefArray = null;
      dimensionLine = null;
      DimensionType dimensionType;
      ParamDim = null;
      Exception exRet = null;
      try
      {
        rfaCircle = (CRfaCircle)currentCurveLoop[0];
        // The cast requires the first curve to produce a model arc; any other curve throws and is
        // traced in the catch.
        rfaCurveCA = (ModelArc)m_familyDoc.FamilyCreate.NewModelCurve(rfaCircle.rfaCurve, rfaSketch.rfaSketch.SketchPlane);
        rfaCurveCA.ChangeToReferenceLine();
        rfaCurveCAL = rfaCurveCA.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);
        if (rfaCurveCAL != null)
        {
          rfaCurveCAL.Set(0);
        }
        addAligmentToPoint(vW_Profile, rfaCircle.center, rfaCurveCA.CenterPointReference);

        profLines = new List<Autodesk.Revit.DB.ModelCurve>();
        // Sides are collected in loop order, so profLines[0] with [2] and [1] with [3] are treated
        // as the opposite pairs.
        foreach (CRfaCurve rfaCurveCI01 in currentCurveLoop)
        {
          if (!rfaCurveCI01.isCyclic)
          {
            modelCurve0 = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurveCI01, rfaSketch.profile);
            profLines.Add(modelCurve0);            
          }
        }
        // Nothing is dimensioned unless exactly four straight sides were found.
        if(profLines.Count == 4 && rfaCurveCA != null)
        {
         for (short sm = 0; sm < 2; sm++)
         {
            // Three references (side, center, opposite side) make a two-segment dimension, and
            // AreSegmentsEqual keeps the center midway between the sides.
            dimRefArray = new ReferenceArray();
            dimRefArray.Append(profLines[sm].GeometryCurve.Reference);
            dimRefArray.Append(rfaCurveCA.CenterPointReference);
            dimRefArray.Append(profLines[sm + 2].GeometryCurve.Reference);
            // The dimension line joins the midpoints of the two opposite sides.
            dimensionLine = Autodesk.Revit.DB.Line.CreateBound(profLines[sm].GeometryCurve.Evaluate(0.5, true), profLines[sm + 2].GeometryCurve.Evaluate(0.5, true));
            dimensionType = CElementIter.findDimensionType(m_familyDoc, DimensionStyleType.Linear);
            ParamDim = null;
            if (dimensionType != null)
            {
              ParamDim = m_familyDoc.FamilyCreate.NewLinearDimension(vW_Profile, dimensionLine, dimRefArray, dimensionType);
            }
            if (ParamDim != null)
              ParamDim.AreSegmentsEqual = true;

            // The same array is refilled for a plain side-to-side dimension along the same line.
            dimRefArray.Clear();
            dimRefArray.Append(profLines[sm].GeometryCurve.Reference);
            dimRefArray.Append(profLines[sm + 2].GeometryCurve.Reference);

            if (sm == 0)
            {
              if (widthParam == null)
              {
                addDimRefToRef2(vW_Profile, dimRefArray, dimensionLine.GetEndPoint(0), dimensionLine.GetEndPoint(1), false);
              }
              else
              {
                addDimRefToRef2(vW_Profile, dimRefArray, dimensionLine.GetEndPoint(0), dimensionLine.GetEndPoint(1), widthParam, false);
              }

            }
            else
            {
              if (lengthParam == null)
              {
                addDimRefToRef2(vW_Profile, dimRefArray, dimensionLine.GetEndPoint(0), dimensionLine.GetEndPoint(1), false);
              }
              else
              {
                addDimRefToRef2(vW_Profile, dimRefArray, dimensionLine.GetEndPoint(0), dimensionLine.GetEndPoint(1), lengthParam, false);
              }
            }
          }
        }
        
      }
      catch (Exception ex)
      {
        exRet = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToRectProfile, exception: " + exRet.Message);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Applies the line constraints to a revolve axis only when an axis end point has dimensions or
    /// the axis has a reference plane id. Its view is found from the sketch normal rather than from
    /// the sketch plane.
    /// </summary>
    public void addConstrainsToRevolveAxis(CRfaSketch rfaSketch, Autodesk.Revit.DB.ModelCurve axis, CRfaCurve rfaCvAxis)
    {
      Autodesk.Revit.DB.View vW_Profile = null;
      Exception exRet = null;
      try
      {
        vW_Profile = m_rfaViews.getView(rfaSketch.normal);

        if ((rfaCvAxis.getEndPoint(0).rfaDimensions.Count > 0 || rfaCvAxis.getEndPoint(1).rfaDimensions.Count > 0)
            || rfaCvAxis.getReferenceId() != 0)
        {
          this.addConstrainsToProfileCurves_Lines(axis, rfaCvAxis, vW_Profile, rfaSketch.isRotatable);
        }
      }
      catch (Exception ex)
      {
        exRet = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToRevolveAxis, exception: " + exRet.Message);
      }
      GC.KeepAlive(this);
    }

    /**
    * Add constraints to Line type profile Model lines.
    * 
    * @param sktCv Profile Curve to add constrains to
    * @param rfaCv Polygon type profile curve 
    * @param vW_Profile The view object the profile curve is associated with. this is
    *            the view where the constrains will be added
    * @param isCAProfile if the profile is a circle
    */
    public void addConstrainsToProfileCurves_Lines(Autodesk.Revit.DB.ModelCurve sktCv, CRfaCurve rfaCv, Autodesk.Revit.DB.View vW_Profile, bool isCAProfile)
    {
      Autodesk.Revit.DB.ReferencePlane rfaRefPlane = null;
      String referenceId = null;
      Exception exr = null;
      Dimension geomDimention = null;         
      Exception exception2;
      Exception exception3;
      Exception exception4;
      try
      {
        // For rotatable profiles only the end-points-on-CA helper runs, and the plane and
        // end-point alignments below are skipped.
        if (isCAProfile)
        {
          addDimToLinesEndPointsOnCA(vW_Profile, sktCv, rfaCv);
        }
        else
        {
          // A positive reference id names a reference plane that the whole line should lie on.
          if (rfaCv.getReferenceId() > 0)
          {
            try
            {
              referenceId = Convert.ToString(rfaCv.getReferenceId());

              rfaRefPlane = CQmdToRfaUtils.getRefPlane(referenceId, m_familyDoc);
              // Alignment is tried only when the start, end and midpoint all lie within 0.001 of
              // the plane. Otherwise the method returns at once, so the end-point alignments at
              // the bottom are skipped too.
              if (!(CQmdToRfaUtils.distanceToPlane(rfaRefPlane.GetPlane(), rfaRefPlane.GetPlane().Origin,
                  sktCv.GeometryCurve.GetEndPoint(0)) < 0.001
                  && CQmdToRfaUtils.distanceToPlane(rfaRefPlane.GetPlane(), rfaRefPlane.GetPlane().Origin,
                    sktCv.GeometryCurve.GetEndPoint(1)) < 0.001
                  && CQmdToRfaUtils.distanceToPlane(rfaRefPlane.GetPlane(), rfaRefPlane.GetPlane().Origin,
                      sktCv.GeometryCurve.Evaluate(0.5, false)) < 0.001))
              {
                return;
              }
              try
              {
                // A failed alignment is traced, and the end-point alignments below still run.
                geomDimention = m_familyDoc.FamilyCreate.NewAlignment(vW_Profile, rfaRefPlane.GetReference(), sktCv.GeometryCurve.Reference);
              }
              catch (Exception ex)
              {
                exception2 = ex;
                StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToProfileCurves_Lines NewAlignment(), exception(1): " + exception2.Message);
              }
            }
            catch (Exception ex2)
            {
              exception3 = ex2;
              StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToProfileCurves_Lines, exception(1): " + exception3.Message);
            }
          }
          // Each end point is aligned to the planes that dimension it, leaving out the line's own
          // reference plane.
          this.addAligmentToEndPoints(vW_Profile, sktCv.GeometryCurve, rfaCv);
        }//else          
      }
      catch (Exception ex3)
      {
        exception4 = ex3;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToProfileCurves_Lines, exception(2): " + exception4.Message);
      }
      GC.KeepAlive(this);
    }

    /**
    * Add constraints to Arc type profile Cuirves.
    * 
    * @param sktCv  Profile Curve to add constrains to
    * @param rfaCv  Polygon type profile curve 
    * @param vW_Profile The view object the profile curve is associated with. this is
    *            the view where the constrains will be added
    * @param isCAProfile if the profile is a circle
    */
    public void addConstrainsToProfileCurves_Arcs(Autodesk.Revit.DB.ModelCurve sktCv, CRfaCurve rfaCv,
      Autodesk.Revit.DB.View vW_Profile, bool isCAProfile, bool isCircle, int profileId)
    {
      CRfaArc rfaArc;
      Exception exr;      
      rfaArc = null;
      exr = null;
      try
      {
        // The curve must be a CRfaArc. cuveType 2 adds an arc-height dimension, 1 adds a labeled
        // radial dimension, and any other value adds nothing.
        rfaArc = (CRfaArc)rfaCv;
        if (rfaArc.pointOnArc.cuveType == 2)
        {
          this.addDimByArcHeight(vW_Profile, sktCv, rfaArc, isCAProfile);
        }
        else if (rfaArc.pointOnArc.cuveType == 1)
        {
          addDimByRadiusArc(vW_Profile, sktCv, rfaArc);
        }
      }
      catch (Exception ex)
      {
        exr = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToProfileCurves_Arcs, exception: " + exr.Message);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Aligns a blend's top face to the reference plane linked to the solid sd. The native Module1
    /// calls (hpl, hro, hrx, hoy) map the solid to a plane id, and the plane's origin and normal
    /// select the planar face. The alignment is placed in a view that cuts perpendicular to the
    /// plane, and failures in either step are only traced.
    /// </summary>
    public unsafe void addConstrainsToBlendTopFace(Blend blend, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd)
    {
      Autodesk.Revit.DB.ReferencePlane rfaRefPlane = null;
      String refPlaneId;
      PlanarFace topFacePlanar;
      Autodesk.Revit.DB.View viewProjectedTo;
      Autodesk.Revit.DB.Dimension geomDimention = null;
      Exception exr = null;
      Exception exception2;
      Exception exception3;
      int res, RefPlnId;
      viewProjectedTo = null;
      topFacePlanar = null;
      try
      {
        RefPlnId = Module1.hpl(sd);
        res = Module1.hro(RefPlnId, 1);
        viewProjectedTo = null;
        res = Module1.hrx(qmdRfaMdl, res);
        refPlaneId = Convert.ToString(Module1.hoy(res));
        rfaRefPlane = CQmdToRfaUtils.getRefPlane(refPlaneId, m_familyDoc);
        topFacePlanar = CQmdToRfaUtils.planarFaceFromSolid(blend, rfaRefPlane.GetPlane().Origin, rfaRefPlane.Normal);
        try
        {
          if (rfaRefPlane != null)
          {
            viewProjectedTo = m_rfaViews.getPerpendicularCutPlaneView(rfaRefPlane);
            geomDimention = m_familyDoc.FamilyCreate.NewAlignment(viewProjectedTo,
                    rfaRefPlane.GetReference(), topFacePlanar.Reference);
          }
        }
        catch (Exception ex)
        {
          exception2 = ex;
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToBlendTopFace NewAlignment(), exception: " + exception2.Message);
        }
      }
      catch (Exception ex2)
      {
        exception3 = ex2;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToBlendTopFace, exception: " + exception3.Message);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Aligns an end point to every reference plane that dimensions it, except the plane whose id
    /// equals curveRefId, which addConstrainsToProfileCurves_Lines aligns the whole curve to.
    /// Example: a point dimensioned to planes 3 and 7 on a curve with reference id 3 gets one
    /// alignment, to plane 7.
    /// </summary>
    public void addAligmentToPoint(Autodesk.Revit.DB.View vW_Profile, CRfaProfilePoint pointToLock, Autodesk.Revit.DB.Reference endPointRef,
            int curveRefId)
    {
      CRfaReference rfaRef = null;
      Exception exr = null;
      try
      {
        foreach (CRfaReference rfaRef0 in pointToLock.rfaDimensions)
        {
          rfaRef = rfaRef0;
          if (curveRefId != rfaRef.referenceId)
          {
            Autodesk.Revit.DB.ReferencePlane rfaRefPlane = m_rfaRefPlanes.getRefrencePlane(Convert.ToString(rfaRef.referenceId));
            addAligment(vW_Profile, rfaRefPlane.GetReference(), endPointRef);
          }
        }
      }
      catch (Exception ex)
      {
        // An exception on one plane skips the remaining planes of this point.
        exr = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addAligmentToPoint, exception: " + exr.Message);
      }
      GC.KeepAlive(this);
    }

    /**
    * <pre>
    * Sketches : Locking Dimension to a Reference Plane.
    * </pre>
    **/
    public void addAligmentToPoint(Autodesk.Revit.DB.View vW_Profile, CRfaProfilePoint pointToLock, Autodesk.Revit.DB.Reference endPointRef, XYZ curvePlaneNormal)
    {
      Autodesk.Revit.DB.ReferencePlane rfaRefPlane = null;
      Exception exr = null;
      CRfaReference rfaRef = null;
      double curveRefAngle;
      rfaRefPlane = null;
      exr = null;

      try
      {
        foreach (CRfaReference rfaRef0 in pointToLock.rfaDimensions)
        {
          rfaRef = rfaRef0;          

          rfaRefPlane = m_rfaRefPlanes.getRefrencePlane(Convert.ToString(rfaRef.referenceId));
          // Only planes at 90 degrees to the curve plane, within 0.01 degree, are used. Example:
          // for a circle whose normal is Z, a plane with normal X gives 90 and is aligned, while a
          // plane with normal Z gives 0 and is skipped.
          curveRefAngle = curvePlaneNormal.AngleTo(rfaRefPlane.Normal) * 180 / Math.PI;
          if (Math.Abs(curveRefAngle -  90) > 0.01)
          {
            continue;
          }

          addAligment(vW_Profile, rfaRefPlane.GetReference(), endPointRef);  
        }
      }
      catch (Exception ex)
      {
        exr = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addAligmentToPoint, exception: " + exr.Message);
      }
      GC.KeepAlive(this);
    }


    /**
    * <pre>
    * Sketches : Locking Dimension to a Reference Plane.
    * </pre>
    **/
    public void addAligmentToPoint(Autodesk.Revit.DB.View vW_Profile, CRfaProfilePoint pointToLock, Autodesk.Revit.DB.Reference endPointRef)
    {
      Autodesk.Revit.DB.ReferencePlane rfaRefPlane;
      Exception exr = null;
      CRfaReference rfaRef = null;
      rfaRefPlane = null;
      exr = null;
      try
      {
        foreach (CRfaReference rfaRef0 in pointToLock.rfaDimensions)
        {
          rfaRef = rfaRef0;
          // No angle filter here: every plane that dimensions the point is aligned. The polygon
          // and rectangle builders use this overload for their centers.
          rfaRefPlane = m_rfaRefPlanes.getRefrencePlane(Convert.ToString(rfaRef.referenceId));
          addAligment(vW_Profile, rfaRefPlane.GetReference(), endPointRef);
        }
      }
      catch (Exception ex)
      {
        exr = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addAligmentToPoint, exception: " + exr.Message);
      }
      GC.KeepAlive(this);
    }

    /**
    * Adds a radial dimension to an arc and labels it with the arc's parameter.
    * 
    * @param vW_Profile
    * The view object the modelArc is associated with. this is the view where the dimensions will be finalized.
    * @param rfaArc
    *            data object of type CRfaArc
    * 
    * @param modelArc
    *            ModelCurve referring to the Revit model curve
    */
    public bool addDimByRadiusArc(Autodesk.Revit.DB.View vW_Profile, Autodesk.Revit.DB.ModelCurve modelArc, CRfaArc rfaArc)
    {
      Dimension radialDimension;
      FamilyParameter rparam;
      ModelArc mArc = null;
      DimensionType dimensionType;
      Exception exception2;
      rparam = null;
      dimensionType = null;
      radialDimension = null;
      exception2 = null;
      mArc = (ModelArc)modelArc;
      Autodesk.Revit.DB.Reference centerRef = mArc.CenterPointReference;
      rparam = null;
      // The label parameter is looked up before the try; a missing or empty name leaves the
      // dimension unlabeled.
      if(!string.IsNullOrEmpty(rfaArc.pointOnArc.variableName))
      {
        rparam = m_familyDoc.FamilyManager.get_Parameter(rfaArc.pointOnArc.variableName);
      }
      
      try
      {
        dimensionType = CElementIter.findDimensionType(m_familyDoc, DimensionStyleType.Radial);
        radialDimension = null;
        if (dimensionType != null)
        {
          // The dimension is attached at the arc's midpoint, normalized parameter 0.5.
          radialDimension = m_familyDoc.FamilyCreate.NewRadialDimension(vW_Profile, mArc.GeometryCurve.Reference, mArc.GeometryCurve.Evaluate(0.5, true), dimensionType);
        }
        if (radialDimension != null)
        {
          if (rparam != null)
          {
            radialDimension.FamilyLabel = rparam;
          }
        }
        // Returns true once the try completes, even when no radial dimension type exists and
        // nothing was created.
        GC.KeepAlive(this);
        return true;
      }
      catch (Exception ex)
      {
        exception2 = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addDimByRadiusArc, exception: " + exception2.Message);
        GC.KeepAlive(this);
        return false;
      }
    }

    /**
    * Adds a radial dimension to a circle and labels it with the circle's parameter.
    * 
    * @param vW_Profile
    * The view object the circle is associated with. this is the view where the dimensions will be finalized.
    * @param circle
    *            ModelCurve referring to the Revit model circle
    * 
    * @param rfaArc
    *            data object of type CRfaCircle
    **/
    public bool addDimByRadius(Autodesk.Revit.DB.View vW_Profile, Autodesk.Revit.DB.ModelCurve circle, CRfaCircle rfaArc)
    {
      Dimension radialDimension;
      DimensionType dimensionType;
      ModelArc mArc = null;
      Exception exception2;
      FamilyParameter rparam = null; 
      radialDimension = null;
      exception2 = null;
      // A null circle returns false without a trace, and a null variable name is traced and also
      // returns false.
      if(circle == null)
      {
        return false;
      }
      mArc = (ModelArc)circle;
      if (rfaArc.center.variableName != null)
      {
        rparam = m_familyDoc.FamilyManager.get_Parameter(rfaArc.center.variableName);
        try
        {
          dimensionType = CElementIter.findDimensionType(m_familyDoc, DimensionStyleType.Radial);
          radialDimension = null;
          if (dimensionType != null)
          {
            radialDimension = m_familyDoc.FamilyCreate.NewRadialDimension(vW_Profile, mArc.GeometryCurve.Reference, mArc.GeometryCurve.Evaluate(0.5, true),dimensionType);
          }
          if (radialDimension != null)
            radialDimension.FamilyLabel = rparam;
          GC.KeepAlive(this);
          return true;
        }
        catch (Exception ex)
        {
          exception2 = ex;
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addDimByRadius, exception: " + exception2.Message);
          GC.KeepAlive(this);
          return false;
        }
      }
      else
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addDimByRadius failed");
        GC.KeepAlive(this);
        return false;
      }
    }

    /// <summary>
    /// Same flow as addDimByRadius, but it makes a diameter dimension and looks up no dimension
    /// type, so the family's default is used.
    /// </summary>
    public bool addDimByDiameter(Autodesk.Revit.DB.View vW_Profile, Autodesk.Revit.DB.ModelCurve circle, CRfaCircle rfaArc)
    {
      Dimension diameterDimension;
      ModelArc mArc = null;
      Exception exception2;
      FamilyParameter rparam = null;
      diameterDimension = null;
      exception2 = null;
      if (circle == null)
      {
        return false;
      }
      mArc = (ModelArc)circle;
      if (rfaArc.center.variableName != null)
      {
        rparam = m_familyDoc.FamilyManager.get_Parameter(rfaArc.center.variableName);
        try
        {
          diameterDimension = null;
          diameterDimension = m_familyDoc.FamilyCreate.NewDiameterDimension(vW_Profile, mArc.GeometryCurve.Reference, mArc.GeometryCurve.Evaluate(0.5, true));
          if (diameterDimension != null)
          diameterDimension.FamilyLabel = rparam;
          GC.KeepAlive(this);
          return true;
        }
        catch (Exception ex)
        {
          exception2 = ex;
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addDimByDiameter, exception: " + exception2.Message);
          GC.KeepAlive(this);
          return false;
        }
      }
      else
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addDimByDiameter failed");
        GC.KeepAlive(this);
        return false;
      }
    }

    /**
    * <pre>
    * Sketches : Retain Profile Shape.
    * </pre>
    * 
    * @param vW_Profile
    *            The view object the modelArc is associated with. this is the view where the dimensions will be
    *            finalized.
    * @param rfaArc
    *            data object of type CRfaArc
    * 
    * @param modelArc
    *            ModelCurve referring to the Revit model curve
    * 
    */
    public bool addDimByArcHeight(Autodesk.Revit.DB.View vW_Profile, Autodesk.Revit.DB.ModelCurve modelArc, CRfaArc rfaArc, bool isCAProfile)
    {
      ModelCurve rfaCurveCI1;
      ReferenceArray References;      
      Autodesk.Revit.DB.Arc rfaCAInput;
      FamilyParameter fparam;
      Parameter mCurveLength;
      CRfaLine rfaLine = null;
      rfaCurveCI1 = null;
      mCurveLength = null;
      fparam = null;
      References = null;
      rfaCAInput = null;      
      // A reference line along the chord between the arc's end points is created in the arc's
      // sketch plane and constrained like any profile line.
      rfaLine = new CRfaLine(rfaArc.getEndPoint(0), rfaArc.getEndPoint(1));
      rfaCurveCI1 = m_familyDoc.FamilyCreate.NewModelCurve(rfaLine.rfaCurve, ((ModelArc)modelArc).SketchPlane);
      rfaCurveCI1.ChangeToReferenceLine();
      mCurveLength = rfaCurveCI1.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);
      if (mCurveLength != null)
      {
        mCurveLength.Set(0);
      }
      this.addConstrainsToProfileCurves_Lines(rfaCurveCI1, rfaLine, vW_Profile, isCAProfile);

      // Without a parameter the chord stays constrained but gets no height dimension; the method
      // still returns true.
      if(string.IsNullOrEmpty(rfaArc.pointOnArc.variableName))
      {
        GC.KeepAlive(this);
        return true;
      }
      fparam = m_familyDoc.FamilyManager.get_Parameter(rfaArc.pointOnArc.variableName);
      if(fparam == null)
      {
        GC.KeepAlive(this);
        return true;
      }
      
      // Dimensioning from the chord to the arc ties their separation to the parameter. This method
      // has no try, so its exceptions go to addConstrainsToProfileCurves_Arcs, which traces them.
      References = new ReferenceArray();
      References.Append(rfaCurveCI1.GeometryCurve.Reference);
      References.Append(((ModelArc)modelArc).GeometryCurve.Reference);
      rfaCAInput = (Autodesk.Revit.DB.Arc)((ModelArc)modelArc).GeometryCurve;
      addDimRefToRef2(vW_Profile, References, rfaCurveCI1.GeometryCurve.Evaluate(0.5,true), rfaCAInput.Evaluate(0.5, true),fparam,false);

      GC.KeepAlive(this);
      return true;
    }

    /// <summary>
    /// Aligns both end points and passes the curve's reference id so its own plane is left out;
    /// always returns true.
    /// </summary>
    public bool addAligmentToEndPoints(Autodesk.Revit.DB.View vW_Profile, Curve cuve, CRfaCurve rfaCurve)
    {
      addAligmentToPoint(vW_Profile, rfaCurve.getEndPoint(0), cuve.GetEndPointReference(0), rfaCurve.getReferenceId());
      addAligmentToPoint(vW_Profile, rfaCurve.getEndPoint(1), cuve.GetEndPointReference(1), rfaCurve.getReferenceId());

      GC.KeepAlive(this);
      return true;
    }

    /// <summary>
    /// Aligns a face to the reference plane whose id is the sketch's qmdSktPlnId, in a view cut
    /// perpendicular to that plane. A missing plane adds nothing.
    /// </summary>
    public void addConstrainsToFace(CRfaSketch rfaSketch, PlanarFace topFace)
    {
      Autodesk.Revit.DB.ReferencePlane rfaRefPlane = null;
      String referenceId;
      Autodesk.Revit.DB.View viewProjectedTo = null;
      Autodesk.Revit.DB.Dimension geomDimention = null;
      Exception exr = null;
      Exception exception2;
      Exception exception3;
      int rfaRefplnId;
      viewProjectedTo = null;      
      try
      {
        rfaRefplnId = rfaSketch.qmdSktPlnId;
        referenceId = Convert.ToString(rfaRefplnId);
        rfaRefPlane = CQmdToRfaUtils.getRefPlane(referenceId, m_familyDoc);
        
        try
        {
          if (rfaRefPlane != null)
          {
            viewProjectedTo = m_rfaViews.getPerpendicularCutPlaneView(rfaRefPlane);
            geomDimention = m_familyDoc.FamilyCreate.NewAlignment(viewProjectedTo,
                    rfaRefPlane.GetReference(), topFace.Reference);
          }
        }
        catch (Exception ex)
        {
          exception2 = ex;
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToFace, exception: NewAlignment()" + exception2.Message);
        }
      }
      catch (Exception ex2)
      {
        exception3 = ex2;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addConstrainsToFace, exception: " + exception3.Message);
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// For each bound curve, adds a short dimension between its start and the linked end point of
    /// neighbourP0, and another between its end and the linked end point of neighbourP1.
    /// neighbourP0Index and neighbourP1Index choose which end of the neighbour is used. Unbound
    /// curves such as full circles are skipped, and the method returns false only when an exception
    /// stops the walk.
    /// </summary>
    public bool lockVertices(Autodesk.Revit.DB.View vW_Profile, ref CRfaSketch rfaSketch)
    {
      CRfaCurve rfaCurveCA;
      ReferenceArray rarray, rf1, rf2;
      XYZ start, end, start2, end2;
      Reference rf10, rf01, rfOfOtherCur0, rfOfOtherCur1;
      ModelCurve modelCurve_0, modelCurve_1, modelCurve0, modelCurve1;
      Exception exr;      
      modelCurve1 = null;
      rfaCurveCA = null;
      modelCurve0 = null;
      modelCurve1 = null;
      rf10 = null; rf01 = null; rfOfOtherCur0 = null; rfOfOtherCur1 = null;
      start = null; end = null; start2 = null; end2 = null;
      rf1 = null; rf2 = null;
      rarray = null;
      modelCurve_0 = null;
      modelCurve_1 = null;
      exr = null;      
      try
      {
        List<CRfaCurve> rfaCurveCI0 = null;
        foreach (List<CRfaCurve> rfaCurveCI_lst in rfaSketch.curveLstList)
        {
          rfaCurveCI0 = rfaCurveCI_lst;      
          foreach (CRfaCurve rfaCurveCI in rfaCurveCI0)
          {
            rfaCurveCA = rfaCurveCI;
            if (!rfaCurveCA.rfaCurve.IsBound)
            {
              continue;
            }

            if (rfaCurveCA.neighbourP0 != null)
            {
              modelCurve_0 = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurveCA, rfaSketch.profile);
              modelCurve1 = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurveCA.neighbourP0, rfaSketch.profile);
              if (modelCurve_0 != null && modelCurve1 != null)
              {
                rfOfOtherCur0 = null;
                rf10 = null; rf01 = null;
                start = null; end = null;
                rfOfOtherCur0 = modelCurve_0.GeometryCurve.GetEndPointReference(0);
                rf10 = modelCurve1.GeometryCurve.GetEndPointReference(rfaCurveCA.neighbourP0Index);
                start = modelCurve_0.GeometryCurve.GetEndPoint(0);
                // The dimension line only needs a direction: 0.01 along the sketch plane's X axis
                // from the vertex. addDimRefToRef2 stretches it if that is shorter than ft(0.8).
                end = start.Add(vW_Profile.SketchPlane.GetPlane().XVec.Multiply(0.01));
                rarray = new ReferenceArray();
                rarray.Append(rfOfOtherCur0);
                rarray.Append(rf10);
                addDimRefToRef2(vW_Profile, rarray, start, end, false);
              }
            }
            if (rfaCurveCA.neighbourP1 != null)
            {
              modelCurve_1 = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurveCA, rfaSketch.profile);
              modelCurve0 = CQmdToRfaUtils.getRfaSketchCurve(m_familyDoc, rfaCurveCA.neighbourP1, rfaSketch.profile);
              if (modelCurve_1 != null && modelCurve0 != null)
              {
                rfOfOtherCur1 = null;
                rf2 = null;
                rf01 = null;
                rf2 = null;
                rfOfOtherCur1 = modelCurve_1.GeometryCurve.GetEndPointReference(1);
                rf01 = modelCurve0.GeometryCurve.GetEndPointReference(rfaCurveCA.neighbourP1Index);
                start2 = modelCurve_1.GeometryCurve.GetEndPoint(1);
                end2 = start2.Add(vW_Profile.SketchPlane.GetPlane().XVec.Multiply(0.01));
                rf2 = new ReferenceArray();
                rf2.Append(rfOfOtherCur1);
                rf2.Append(rf01);
                addDimRefToRef2(vW_Profile, rf2, start2, end2, false);
              }
            }
          }  
        }      
        return true;
      }//try
      catch (Exception ex)
      {
        exr = ex;
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::lockVertices, exception: " + exr.Message);
        return false;
      }
    }

    /// <summary>
    /// Adds an angular dimension between two non-parallel model lines that share a start point or
    /// an end point. The dimension arc is built from three points. When neither pair of ends
    /// coincides within 1e-5, the points stay null, Arc.Create throws, and the catch returns false.
    /// </summary>
    public bool addNewAngularDimension(Autodesk.Revit.DB.View vW_Profile, Autodesk.Revit.DB.ModelLine modelLine0, ModelLine modelLine1, bool isLock)
    {
      Line line0, line1;
      Arc angArc = null;
      XYZ arcStartPt, arcEndPt, arcMidPt, dirLine0End,dirL0En, dirLine1End, dirLine1Start, arcMiddlePoint;
      Exception exr;
      Dimension angularDim;
      XYZ dirLineMid;
      XYZ dirLineMi0 = null;
      dirLineMid = null;
      angularDim = null;
      exr = null;
      line1 = null;
      angArc = null;
      arcStartPt = null;
      arcEndPt = null;
      arcMidPt = null;
      dirLine0End = null;
      dirLine1End = null;
      dirLine1Start = null;
      arcMiddlePoint = null;
      if (vW_Profile == null)
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input view is null");
        GC.KeepAlive(this);
        return false;
      }
      if (modelLine0 == null)
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input modelCurve0 is null");
        GC.KeepAlive(this);
        return false;
      }
      if (modelLine1 == null)
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input modelCurve1 is null");
        GC.KeepAlive(this);
        return false;
      }

      line0 = (Line)modelLine0.GeometryCurve;
      line1 = (Line)modelLine1.GeometryCurve;
      // Parallel or anti-parallel lines have no angle to dimension and are rejected with a trace.
      if (line0.Direction.IsAlmostEqualTo(line1.Direction, 1e-06) || line0.Direction.IsAlmostEqualTo(line1.Direction.Negate(), 1e-06))
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input modelcurve's are parallel to each other");
        GC.KeepAlive(this);
        return false;
      }
      else
      {
        try
        {
          angArc = null;
          dirLine0End = null;
          arcStartPt = null;
          arcEndPt = null;
          dirL0En = null;
          dirLine1Start = modelLine0.GeometryCurve.GetEndPoint(0);
          dirLine1End = modelLine0.GeometryCurve.GetEndPoint(1);
          dirLine0End = modelLine1.GeometryCurve.GetEndPoint(0);
          dirL0En = modelLine1.GeometryCurve.GetEndPoint(1);
          if (dirLine1Start.DistanceTo(dirLine0End) < 1e-05)
          {
            arcStartPt = dirLine1End;
            arcEndPt = dirLine1Start.Add(dirL0En.Subtract(dirLine0End).Normalize().Multiply(modelLine0.GeometryCurve.Length * 0.5));
            dirLineMi0 = arcStartPt.Add(arcEndPt).Multiply(0.5);
            arcMiddlePoint = dirLine1Start.Add(dirLineMi0.Subtract(dirLine0End).Normalize().Multiply(modelLine0.GeometryCurve.Length * 0.5));
          }
          else if (dirLine1End.DistanceTo(dirL0En) < 1e-05)
          {
            // Shared end: the same construction, mirrored about the common end point.
            arcStartPt = dirLine1Start;
            arcEndPt = dirLine1End.Add(dirLine0End.Subtract(dirL0En).Normalize().Multiply(modelLine0.GeometryCurve.Length * 0.5));
            dirLineMid = arcStartPt.Add(arcEndPt).Multiply(0.5);
            arcMiddlePoint = dirLine1End.Add(dirLineMid.Subtract(dirL0En).Normalize().Multiply(modelLine0.GeometryCurve.Length * 0.5));
          }
          angArc = Autodesk.Revit.DB.Arc.Create(arcStartPt, arcEndPt, arcMiddlePoint);
          angularDim = m_familyDoc.FamilyCreate.NewAngularDimension(vW_Profile, angArc, modelLine0.GeometryCurve.Reference, modelLine1.GeometryCurve.Reference);
          // isLock fixes the angle; the polygon builder passes true.
          angularDim.IsLocked = isLock;
          return true;
        }
        catch (Exception ex)
        {
          exr = ex;
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension, exception: " + exr.Message);
          return false;
        }
      }
    }

    /// <summary>
    /// Adds an angular dimension between a reference plane and a model line that has one end on
    /// that plane. A line whose direction matches the plane's XVec or YVec, with either sign, is
    /// rejected as parallel.
    /// </summary>
    public bool addNewAngularDimension(Autodesk.Revit.DB.View vW_Profile, Autodesk.Revit.DB.ReferencePlane refPln0, ModelLine modelLine, bool isLock)
    {
      Line line0;
      Arc angArc = null;
      Exception exr;      
      XYZ arcStartPt, arcEndPt, arcMidPt, dirLine0End, dirLine0Start, projStart, projEnd;
      Dimension angularDim;
      XYZ arcMiddlePoint;
      XYZ dirMid = null;
      exr = null;
      angArc = null;
      arcMiddlePoint = null;
      arcStartPt = null;
      arcEndPt = null;
      arcMidPt = null;
      dirLine0End = null;
      dirLine0Start = null;
      projStart = null;
      projEnd = null;
      angularDim = null;
      if (vW_Profile == null)
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input view is null");
        GC.KeepAlive(this);
        return false;
      }
      if (refPln0 == null)
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input Reference Plane is null");
        GC.KeepAlive(this);
        return false;
      }
      if (modelLine == null)
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input modelCurve1 is null");
        GC.KeepAlive(this);
        return false;
      }

      line0 = (Line)modelLine.GeometryCurve;
      if (refPln0.GetPlane().XVec.IsAlmostEqualTo(line0.Direction, 1e-06) 
          || refPln0.GetPlane().YVec.IsAlmostEqualTo(line0.Direction, 1e-06)
           || refPln0.GetPlane().XVec.IsAlmostEqualTo(line0.Direction.Negate(), 1e-06)
           || refPln0.GetPlane().YVec.IsAlmostEqualTo(line0.Direction.Negate(), 1e-06))       
      {
        StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension: input modelcurve and refplane  parallel to each other");
        GC.KeepAlive(this);
        return false;
      }
      else
      {
        try
        {
          angArc = null;
          dirLine0Start = modelLine.GeometryCurve.GetEndPoint(0); dirLine0End = modelLine.GeometryCurve.GetEndPoint(1);
          // Projecting both ends onto the plane gives the line's trace on it. The end that lies on
          // the plane, within 1e-5, is the vertex, and the arc runs from the line's other end to a
          // point along the trace, built as in the line-to-line overload.
          projStart = CQmdToRfaUtils.projectToPlane(refPln0.GetPlane(), dirLine0Start);
          projEnd = CQmdToRfaUtils.projectToPlane(refPln0.GetPlane(), dirLine0End);
          if (dirLine0Start.DistanceTo(projStart) < 1e-05)
          {
            arcStartPt = dirLine0End;
            arcEndPt = dirLine0Start.Add(projEnd.Subtract(projStart).Normalize().Multiply(modelLine.GeometryCurve.Length * 0.5));
            dirMid = arcStartPt.Add(arcEndPt).Multiply(0.5);
            arcMiddlePoint = dirLine0Start.Add(dirMid.Subtract(projStart).Normalize().Multiply(modelLine.GeometryCurve.Length * 0.5));
          }
          else if (dirLine0End.DistanceTo(projEnd) < 1e-05)
          {
            arcStartPt = dirLine0Start;
            arcEndPt = dirLine0End.Add(projStart.Subtract(projEnd).Normalize().Multiply(modelLine.GeometryCurve.Length * 0.5));
            arcMidPt = arcStartPt.Add(arcEndPt).Multiply(0.5);
            arcMiddlePoint = dirLine0End.Add(arcMidPt.Subtract(projEnd).Normalize().Multiply(modelLine.GeometryCurve.Length * 0.5));
          }
          angArc = Autodesk.Revit.DB.Arc.Create(arcStartPt, arcEndPt, arcMiddlePoint);
          angularDim = m_familyDoc.FamilyCreate.NewAngularDimension(vW_Profile, angArc, refPln0.GetReference(), modelLine.GeometryCurve.Reference);
          angularDim.IsLocked = isLock;
          return true;
        }
        catch (Exception ex)
        {
          exr = ex;
          StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaConstraintsManager::addNewAngularDimension, exception: " + exr.Message);
          return false;
        }
      }
    }
  }
}
