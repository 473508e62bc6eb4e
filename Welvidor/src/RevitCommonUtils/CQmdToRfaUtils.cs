/*
 * Static helpers that turn a Qmd model's data into Revit family geometry and then find what was
 * built. They look up elements, reference planes, model lines and sketch curves in a document, and
 * convert millimetres to and from Revit's internal feet. They also project profile sketches onto
 * their sketch plane, build transforms and offset copies for profile curves, and walk the native
 * model tree through pointers. Each submodel is named by its id path joined with underscores:
 * getModel compares buildUniqueName output with the requested id, and getQmdSubModelId splits such
 * names on the last underscore. Apart from the caller's id list, which getModel grows and shrinks
 * while it searches, no state is kept between calls.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitAPI.Geometry;
using Welvidor.RevitAPI.Unit;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welvidor.RevitCommonUtils
{
   partial class CQmdToRfaUtils
   {
      // Return the elements corresponding to the category
      public static List<Element> getElements(Document document, BuiltInCategory category, Type type)
      {
         // Both filters narrow one collector, so only elements of the given class that are also in
         // the category are returned, copied into a new list.
         FilteredElementCollector collector = null;
         collector = new FilteredElementCollector(document);
         collector = collector.OfClass(type);
         collector = collector.OfCategory(category);
         var elements = collector.ToElements();
         List<Element> elementList;
         elementList = new List<Element>();
         foreach (var element in elements)
         {
            elementList.Add(element);
         }
         return elementList;
      }

      // Return the elements corresponding to the category
      public static List<Element> getElements(Document document, BuiltInCategory category)
      {
         ElementCategoryFilter catFilter = null;
         FilteredElementCollector collector = null;
         IList<Element> elements = null;
         List<Element> elementList = null;

         // Unlike the overload above, no class filter is applied, so both element types and
         // instances of the category reach the loop below.
         catFilter = new ElementCategoryFilter(category);
         collector = new FilteredElementCollector(document);
         collector.WherePasses(catFilter);
         elements = collector.ToElements();
         elementList = new List<Element>();
         foreach (var element in elements)
         {
            // Only elements that report a type are kept; element types themselves return
            // InvalidElementId from GetTypeId and are dropped, as is any other untyped element.
            if (element.GetTypeId() != ElementId.InvalidElementId)
            {
               elementList.Add(element);
            }
         }
         return elementList;
      }

      /// <summary>
      /// Scans every reference plane in the family document and returns the first whose Name equals
      /// refPlnName exactly (ordinal, case-sensitive). When none matches, an error is traced
      /// through StaticUtils and null is returned, so callers must check the result.
      /// </summary>
      public static ReferencePlane getRefPlane(string refPlnName, Document familyDoc)
      {
         ReferencePlane refPln = null;
         FilteredElementCollector collector = null;
         FilteredElementIterator fltrElemIt = null;
         Element elem = null;

         refPln = null;
         collector = null;
         collector = new FilteredElementCollector(familyDoc);
         collector.OfClass(typeof(ReferencePlane));
         fltrElemIt = collector.GetElementIterator();
         while (fltrElemIt.MoveNext())
         {
            elem = fltrElemIt.Current;
            // The cast holds because OfClass limited the collector to ReferencePlane.
            refPln = (ReferencePlane)elem;
            if (refPln.Name == refPlnName)
            {
               return refPln;
            }
         }
         StaticUtils.traceError(familyDoc.Application, "CQmdToRfaUtils::getRefPlane failed");
         return null;
      }

      /// <summary>
      /// Searches the instance's visible geometry for a straight line that runs along lineDirection
      /// and has one end at instanceOrigin, returning the first such line or null.
      /// </summary>
      public static Autodesk.Revit.DB.Line getVisibleModelLine(FamilyInstance familyInstance, XYZ lineDirection, XYZ instanceOrigin)
      {
         Autodesk.Revit.DB.Line line;
         Options options = null;
         GeometryElement geomElem = null;
         CurveArray curveArr = null;
         List<Solid> solidList = null;

         line = null;
         options = new Options();
         // ComputeReferences makes the returned line carry a Reference. Non-visible objects are
         // left out, and fine detail is requested so the geometry is taken at its most detailed
         // level.
         options.ComputeReferences = true;
         options.IncludeNonVisibleObjects = false;
         options.DetailLevel = ViewDetailLevel.Fine;
         curveArr = new CurveArray();
         solidList = new List<Solid>();
         geomElem = familyInstance.get_Geometry(options);
         GeometryUtils.CurvesAndSolidsFromInstance(geomElem, ref curveArr, ref solidList, true);
         foreach (Autodesk.Revit.DB.Curve curve in curveArr)
         {
            line = curve as Autodesk.Revit.DB.Line;
            if (line != null)
            {
               // Parallel test: the cross product is near zero for both same and opposite
               // directions, so a line drawn either way along lineDirection passes. With unit
               // vectors its length is the sine of the angle between them, so the bound allows
               // about 0.00001 radians.
               if (line is Autodesk.Revit.DB.Line && line.Direction.CrossProduct(lineDirection).GetLength() < 0.00001)
               {
                  XYZ endPoint1 = line.GetEndPoint(0);
                  XYZ endPoint2 = line.GetEndPoint(1);
                  // Either end may sit on the origin; the 0.0001 tolerance is in Revit internal
                  // units (feet).
                  if (instanceOrigin.DistanceTo(endPoint1) < 0.0001 || instanceOrigin.DistanceTo(endPoint2) < 0.0001)
                  {
                     return line;
                  }
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Millimetres to feet for each coordinate, using exactly 304.8 mm per foot: (304.8, 609.6,
      /// 0) becomes (1, 2, 0).
      /// </summary>
      public static XYZ ft(XYZ mmIn)
      {
         XYZ xyzOut = new XYZ(mmIn.X / 304.8, mmIn.Y / 304.8, mmIn.Z / 304.8);

         return xyzOut;
      }

      /// <summary>
      /// Scalar millimetres to feet; 1000 mm gives about 3.2808 ft.
      /// </summary>
      public static double ft(double mmIn)
      {
         double out_1 = mmIn / 304.8;

         return out_1;
      }

      /// <summary>
      /// Same conversion as ft(XYZ), built from three separate millimetre values.
      /// </summary>
      public static XYZ ftXYZ(double mmInX, double mmInY, double mmInZ)
      {
         XYZ xyzOut = new XYZ(mmInX / 304.8, mmInY / 304.8, mmInZ / 304.8);

         return xyzOut;
      }

      /// <summary>
      /// Feet to millimetres, the inverse of ft(XYZ): (1, 0.5, 0) becomes (304.8, 152.4, 0).
      /// </summary>
      public static XYZ mm(XYZ ftIn)
      {
         XYZ xyzOut = new XYZ(ftIn.X * 304.8, ftIn.Y * 304.8, ftIn.Z * 304.8);
         return xyzOut;
      }

      /// <summary>
      /// Scalar feet to millimetres; 2 ft gives 609.6 mm.
      /// </summary>
      public static double mm(double ftIn)
      {
         double out_1 = ftIn * 304.8;
         return out_1;
      }

      /// <summary>
      /// Same as mm(XYZ), built from three separate foot values.
      /// </summary>
      public static XYZ mmXYZ(double ftInX, double ftInY, double ftInZ)
      {
         XYZ xyzOut = new XYZ(ftInX * 304.8, ftInY * 304.8, ftInZ * 304.8);
         return xyzOut;
      }

      /// <summary>
      /// Reads the offset variable name of the design plane with id plnId from the native model.
      /// The pointer that DesignPlane_OffsetVariable returns is copied into a managed string by the
      /// string pointer constructor, which reads up to the first null terminator.
      /// </summary>
      public unsafe static string getDesignPlaneOffsetVariable(CQmodelRfa* qmdRfaMdl, int plnId)
      {
         string plnOffsetVariable;
         CQmrDsgPlane* plnPtr = null;
         plnOffsetVariable = null;
         string offsetVariable;

         plnPtr = QmdRfaMdl_DesignPlane(qmdRfaMdl, plnId);
         offsetVariable = new string(DesignPlane_OffsetVariable(plnPtr));
         plnOffsetVariable = offsetVariable;
         return plnOffsetVariable;
      }

      /// <summary>
      /// Builds a new sketch whose curve loops are the input's loops flattened onto the input's own
      /// sketch plane. The Revit sketch, loop type, rotatable flag and plane id are passed through
      /// unchanged, and loop and curve order are kept.
      /// </summary>
      public static CRfaSketch projectToSketchPlaneBlendTopProfile(CRfaSketch rfaSketch)
      {
         CRfaCurve rfaCurve;
         Autodesk.Revit.DB.Plane plane;
         CRfaCircle circle;
         List<CRfaCurve> curveBndry;
         CRfaArc rfaArc;
         List<List<CRfaCurve>> curveLoops;
         CRfaSketch projSketch;
         CRfaCurve rfaCrv, proArc, projCrv;
         List<CRfaCurve> bndry;

         curveBndry = null;
         rfaCurve = null;
         projCrv = null;
         rfaArc = null;
         proArc = null;
         circle = null;
         rfaCrv = null;
         projSketch = null;
         // Every point goes onto this one plane, read from the Revit sketch held by the
         // CRfaSketch.
         plane = rfaSketch.rfaSketch.SketchPlane.GetPlane();
         curveLoops = new List<List<CRfaCurve>>();
         foreach (var item in rfaSketch.curveLstList)
         {
            bndry = item;
            curveBndry = new List<CRfaCurve>();
            foreach (var item1 in bndry)
            {
               rfaCurve = item1;
               // Type matching is exact (GetType() ==), so a curve of any other class, including a
               // subclass of these three, is dropped from its loop without notice.
               if (rfaCurve.GetType() == typeof(CRfaLine))
               {
                  projCrv = new CRfaLine(projectToPlane(plane, rfaCurve.getEndPoint(0)), projectToPlane(plane, rfaCurve.getEndPoint(1)));
                  curveBndry.Add(projCrv);
               }
               else if (rfaCurve.GetType() == typeof(CRfaArc))
               {
                  rfaArc = (CRfaArc)rfaCurve;
                  // The arc is rebuilt from its two projected ends and its projected pointOnArc,
                  // so it stays a three-point arc lying on the plane.
                  proArc = new CRfaArc(projectToPlane(plane, rfaArc.getEndPoint(0)), projectToPlane(plane, rfaArc.getEndPoint(1)),
                                       projectToPlane(plane, rfaArc.pointOnArc));
                  curveBndry.Add(proArc);
               }
               else if (rfaCurve.GetType() == typeof(CRfaCircle))
               {
                  circle = (CRfaCircle)rfaCurve;
                  // Only the centre is projected; radius, isByDiameter and profileType are carried
                  // over as they are, and the circle is built on the plane itself.
                  rfaCrv = new CRfaCircle(plane, projectToPlane(plane, circle.center), circle.radius, circle.isByDiameter,
                                          circle.profileType);
                  curveBndry.Add(rfaCrv);
               }
            }
            curveLoops.Add(curveBndry);
         }
         projSketch = new CRfaSketch(rfaSketch.rfaSketch, curveLoops, rfaSketch.curveLoopType, rfaSketch.isRotatable, rfaSketch.qmdSktPlnId);
         return projSketch;
      }

      /// <summary>
      /// Orthogonal projection of p0 onto the plane. d makes a·x + b·y + c·z + d zero at the plane
      /// origin, m is p0's value of that expression divided by the squared normal length, and
      /// m·normal is subtracted, so a non-unit normal still gives the foot of the perpendicular.
      /// Example: origin (0,0,5), normal (0,0,1), p0 (1,2,8) gives d = -5, m = 3 and result
      /// (1,2,5).
      /// </summary>
      public static XYZ projectToPlane(Autodesk.Revit.DB.Plane plane, XYZ p0)
      {
         double x, y, z, px, py, pz;
         double a, b, c;
         double d, m;
         XYZ xyzOut;

         px = p0.X;
         py = p0.Y;
         pz = p0.Z;
         a = plane.Normal.X;
         b = plane.Normal.Y;
         c = plane.Normal.Z;
         d = -1 * (plane.Origin.X * a + plane.Origin.Y * b + plane.Origin.Z * c);
         m = (a * px + b * py + c * pz + d) / (a * a + b * b + c * c);
         // The locals z and x hold the X and Z results respectively; the XYZ below is built as (z,
         // y, x), which puts them back into X, Y, Z order.
         z = px - a * m;
         y = py - b * m;
         x = pz - c * m;
         xyzOut = new XYZ(z, y, x);
         return xyzOut;
      }

      /// <summary>
      /// Projects the position held by a CRfaProfilePoint and returns a new one at the projected
      /// position with the same rfaDimensions, cuveType and variableName.
      /// </summary>
      public static CRfaProfilePoint projectToPlane(Autodesk.Revit.DB.Plane plane, CRfaProfilePoint pointToProject)
      {
         XYZ projectedPoint = null;
         CRfaProfilePoint projectedPointWithInfo = null;

         projectedPoint = projectToPlane(plane, pointToProject.rfaPoint);
         projectedPointWithInfo = new CRfaProfilePoint(pointToProject.rfaDimensions, projectedPoint, pointToProject.cuveType, pointToProject.variableName);

         return (projectedPointWithInfo);
      }

      /// <summary>
      /// Depth-first search of the model tree for the submodel whose id path, joined by
      /// buildUniqueName, equals modelId: main id 0 with child id 3 gives "0_3". submodelIds is a
      /// path stack; each call pushes its own id, and the caller pops it after that child's search
      /// fails. On success the list holds the path to the match.
      /// </summary>
      public unsafe static bool getModel(CQmodelRfa* mainQmdRfaMdlIn, string modelId, List<int> submodelIds, CQmodelRfa* qmdRfaMdlOut)
      {
         int submdlsNb;
         int index;
         int qmdRfaMdlId;
         string nm;
         bool foundResult;

         // A null pointer, an empty id or a missing list fails at once, before the list is
         // touched.
         if (mainQmdRfaMdlIn == null)
         {
            return false;
         }

         if (string.IsNullOrEmpty(modelId))
         {
            return false;
         }

         if (submodelIds == null)
         {
            return false;
         }

         qmdRfaMdlId = QmdRfaMdl_GetQmodelRfaId(mainQmdRfaMdlIn);
         // The id is pushed before comparing, so the name covers the whole path from the outermost
         // call down to this model.
         submodelIds.Add(qmdRfaMdlId);
         nm = buildUniqueName(submodelIds);

         if (nm.Equals(modelId))
         {
            // Only a model with id 0 is copied here; a nested match was already copied into
            // qmdRfaMdlOut by its parent's loop before this call.
            if (qmdRfaMdlId == 0)
            {
               QmdRfaMdl_Copy(qmdRfaMdlOut, mainQmdRfaMdlIn);
            }
            return (true);
         }

         submdlsNb = QmdRfaMdl_SubModels(mainQmdRfaMdlIn);
         for (index = 0; index < submdlsNb; index++)
         {
            // Each child is taken into a copy of its own, which the recursion reads, so the copy
            // it writes into qmdRfaMdlOut never overwrites the model it is reading.
            CQmodelRfa child;
            QmdRfaMdl_GetSubModel(mainQmdRfaMdlIn, index, &child);
            QmdRfaMdl_Copy(qmdRfaMdlOut, &child);

            int qmdRfaId = QmdRfaMdl_GetQmodelRfaId(qmdRfaMdlOut);
            foundResult = getModel(&child, modelId, submodelIds, qmdRfaMdlOut);
            if (foundResult)
            {
               return (true);
            }

            // The failed child left its own id as the last entry; removing it restores this
            // model's path before the next sibling is tried, e.g. [0, 3] becomes [0] after child 3
            // fails.
            int id = submodelIds.Count - 1;
            submodelIds.RemoveAt(id);
         }

         return false;
      }

      /// <summary>
      /// A null parameter never matches; otherwise the stored integer is compared exactly.
      /// </summary>
      public static bool isEqual(Parameter param, int qmdParamValue)
      {
         if (param == null)
         {
            return false;
         }
         int currentValue = param.AsInteger();
         return currentValue == qmdParamValue;
      }

      /// <summary>
      /// Compares a Qmd value with a Revit parameter after converting it to Revit's internal unit
      /// for the parameter's type, within 0.000001. Length, duct-size and pipe-size values are
      /// taken as millimetres and turned into feet, angles as degrees into radians, and plain
      /// numbers are compared as they are. Any other type returns false.
      /// </summary>
      public static bool isEqual(Parameter param, double qmdParamValue)
      {
         Autodesk.Revit.DB.ForgeTypeId parameterType = null;

         if (param == null)
         {
            return false;
         }
         parameterType = ForgeCalls.Definition_ParameterType(param.Definition);
         if (parameterType == FParameterType.GetId("Length") || parameterType == FParameterType.GetId("HVACDuctSize") ||
             parameterType == FParameterType.GetId("PipeSize"))
         {
            if (Math.Abs(ft(qmdParamValue) - param.AsDouble()) < 0.000001)
            {
               return true;
            }
         }
         else if (parameterType == FParameterType.GetId("Angle"))
         {
            // Degrees to radians: 90 becomes π/2, about 1.5708, which is how Revit stores a right
            // angle internally.
            double radVal = qmdParamValue / 180.0 * Math.PI;
            if (Math.Abs(radVal - param.AsDouble()) < 0.000001)
            {
               return true;
            }
         }
         else if (parameterType == FParameterType.GetId("Number"))
         {
            if (Math.Abs(qmdParamValue - param.AsDouble()) < 0.000001)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// The first match in chain order wins, so a reference further on with the same id is never
      /// returned.
      /// </summary>
      public unsafe static CQmrSubmodelRef* subModelReference(CQmodelRfa* qmdRfaMdl, int subModelReferenceId)
      {
         CQmrSubmodelRef* sbmdlRef;

         sbmdlRef = QmdRfaMdl_SubModelRef(qmdRfaMdl);
         // The head is tested first (when there is one), and the walk then follows Next links.
         // Null is returned when no reference in the chain has the id.
         if (sbmdlRef != null && SubModelRef_Id(sbmdlRef) == subModelReferenceId)
         {
            return (sbmdlRef);
         }
         else
         {
            while (sbmdlRef != null)
            {
               int sbmdlRefId = SubModelRef_Id(sbmdlRef);
               if (SubModelRef_Id(sbmdlRef) == subModelReferenceId)
               {
                  return (sbmdlRef);
               }
               sbmdlRef = SubModelRef_Next(sbmdlRef);
            }
         }
         return (null);
      }

      /// <summary>
      /// Joins the ids with underscores and no trailing separator: [0, 3, 7] gives "0_3_7" and [5]
      /// gives "5". A null or empty list gives the empty string.
      /// </summary>
      public static string buildUniqueName(List<int> modelIds)
      {
         int index;
         System.Text.StringBuilder strbdr = null;

         if (modelIds == null)
         {
            return string.Empty;
         }

         if (modelIds.Count < 1)
         {
            return string.Empty;
         }

         strbdr = new System.Text.StringBuilder();
         string nm = string.Empty;
         int len = modelIds.Count;

         for (index = 0; index < len; index++)
         {
            int modelId = modelIds[index];
            strbdr.Append(modelId);
            if (index < len - 1)
            {
               strbdr.Append("_");
            }
         }

         nm = strbdr.ToString();
         return nm;
      }
      
      /// <summary>
      /// Extracts the Qmd submodel id from a nested family's unique name. It takes the part after
      /// the last underscore, or, when the name ends in "_RadialArray", the part before that
      /// suffix, in which case *isRadialArraySubModel is set to true. Examples: "12_5_7" gives "7";
      /// "12_5_RadialArray" gives "5" with the flag true.
      /// </summary>
      public unsafe static string getQmdSubModelId(string nestedFamilyUniqueName, bool* isRadialArraySubModel)
      {
         int indx;
         string qmdSubModelName;
         string unextendedName = null;
         string radialArrayContainerId;
         string nestedFamilyId = null;
         string subId;

         nestedFamilyId = null;
         qmdSubModelName = nestedFamilyUniqueName;
         indx = nestedFamilyUniqueName.LastIndexOf("_");
         // With no underscore, or only one at the very end, the whole name comes back and
         // *isRadialArraySubModel is not written, so the caller's value stays.
         if (indx == -1 || indx == nestedFamilyUniqueName.Length - 1)
         {
            return (qmdSubModelName);
         }

         unextendedName = nestedFamilyUniqueName;
         *isRadialArraySubModel = false;
         radialArrayContainerId = "RadialArray";
         subId = nestedFamilyUniqueName.Substring(indx + 1);
         if (subId == radialArrayContainerId)
         {
            // Cuts off the underscore and the suffix, then finds the underscore before the id. If
            // none is left, indx is -1 and Substring(0) below takes the whole remainder, so
            // "3_RadialArray" gives "3".
            unextendedName = nestedFamilyUniqueName.Substring(0, nestedFamilyUniqueName.Length - radialArrayContainerId.Length - 1);
            indx = unextendedName.LastIndexOf("_");
            *isRadialArraySubModel = true;
         }

         nestedFamilyId = unextendedName.Substring(indx + 1);
         qmdSubModelName = nestedFamilyId;
         return qmdSubModelName;
      }

      /*
      * Distance between the plane p and a point pnt
      * http://mathworld.wolfram.com/Point-PlaneDistance.html
      */
      public static double distanceToPlane(Autodesk.Revit.DB.Plane plane, XYZ pOnPlane, XYZ p0)
      {
         // Signed distance from p0 to the plane through pOnPlane; only the normal of plane is
         // read. Dividing by the normal's length lets a non-unit normal work: normal (0,0,2),
         // pOnPlane (0,0,5) and p0 (0,0,8) give d = -10, numerator 6 and result 3. Points on the
         // side the normal faces are positive, points on the other side negative.
         double a, b, c, d, m;

         a = plane.Normal.X;
         b = plane.Normal.Y;
         c = plane.Normal.Z;
         d = -1 * (pOnPlane.X * a + pOnPlane.Y * b + pOnPlane.Z * c);
         m = (a * p0.X + b * p0.Y + c * p0.Z + d) / Math.Sqrt(a * a + b * b + c * c);
         return m;
      }

      /// <summary>
      /// Returns two half circles, 0 to π and then π to 2π, with the arc's radius on a plane
      /// through its centre with its normal. Only centre, normal and radius are read, so the
      /// input's own end points and extent play no part.
      /// </summary>
      public static CurveArray splitCircle(Autodesk.Revit.DB.Arc arc)
      {
         CurveArray crvArr;
         Autodesk.Revit.DB.Plane plane1;
         Autodesk.Revit.DB.Arc arc1;
         Autodesk.Revit.DB.Arc arc2;

         arc2 = null;
         crvArr = null;
         plane1 = PlaneExtension.Create(arc.Normal, arc.Center);
         arc2 = Autodesk.Revit.DB.Arc.Create(plane1, arc.Radius, 0, Math.PI);
         arc1 = Autodesk.Revit.DB.Arc.Create(plane1, arc.Radius, Math.PI, 2 * Math.PI);
         crvArr = new CurveArray();
         crvArr.Append(arc2);
         crvArr.Append(arc1);

         return crvArr;
      }

      /// <summary>
      /// Searches every loop of sketch curves for the first Revit curve that curve.isEqual accepts
      /// and returns the ModelCurve its Reference resolves to. If that reference gives no element,
      /// or no curve matches at all, an error is traced and null is returned; the search stops at
      /// the first match either way.
      /// </summary>
      public static ModelCurve getRfaSketchCurve(Document m_familyDoc, CRfaCurve curve, CurveArrArray sktchCvArrArr)
      {
         CurveArray curveArray = null;
         IEnumerator ienumCurve = null;
         IEnumerator ienumCurveArr = null;
         Element elem = null;
         Autodesk.Revit.DB.Curve crv = null;
         ModelCurve refPlaneCurve = null;

         ienumCurve = null;
         elem = null;
         crv = null;
         refPlaneCurve = null;

         ienumCurveArr = sktchCvArrArr.GetEnumerator();
         while (ienumCurveArr.MoveNext())
         {
            curveArray = (CurveArray)(ienumCurveArr.Current);
            ienumCurve = curveArray.GetEnumerator();
            while (ienumCurve.MoveNext())
            {
               crv = (Autodesk.Revit.DB.Curve)(ienumCurve.Current);
               if (curve.isEqual(crv))
               {
                  elem = m_familyDoc.GetElement(crv.Reference);
                  if (elem != null)
                  {
                     refPlaneCurve = (ModelCurve)elem;
                     return refPlaneCurve;
                  }
                  else
                  {
                     StaticUtils.traceError(m_familyDoc.Application, "Can't find reference plane");
                     return null;
                  }
               }
            }
         }
         StaticUtils.traceError(m_familyDoc.Application, "CQmdToRfaUtils::getRfaSketchCurve failed");
         return null;
      }

      /// <summary>
      /// Collects ModelCurves for a CRfaCircle. Once a loop's first curve matches, every curve in
      /// that loop whose Reference resolves to an element is added, so a circle stored as several
      /// arcs in one loop comes back whole. For a curve that is not a CRfaCircle the list comes
      /// back empty.
      /// </summary>
      public static List<ModelCurve> getRfaSketchCurves(Document m_familyDoc, CRfaCurve curve, CurveArrArray sktchCvArrArr)
      {
         CurveArray curveArray = null;
         IEnumerator ienumCurveArr = null;
         IEnumerator ienumCurves = null;
         Element elem = null;
         Autodesk.Revit.DB.Curve crv = null;
         List<ModelCurve> curveList = null;
         Autodesk.Revit.DB.Curve crvOut = null;
         IEnumerator ienumCrv = null;
         ModelCurve revitCurveOut = null;

         curveList = new List<ModelCurve>();

         ienumCurveArr = sktchCvArrArr.GetEnumerator();
         while (ienumCurveArr.MoveNext())
         {
            curveArray = (CurveArray)ienumCurveArr.Current;
            ienumCrv = curveArray.GetEnumerator();
            while (ienumCrv.MoveNext())
            {
               crvOut = (Autodesk.Revit.DB.Curve)(ienumCrv.Current);
               if (curve.GetType() == typeof(CRfaCircle))
               {
                  if (curve.isEqual(crvOut))
                  {
                     ienumCurves = curveArray.GetEnumerator();
                     while (ienumCurves.MoveNext())
                     {
                        crv = (Autodesk.Revit.DB.Curve)(ienumCurves.Current);
                        elem = m_familyDoc.GetElement(crv.Reference);
                        if (elem != null)
                        {
                           revitCurveOut = (ModelCurve)elem;
                           curveList.Add(revitCurveOut);
                        }
                     }
                  }
                  // For a circle only each loop's first curve is tested: this break leaves after
                  // that curve whether it matched or not, and the next loop is tried. Curves from
                  // several matching loops all accumulate.
                  break;
               }
            }
         }
         return (curveList);
      }

      /// <summary>
      /// Angle in radians between the global Z axis and the plane normal, from 0 to π. The dot
      /// product of unit vectors is cos θ, and asin(cos θ) is π/2 − θ, so its distance from π/2 is
      /// θ. Normal (0,0,1) gives 0, a horizontal normal gives π/2, and (0,0,-1) gives π.
      /// </summary>
      public static double angleToPlane(Autodesk.Revit.DB.Plane plane)
      {
         double angle, dotProduct;

         dotProduct = Autodesk.Revit.DB.XYZ.BasisZ.DotProduct(plane.Normal);
         angle = Math.Abs(Math.Asin(dotProduct) - Math.PI / 2.0);
         return angle;
      }

      /// <summary>
      /// Builds a transform that moves origin to the global origin, turns profileNormal onto Z, and
      /// then spins about Z so that the path normal, as carried by the first two steps, points
      /// along Y. Transform.Multiply applies its argument first, so the result applies the
      /// translation, then the profile rotation, then the spin.
      /// </summary>
      public static Autodesk.Revit.DB.Transform curveTransform(XYZ origin, XYZ profileNormal, XYZ pathPlaneNormal)
      {
         Autodesk.Revit.DB.Transform revitTransform;
         Autodesk.Revit.DB.Curve line;
         double angle;
         XYZ firstAxis;
         Autodesk.Revit.DB.Transform translationOrigin;
         XYZ rotationAxis;
         Autodesk.Revit.DB.Transform rotationProfileNormal;
         Autodesk.Revit.DB.Line finalpath;
         Autodesk.Revit.DB.Transform rotationPathPlaneNormal;

         firstAxis = null;
         translationOrigin = null;
         rotationAxis = null;
         rotationProfileNormal = null;
         line = null;

         // An unbound line along pathPlaneNormal is transformed alongside the steps, so its
         // direction shows where the path normal ends up.
         line = Autodesk.Revit.DB.Line.CreateUnbound(origin, pathPlaneNormal);
         double tolerance = 1.0e-9;

         translationOrigin = Autodesk.Revit.DB.Transform.CreateTranslation(XYZ.Zero.Subtract(origin));
         line = line.CreateTransformed(translationOrigin);

         angle = XYZ.BasisZ.AngleTo(profileNormal);

         // The cross product with Z is only a usable axis when profileNormal is neither along Z
         // nor opposite it (angle within 1e-9 of 0 or π); in those two cases X is used instead.
         // Example: profileNormal (1,0,0) gives the axis Z × X = Y.
         if (!(tolerance > Math.Abs(Math.PI - angle)) && !(tolerance > Math.Abs(angle)))
         {
            firstAxis = (XYZ.BasisZ.CrossProduct(profileNormal));
         }
         else
         {
            firstAxis = XYZ.BasisX;
         }
         rotationAxis = firstAxis;
         rotationAxis = rotationAxis.Normalize();

         // Counterclockwise angle about rotationAxis from profileNormal to Z; rotating by it
         // brings profileNormal onto Z. When the normal is already Z the angle is near 0 and the
         // identity is used; when it is -Z the X axis gives a half turn.
         angle = profileNormal.AngleOnPlaneTo(XYZ.BasisZ, rotationAxis);
         rotationProfileNormal = null;
         if (tolerance > Math.Abs(angle))
         {
            rotationProfileNormal = Autodesk.Revit.DB.Transform.Identity;
         }
         else
         {
            rotationProfileNormal = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(rotationAxis, angle, XYZ.Zero);
         }
         line = line.CreateTransformed(rotationProfileNormal);

         finalpath = (Autodesk.Revit.DB.Line)line;
         pathPlaneNormal = finalpath.Direction;
         // Angle about Z from the carried path direction to Y; rotating by it turns that direction
         // onto Y when it lies in the XY plane.
         angle = pathPlaneNormal.AngleOnPlaneTo(XYZ.BasisY, XYZ.BasisZ);

         rotationPathPlaneNormal = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, XYZ.Zero);

         if ((rotationPathPlaneNormal) != null)
         {
            revitTransform = rotationPathPlaneNormal.Multiply(rotationProfileNormal.Multiply(translationOrigin));
         }
         else
         {
            revitTransform = rotationProfileNormal.Multiply(translationOrigin);
         }
         return (revitTransform);
      }

      /// <summary>
      /// Places a profile curve for a path. It moves origin to the global origin, tilts the curve
      /// by profileAngleTpXY radians about profileXaxis, and then applies one of three orientations
      /// chosen from pathPlaneNormal and profileNormal. Each step returns a new curve from
      /// CreateTransformed.
      /// </summary>
      public static Autodesk.Revit.DB.Curve curveTransform(Autodesk.Revit.DB.Curve cuve, double profileAngleTpXY, XYZ origin, XYZ profileNormal, XYZ profileXaxis, XYZ pathPlaneNormal)
      {
         Autodesk.Revit.DB.Transform rotAtPt;
         Autodesk.Revit.DB.Transform rotAroundXaxis;
         Autodesk.Revit.DB.Transform transl;
         Autodesk.Revit.DB.Transform reflectAboutPlane;
         XYZ dirXaxis;
         XYZ dirYaxis;
         XYZ dirZaxis;
         Autodesk.Revit.DB.Plane revitPlaneOut;

         transl = null;
         reflectAboutPlane = null;
         rotAtPt = null;
         rotAroundXaxis = null;

         // The translation comes first, so every rotation below turns about the global origin,
         // where origin now sits.
         transl = Autodesk.Revit.DB.Transform.CreateTranslation(XYZ.Zero.Subtract(origin));
         cuve = cuve.CreateTransformed(transl);

         rotAroundXaxis = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(profileXaxis, (profileAngleTpXY), XYZ.Zero);
         cuve = cuve.CreateTransformed(rotAroundXaxis);

         dirXaxis = Autodesk.Revit.DB.XYZ.BasisX;
         dirYaxis = Autodesk.Revit.DB.XYZ.BasisY;
         dirZaxis = Autodesk.Revit.DB.XYZ.BasisZ;

         // Case one: the path normal has a Z component of at least 1e-7 in size, so the path plane
         // is not vertical.
         if (Math.Abs(pathPlaneNormal.Z) >= 1.0e-7)
         {
            // AngleTo gives 0 to π, so Y settles the side: if profileXaxis points away from Y, the
            // angle becomes 2π − angle. Example: profileXaxis (0,-1,0) is π/2 from X and π from Y,
            // so the turn is 3π/2. Angles within tolerance of 0 or π skip the turn.
            double angle = dirXaxis.AngleTo(profileXaxis);
            if (angle > 0.00001 && (Math.Abs(angle - Math.PI) > 0.0001))
            {
               if (dirYaxis.AngleTo(profileXaxis) > Math.PI / 2.0)
               {
                  angle = 2.0 * Math.PI - angle;
               }
               rotAtPt = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, XYZ.Zero);
               cuve = cuve.CreateTransformed(rotAtPt);
            }

            // After the turn the curve is mirrored in the plane x = 0, which flips the sign of
            // every X coordinate.
            revitPlaneOut = PlaneExtension.Create(Autodesk.Revit.DB.XYZ.BasisX, Autodesk.Revit.DB.XYZ.Zero);
            reflectAboutPlane = Autodesk.Revit.DB.Transform.CreateReflection(revitPlaneOut);
            cuve = cuve.CreateTransformed(reflectAboutPlane);
         }
         else if ((Math.Abs(pathPlaneNormal.Z) < 1.0e-7) && (profileNormal.CrossProduct(dirZaxis)).GetLength() < 1.0e-7)
         {
            // Case two: vertical path plane with a flat profile (profileNormal parallel to Z). A
            // path normal along Y only turns the curve; one along X turns and then mirrors in x =
            // 0; any other horizontal path normal leaves the curve as the tilt left it.
            if ((pathPlaneNormal.CrossProduct(dirYaxis)).GetLength() < 1.0e-7)
            {
               double angleVM = dirXaxis.AngleTo(profileXaxis);
               if ((angleVM > 0.00001) && (Math.Abs(angleVM - Math.PI) > 0.0001))
               {
                  if (dirYaxis.AngleTo(profileXaxis) > Math.PI / 2.0)
                  {
                     angleVM = 2.0 * Math.PI - angleVM;
                  }
                  rotAtPt = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(XYZ.BasisZ, angleVM, XYZ.Zero);
                  cuve = cuve.CreateTransformed(rotAtPt);
               }
            }
            else if ((pathPlaneNormal.CrossProduct(dirXaxis).GetLength()) < 1.0e-7)
            {
               double angleVM = dirXaxis.AngleTo(profileXaxis);
               if (angleVM > 0.00001 && Math.Abs((angleVM) - Math.PI) > 0.0001)
               {
                  if (dirYaxis.AngleTo(profileXaxis) > Math.PI / 2.0)
                  {
                     angleVM = 2.0 * Math.PI - angleVM;
                  }
                  rotAtPt = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(XYZ.BasisZ, (angleVM), XYZ.Zero);
                  cuve = cuve.CreateTransformed(rotAtPt);
               }

               revitPlaneOut = PlaneExtension.Create(Autodesk.Revit.DB.XYZ.BasisX, Autodesk.Revit.DB.XYZ.Zero);
               reflectAboutPlane = Autodesk.Revit.DB.Transform.CreateReflection(revitPlaneOut);
               cuve = cuve.CreateTransformed(reflectAboutPlane);
            }
         }
         else if (Math.Abs(pathPlaneNormal.Z) < 1.0e-7)
         {
            // Case three: vertical path plane with a profile that is not flat. The turn is the
            // unsigned angle from Y to profileXaxis, with no 2π correction, and no mirror follows.
            double angleVM = dirYaxis.AngleTo(profileXaxis);
            if ((angleVM > 0.00001) && (Math.Abs(angleVM - Math.PI) > 0.0001))
            {
               rotAtPt = Autodesk.Revit.DB.Transform.CreateRotationAtPoint(XYZ.BasisZ, angleVM, XYZ.Zero);
               cuve = cuve.CreateTransformed(rotAtPt);
            }
         }
         return (cuve);
      }

      /*
      * Find curves' parameters to join them without holes
      */
      public static CurveArray getOffsetedCurves(CurveArray curveArrIn, XYZ profileNormal, double offset)
      {
         List<Autodesk.Revit.DB.Curve> curveList;
         XYZ crvDir;
         XYZ start0;
         XYZ end0;
         Autodesk.Revit.DB.Curve revitCurveIn;
         Autodesk.Revit.DB.Line termCrv2Rvt;
         Autodesk.Revit.DB.Line ll0;
         Autodesk.Revit.DB.Line ll1;
         Autodesk.Revit.DB.Line line0;
         Autodesk.Revit.DB.Line line1;
         Autodesk.Revit.DB.Arc circle0;
         Autodesk.Revit.DB.Arc circle1;
         XYZ startArc1;
         XYZ endArc1;
         XYZ direction0;
         XYZ midpoint;
         bool normSigne;
         XYZ normArcCurvePoint;
         XYZ normArcMidCurvePoint;
         XYZ normArcEndCurvePoint;
         XYZ pt;
         XYZ pt1;
         XYZ pt2;
         XYZ pt0;
         CurveArray dstPthMdfdCrvArr;
         IList<XYZ> res;
         XYZ pt_3;
         double diffBefo;
         double diffAft;
         Autodesk.Revit.DB.Curve lineCrv;
         Autodesk.Revit.DB.Curve arcCrv;
         Autodesk.Revit.DB.Arc arc;
         Autodesk.Revit.DB.Line line;

         dstPthMdfdCrvArr = new CurveArray();
         curveList = new List<Autodesk.Revit.DB.Curve>();
         foreach (Autodesk.Revit.DB.Curve curveItem in curveArrIn)
         {
            revitCurveIn = curveItem;
            if (!revitCurveIn.IsCyclic)
            {
               line0 = (Autodesk.Revit.DB.Line)revitCurveIn;
               // Both ends move by offset times crvDir, whose length is 1 only when profileNormal
               // is a unit vector perpendicular to the line.
               crvDir = profileNormal.CrossProduct(line0.Direction);
               start0 = ((Autodesk.Revit.DB.Curve)line0).GetEndPoint(0).Add(crvDir.Multiply(offset));
               end0 = ((Autodesk.Revit.DB.Curve)line0).GetEndPoint(1).Add(crvDir.Multiply(offset));
               curveList.Add(Autodesk.Revit.DB.Line.CreateBound(start0, end0));
               continue;
            }

            // A short chord from the arc start to its point at raw (non-normalised) parameter 0.1
            // stands in for the start tangent; profileNormal × its direction is the side that
            // lines are offset to.
            termCrv2Rvt = Autodesk.Revit.DB.Line.CreateBound(revitCurveIn.GetEndPoint(0), revitCurveIn.Evaluate(0.1, false));
            ll1 = (Autodesk.Revit.DB.Line)termCrv2Rvt;
            direction0 = profileNormal.CrossProduct(ll1.Direction);

            circle0 = (Autodesk.Revit.DB.Arc)revitCurveIn;
            midpoint = ((Autodesk.Revit.DB.Curve)ll1).Evaluate(0.5, false).Subtract(circle0.Center).Normalize();
            // If the radial direction at the chord's midpoint lies within 90° of that side, the
            // arc moves outward; otherwise the radial directions are negated below and it moves
            // inward.
            if (direction0.AngleTo(midpoint) < Math.PI / 2)
            {
               normSigne = true;
            }
            else
            {
               normSigne = false;
            }

            startArc1 = ((Autodesk.Revit.DB.Curve)circle0).GetEndPoint(0);
            midpoint = ((Autodesk.Revit.DB.Curve)circle0).Evaluate(0.5, true);
            endArc1 = ((Autodesk.Revit.DB.Curve)circle0).GetEndPoint(1);
            normArcCurvePoint = startArc1.Subtract(circle0.Center).Normalize();
            normArcMidCurvePoint = midpoint.Subtract(circle0.Center).Normalize();
            normArcEndCurvePoint = endArc1.Subtract(circle0.Center).Normalize();
            if (!normSigne)
            {
               normArcCurvePoint = normArcCurvePoint.Negate();
               normArcMidCurvePoint = normArcMidCurvePoint.Negate();
               normArcEndCurvePoint = normArcEndCurvePoint.Negate();
            }

            // All three new points sit on rays from the old centre, so the rebuilt arc keeps its
            // centre and its radius changes by offset.
            pt = (startArc1.Add(normArcCurvePoint.Multiply(offset)));
            pt_3 = (midpoint.Add(normArcMidCurvePoint.Multiply(offset)));
            pt0 = (endArc1.Add(normArcEndCurvePoint.Multiply(offset)));
            curveList.Add(Autodesk.Revit.DB.Arc.Create(pt, pt0, pt_3));
         }

         //ReSharper disable IdentifierTypo
         for (int icrvOff = 0; icrvOff < (curveList.Count - 1); icrvOff++)
         {
            // Neighbours are joined pair by pair in list order; entry i+1 is replaced in place, so
            // the next pair starts from its already trimmed start. The last and first entries are
            // not paired here. For two lines, both are extended unbound and their crossing ends
            // the first and starts the second.
            if (!curveList[icrvOff].IsCyclic && !curveList[icrvOff + 1].IsCyclic)
            {
               ll0 = (Autodesk.Revit.DB.Line)(curveList[icrvOff]);
               ll1 = (Autodesk.Revit.DB.Line)(curveList[icrvOff + 1]);
               lineCrv = Autodesk.Revit.DB.Line.CreateUnbound(((Autodesk.Revit.DB.Curve)ll0).GetEndPoint(0), ll0.Direction);
               arcCrv = Autodesk.Revit.DB.Line.CreateUnbound(((Autodesk.Revit.DB.Curve)ll1).GetEndPoint(0), ll1.Direction);
               res = lineCrv.IntersectWith(arcCrv);

               if (res != null)
               {
                  curveList[icrvOff] = Autodesk.Revit.DB.Line.CreateBound(curveList[icrvOff].GetEndPoint(0), res[0]);
                  curveList[icrvOff + 1] = Autodesk.Revit.DB.Line.CreateBound(res[0], curveList[icrvOff + 1].GetEndPoint(1));
               }
            }
            else if (!curveList[icrvOff].IsCyclic && curveList[icrvOff + 1].IsCyclic)
            {
               termCrv2Rvt = (Autodesk.Revit.DB.Line)(curveList[icrvOff]);

               arc = (Autodesk.Revit.DB.Arc)(curveList[icrvOff + 1]);
               // The arc is widened to a full circle with the same centre, radius and axes, so a
               // crossing beyond its current ends can still be found.
               circle1 = Autodesk.Revit.DB.Arc.Create(arc.Center, arc.Radius, 0, 2.0 * Math.PI, arc.XDirection, arc.YDirection);

               ll0 = Autodesk.Revit.DB.Line.CreateUnbound(((Autodesk.Revit.DB.Curve)termCrv2Rvt).GetEndPoint(0), termCrv2Rvt.Direction);

               res = ll0.IntersectWith(circle1);

               if (res != null)
               {
                  pt1 = res[0];
                  // With two crossings, the one with the smaller sum of distances to the line's
                  // ends, the one nearer the segment, is kept. Example: ends (0,0) and (4,0) with
                  // crossings (5,0) and (-3,0) give sums 6 and 10, so (5,0) is kept.
                  if (res.Count > 1)
                  {
                     pt2 = res[1];
                     diffBefo = ((Autodesk.Revit.DB.Curve)termCrv2Rvt).GetEndPoint(0).DistanceTo(pt1) + ((Autodesk.Revit.DB.Curve)termCrv2Rvt).GetEndPoint(1).DistanceTo(pt1);
                     diffAft = ((Autodesk.Revit.DB.Curve)termCrv2Rvt).GetEndPoint(0).DistanceTo(pt2) + ((Autodesk.Revit.DB.Curve)termCrv2Rvt).GetEndPoint(1).DistanceTo(pt2);
                     if (diffBefo > diffAft)
                     {
                        pt1 = pt2;
                     }
                  }

                  curveList[icrvOff] = Autodesk.Revit.DB.Line.CreateBound(curveList[icrvOff].GetEndPoint(0), pt1);
                  // The arc now starts at the crossing and keeps its end, with its old point at
                  // raw parameter 0.8 as the third point that sets its bulge.
                  curveList[icrvOff + 1] = Autodesk.Revit.DB.Arc.Create(pt1, curveList[icrvOff + 1].GetEndPoint(1), curveList[icrvOff + 1].Evaluate(0.8, false));
               }
            }
            else if (curveList[icrvOff].IsCyclic && !curveList[icrvOff + 1].IsCyclic)
            {
               arc = (Autodesk.Revit.DB.Arc)(curveList[icrvOff]);
               // Mirror of the case above for an arc followed by a line: the arc keeps its start
               // and ends at the chosen crossing, using its old point at raw parameter 0.2, and
               // the line starts there.
               circle0 = Autodesk.Revit.DB.Arc.Create(arc.Center, arc.Radius, 0, 2.0 * Math.PI, arc.XDirection, arc.YDirection);

               line = (Autodesk.Revit.DB.Line)curveList[icrvOff + 1];
               line1 = Autodesk.Revit.DB.Line.CreateUnbound(((Autodesk.Revit.DB.Curve)line).GetEndPoint(0), line.Direction);
               res = circle0.IntersectWith(line1);

               if (res != null)
               {
                  pt1 = res[0];

                  if (res.Count > 1)
                  {
                     pt2 = res[1];
                     diffBefo = ((Autodesk.Revit.DB.Curve)line).GetEndPoint(1).DistanceTo(pt1) + ((Autodesk.Revit.DB.Curve)line).GetEndPoint(0).DistanceTo(pt1);
                     diffAft = ((Autodesk.Revit.DB.Curve)line).GetEndPoint(1).DistanceTo(pt2) + ((Autodesk.Revit.DB.Curve)line).GetEndPoint(0).DistanceTo(pt2);
                     if (diffBefo > diffAft)
                     {
                        pt1 = pt2;
                     }
                  }
                  curveList[icrvOff] = Autodesk.Revit.DB.Arc.Create(curveList[icrvOff].GetEndPoint(0), pt1, curveList[icrvOff].Evaluate(0.2, false));
                  curveList[icrvOff + 1] = Autodesk.Revit.DB.Line.CreateBound(pt1, curveList[icrvOff + 1].GetEndPoint(1));
               }
            }
         }

         for (int ilenCurveList = 0; ilenCurveList < curveList.Count; ilenCurveList++)
         {
            // Every entry, line or arc, is reversed and the list is then reversed, so the loop
            // runs in the opposite direction.
            curveList[ilenCurveList] = curveList[ilenCurveList].CreateReversed();
         }
         curveList.Reverse();
      //ReSharper enable IdentifierTypo

         foreach (Autodesk.Revit.DB.Curve revitTransformedCurve in curveList)
         {
            dstPthMdfdCrvArr.Append(revitTransformedCurve);
         }
         return dstPthMdfdCrvArr;
      }

      /// <summary>
      /// Reads an integer family parameter by name from the family's current type, widened to long;
      /// 0 when the family has no parameter of that name.
      /// </summary>
      public static long getCA_Plane_Data(Document familyDoc, string paramName)
      {
         FamilyParameter famParamAtCdt;
         famParamAtCdt = familyDoc.FamilyManager.get_Parameter(paramName);
         long casPln = 0;

         if (famParamAtCdt != null)
         {
            casPln = Convert.ToInt64(familyDoc.FamilyManager.CurrentType.AsInteger(famParamAtCdt));
         }
         return casPln;
      }

      /// <summary>
      /// Creates a sketch plane through three points from the curves. A single curve gives the
      /// first three points of its tessellation; otherwise the first curve gives its two ends and
      /// the second its normalised midpoint. The normal is (end − start) × (mid − start),
      /// normalised, and the origin is the start point.
      /// </summary>
      public static SketchPlane createSketchPlane(Document familyDoc, CurveArray curveArray)
      {
         IEnumerator ieCurveLst;
         XYZ lineStartPt = null, lineEndPt = null, lineMidPt = null;
         XYZ sktchPlnOrigin, sktchPlnNormal;
         Autodesk.Revit.DB.Curve revitCurve = null;
         IList<XYZ> tsltd = null;

         lineStartPt = null;
         lineEndPt = null;
         lineMidPt = null;
         revitCurve = null;
         tsltd = null;

         // One curve cannot supply points from another curve, so its tessellation is used; this
         // needs at least three tessellated points.
         if (curveArray.Size == 1)
         {
            ieCurveLst = curveArray.GetEnumerator();
            while (ieCurveLst.MoveNext())
            {
               revitCurve = (Autodesk.Revit.DB.Curve)ieCurveLst.Current;
               tsltd = revitCurve.Tessellate();

               lineStartPt = tsltd[0];
               lineEndPt = tsltd[1];
               lineMidPt = tsltd[2];
            }
         }

         // When the tessellation has already set all three points, this loop breaks on its first
         // step. With several curves, the first supplies start and end, the second its midpoint,
         // and the third stops the loop.
         ieCurveLst = curveArray.GetEnumerator();
         while (ieCurveLst.MoveNext())
         {
            revitCurve = (Autodesk.Revit.DB.Curve)ieCurveLst.Current;
            if (lineStartPt == null)
            {
               lineStartPt = revitCurve.GetEndPoint(0);
               lineEndPt = revitCurve.GetEndPoint(1);
            }
            else if (lineMidPt == null)
            {
               lineMidPt = revitCurve.Evaluate(0.5, true);
            }
            else
            {
               break;
            }
         }
         // Example: first curve (0,0,0)–(1,0,0) and second midpoint (1,1,0) give (1,0,0) × (1,1,0)
         // = (0,0,1), a horizontal plane through the origin.
         sktchPlnNormal = lineEndPt.Subtract(lineStartPt).CrossProduct(lineMidPt.Subtract(lineStartPt)).Normalize();
         sktchPlnOrigin = lineStartPt;

         return Autodesk.Revit.DB.SketchPlane.Create(familyDoc, PlaneExtension.Create(sktchPlnNormal, sktchPlnOrigin));
      }

      /// <summary>
      /// Returns normal × the unit direction from free end to bubble end, a direction in the plane
      /// perpendicular to that line. Example: normal (0,0,1) with the bubble end along +X from the
      /// free end gives (0,1,0).
      /// </summary>
      public static XYZ orthoToStartBubbleEnd(Autodesk.Revit.DB.ReferencePlane referencePlane)
      {
         XYZ startBubbleEnd;
         XYZ orthoToSBE;

         startBubbleEnd = null;

         startBubbleEnd = (referencePlane.BubbleEnd.Subtract(referencePlane.FreeEnd)).Normalize();
         orthoToSBE = (referencePlane.Normal.CrossProduct(startBubbleEnd));
         return orthoToSBE;
      }

      /// <summary>
      /// Stores qmdId under the QmdPrimitiveId key of the element's ElementSettings entry, built
      /// from the schema CSchemaFactory returns, then saves it; true is returned after the save
      /// call.
      /// </summary>
      public static bool saveQmdPrimitiveIdToElement(Autodesk.Revit.DB.Element element, string qmdId)
      {
         ElementSettings elemSettings = null;
         elemSettings = new ElementSettings(element, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings));
         elemSettings.SetValue("QmdPrimitiveId", qmdId);
         elemSettings.SaveSettings();

         return (true);
      }
   }
}
