/*
 * Gathers Revit helpers for building symbol families: sketch planes, element references stored as
 * family parameter strings, curve scaling, simple geometry tests, bounding boxes, loading a family
 * into another document and moving origins off the exact zero point. getScaledCurves and
 * getScaledCurveLoop call getScaledCurve once per curve. Their isShape flag decides whether a
 * curve dropped for being too short empties the whole result or is just skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Mechanical;
using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Element;
using Autodesk.Revit.DB.Structure;
using Welvidor.RevitAPI.Geometry;
using System.IO;

namespace Welvidor.SymbolUtils.Utility
{
    public class CSupport
    {
        /// <summary>
        /// Builds a plane through origin spanned by basisX and basisY, creates a sketch plane on it
        /// in familyDocument, and returns the new element.
        /// </summary>
        public static SketchPlane createSketchPlane(Document familyDocument,
                                               XYZ basisX, XYZ basisY, XYZ origin)
        {
            SketchPlane sketchPlane = null;
            sketchPlane = null;
            Plane emptysketchplane = null;
            emptysketchplane = Plane.CreateByOriginAndBasis(origin, basisX, basisY);
            sketchPlane = SketchPlane.Create(familyDocument, emptysketchplane);
            SketchPlane sketchPlane1 = sketchPlane;
            return sketchPlane1;
        }

        public static SketchPlane createSketchPlane(Document familyDocument)
        {
            SketchPlane sketchplane = null;
            sketchplane = createSketchPlane(familyDocument, new XYZ(1, 0, 0), new XYZ(0, 1, 0), new XYZ(0, 0, 0));
            return sketchplane;
        }

        /// <summary>
        /// Reads the current type's SketchPlaneIDs value, expected as two parts separated by ';':
        /// an id number and a string used to look the element up. Both parameters are removed once
        /// read, so a second call finds none and returns null. The element is returned only when it
        /// is exactly a SketchPlane whose id equals the first part.
        /// </summary>
        public Element getHostedElement(Document _familyDoc)
        {
            string Id = null; ;
            string FullID = null;
            FamilyParameter SketchPlaneIDs = null;
            FamilyParameter SketchPlaneIDsNote = null;
            Element _sketchPlane;
            string valueString = null;
            string[] splitIDValues = null;
            Element _planeItem = null;
            Id = "";
            FullID = "";
            SketchPlaneIDs = null;
            SketchPlaneIDsNote = null;
            SketchPlaneIDs = _familyDoc.FamilyManager.get_Parameter("SketchPlaneIDs");
            SketchPlaneIDsNote = _familyDoc.FamilyManager.get_Parameter("SketchPlaneIDsNote");
            if (SketchPlaneIDs != null && SketchPlaneIDsNote != null)
            {
                valueString = _familyDoc.FamilyManager.CurrentType.AsString(SketchPlaneIDs);
                splitIDValues = null;
                // Example: "123;abc" gives Id "123" and FullID "abc"; the lookup then needs an
                // element found by "abc" whose id value is 123.
                splitIDValues = valueString.Split(';');
                Id = splitIDValues[0];
                FullID = splitIDValues[1];
                // Removal happens only when both parameters exist; if just one exists, neither is
                // removed.
                _familyDoc.FamilyManager.RemoveParameter(SketchPlaneIDs);
                _familyDoc.FamilyManager.RemoveParameter(SketchPlaneIDsNote);
            }
            // When the parameters are missing, Id stays "" and FullID stays "", and no element
            // is returned.
            if (String.IsNullOrEmpty(Id))
            {
                return null;
            }
            long Id_i = Convert.ToInt64(Id);
            _planeItem = null;
            _planeItem = _familyDoc.GetElement(FullID);
            if (_planeItem != null && ElemId.GetValue(_planeItem.Id) == Id_i && _planeItem.GetType() == typeof(SketchPlane))
            {
                _sketchPlane = _planeItem;

            }
            else
            {
                _sketchPlane = null;
            }
            return _sketchPlane;
        }

        /// <summary>
        /// Scales each curve through getScaledCurve into a new array and leaves curveArr as it was.
        /// Curves that are too short after scaling are skipped, unless isShape is set; then one
        /// such curve makes the whole result null. The error text from each call is discarded, and
        /// exceptions from the transform are not caught here.
        /// </summary>
        public CurveArray getScaledCurves(CurveArray curveArr, double scalefactor, bool isAirArrow, bool isShape)
        {
            CurveArray tmpCurveArray = null;
            System.Collections.IEnumerator cEnum = null;
            Autodesk.Revit.DB.Curve curveItem = null;
            tmpCurveArray = new CurveArray();
            cEnum = curveArr.GetEnumerator();
            try
            {
                while (cEnum.MoveNext())
                {
                    curveItem = (Autodesk.Revit.DB.Curve)cEnum.Current;
                    string error = "";
                    curveItem = getScaledCurve(curveItem, scalefactor, isAirArrow, isShape, ref error);
                    if (curveItem != null)
                    {
                        tmpCurveArray.Append(curveItem);
                    }
                    else if (isShape)
                    {
                        tmpCurveArray.Clear();
                        return null;
                    }
                }
            }
            finally
            {
                (cEnum as IDisposable)?.Dispose();
            }
            return tmpCurveArray;
        }


        /// <summary>
        /// Works like getScaledCurves but builds a CurveLoop and reports problems through error,
        /// which starts empty. Any exception from scaling or appending is caught, its message is
        /// stored in error, and null is returned. A short curve with isShape also gives null, with
        /// error empty unless cloning failed.
        /// </summary>
        public CurveLoop getScaledCurveLoop(CurveArray curveArr, double scalefactor, bool isAirArrow, bool isShape, ref string error)
        {
            CurveLoop tmpCurveArray = null;
            System.Collections.IEnumerator cEnum = null;
            Autodesk.Revit.DB.Curve curveItem = null;
            tmpCurveArray = new CurveLoop();
            error = "";
            try
            {

                cEnum = curveArr.GetEnumerator();
                while (cEnum.MoveNext())
                {
                    curveItem = (Autodesk.Revit.DB.Curve)cEnum.Current;
                    curveItem = getScaledCurve(curveItem, scalefactor, isAirArrow, isShape, ref error);
                    if (curveItem != null)
                    {
                        tmpCurveArray.Append(curveItem);
                    }
                    else if (isShape)
                    {
                        tmpCurveArray = new CurveLoop();
                        return null;
                    }
                }
                return tmpCurveArray;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Scales the curve about the origin by scalefactor; for isAirArrow it also shifts the
        /// result by 2 along X. The result is returned only when its approximate length exceeds
        /// mmTofeet(0.25), about 0.00082 ft. Example: the line (0,0,0)–(1,0,0) with factor 0.5 and
        /// isAirArrow becomes (2,0,0)–(2.5,0,0).
        /// </summary>
        public Autodesk.Revit.DB.Curve getScaledCurve(Autodesk.Revit.DB.Curve curve, double scalefactor, bool isAirArrow, bool isShape, ref string error)
        {
            Transform scale = null;
            XYZ origin = null;
            Exception ex = null;
            if (String.IsNullOrEmpty(error))
            {
                error = "";
            }
            scale = null;
            // The identity with its basis scaled gives a uniform scale about (0,0,0); setting
            // Origin then adds a translation applied after the scale.
            scale = Transform.Identity;
            scale = scale.ScaleBasis(scalefactor);
            if (isAirArrow)
            {
                origin = new XYZ(2, 0, 0);
                scale.Origin = origin;
            }

            curve = curve.CreateTransformed(scale);
            if (curve.ApproximateLength > CUnit.mmTofeet(0.25))
            {
                try
                {
                    // A copy: Mono's JIT fails on a try block that only returns a local.
                    return curve.Clone();
                }
                catch (Exception exc)
                {
                    ex = exc;
                    error = ex.Message;
    
                    return null;
                }
            }
            else return null;
        }


        /// <summary>
        /// Returns the point only when the list holds exactly one entry; a null list, no
        /// intersection or several points give null.
        /// </summary>
        public XYZ GetIntersection(Line line1, Line line2)
        {
            IList<XYZ> intersectionPoints = null;
            intersectionPoints = line1.IntersectWith(line2);
            if (intersectionPoints != null && intersectionPoints.Count == 1)
            {
                XYZ xYZ = intersectionPoints[0];
                GC.KeepAlive(this);
                return xYZ;
            }
            else return null;
        }
        /// <summary>
        /// Tests whether each consecutive triple a, b, c is collinear within 0.1 degrees, by
        /// measuring the angle between a−b and c−a and accepting 0° or 180°. Fewer than three
        /// points count as in line. Example: (0,0,0), (1,0,0), (2,0,0) gives (−1,0,0) and (2,0,0),
        /// an angle of 180°, so the triple passes.
        /// </summary>
        public static bool isInLine(List<XYZ> points)
        {
            int i = 0;
            XYZ a = null;
            XYZ b = null;
            XYZ c = null;
            double angle = 0;
            if (points.Count < 3)
            {
                return true;
            }
            for (i = 0; i < points.Count - 2; i++)
            {
                a = points[i];
                b = points[i + 1];
                c = points[i + 2];
                angle = a.Subtract(b).AngleTo(c.Subtract(a)) * 180 / System.Math.PI;
                if (angle > 0.1 && Math.Abs(180 - angle) > 0.1)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Extends bBox, when given, to cover the tessellated points of every curve; with no bBox,
        /// the first point seeds the extents. Example: no bBox and points (1,2,0) and (−1,5,3) give
        /// Min (−1,2,0) and Max (1,5,3). With no bBox and no points, Min and Max are both (0,0,0).
        /// Only Min and Max are set, so bBox's transform is not carried over.
        /// </summary>
        public static BoundingBoxXYZ boundingBoxByFacesAndCurves(BoundingBoxXYZ bBox, List<Autodesk.Revit.DB.Curve> curves)
        {
            double MinZ = 0;
            double MaxZ = 0;
            double MinY = 0;
            double MaxY = 0;
            double MinX = 0;
            double MaxX = 0;
            XYZ pt = null;
            int i = 0;
            bool isInit = false;
            BoundingBoxXYZ bBoxTmp = null;
            IList<XYZ> tempPoins = null;
            bBoxTmp = new BoundingBoxXYZ();
            isInit = false;
            if (bBox != null && !isInit)
            {
                MaxX = bBox.Max.X;
                MinX = bBox.Min.X;
                MaxY = bBox.Max.Y;
                MinY = bBox.Min.Y;
                MaxZ = bBox.Max.Z;
                MinZ = bBox.Min.Z;
                isInit = true;
            }
            foreach (Autodesk.Revit.DB.Curve curve in curves)
            {
                tempPoins = curve.Tessellate();
                for (i = 0; i < tempPoins.Count; i++)
                {
                    pt = tempPoins[i];
                    if (!isInit)
                    {
                        MaxX = pt.X;
                        MinX = pt.X;
                        MaxY = pt.Y;
                        MinY = pt.Y;
                        MaxZ = pt.Z;
                        MinZ = pt.Z;
                        isInit = true;
                    }
                    if (pt.X >= MaxX)
                    {
                        MaxX = pt.X;
                    }
                    if (pt.X < MinX)
                    {
                        MinX = pt.X;
                    }
                    if (pt.Y >= MaxY)
                    {
                        MaxY = pt.Y;
                    }
                    if (pt.Y < MinY)
                    {
                        MinY = pt.Y;
                    }
                    if (pt.Z >= MaxZ)
                    {
                        MaxZ = pt.Z;
                    }
                    if (pt.Z < MinZ)
                    {
                        MinZ = pt.Z;
                    }
                }
            }
            bBoxTmp.Min = new XYZ(MinX, MinY, MinZ);
            bBoxTmp.Max = new XYZ(MaxX, MaxY, MaxZ);
            return bBoxTmp;
        }

        /// <summary>
        /// Passes the current type's string value of parameterName to GetElement. Returns null when
        /// the parameter is missing, its value is null or whitespace, the lookup finds nothing, or
        /// the lookup throws ArgumentNullException, which is traced.
        /// </summary>
        public static Element getElement(Document document, String parameterName)
        {
            String tmpS = null;
            FamilyParameter tmpFPara = null;
            tmpFPara = null;
            tmpFPara = document.FamilyManager.get_Parameter(parameterName);
            if (tmpFPara != null)
            {
                tmpS = document.FamilyManager.CurrentType.AsString(tmpFPara);
                if (!String.IsNullOrWhiteSpace(tmpS))
                {
                    try
                    {
                        Element linePatternElement = null;
                        linePatternElement = null;
                        linePatternElement = document.GetElement(tmpS);
                        return linePatternElement;
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentNullException e)
                    {
                        StaticUtils.traceError(document.Application, "CLabelSettings::readLabelSettings, exception: " + e.Message);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads loadedDoc into destDoc with AutomaticFamilyLoadOptions and returns the new Family,
        /// or traces any exception and returns null. The finally block closes loadedDoc without
        /// saving and sets the caller's variable to null on every path, so the caller gives up that
        /// document by calling this.
        /// </summary>
        public static Family loadFamily(ref Document loadedDoc, Document destDoc)
        {
            Family loadedFamily = null;
            AutomaticFamilyLoadOptions autoOption = null;
            autoOption = null;
            loadedFamily = null;
            try
            {
                try
                {
                    autoOption = null;
                    autoOption = new AutomaticFamilyLoadOptions();
                    loadedFamily = null;
                    loadedFamily = loadedDoc.LoadFamily(destDoc, autoOption);
                    autoOption = null;
                    return loadedFamily;
                }
                catch (Exception e)
                {
                    StaticUtils.traceError(destDoc.Application, "CFamilyBuilder/Load doc\n" + e.ToString());
                    return null;
                }
            }
            finally
            {
                loadedDoc.Close(false);
                loadedDoc = null;
            }
        }
        /// <summary>
        /// The method adds up the object point zero plus the necessary amount. Why is it needed?
        /// For some reason, a fully nullified Zero for XYZ is incompatible with the alignment of the drawn text along the AlignToPoint objects (in the Revits environment itself, everything is normal).
        /// The alignment bug will occur when a reference point with coordinates X: 0, Y: 0, Z: 0 (zero) is specified.
        /// </summary>
        public static XYZ calculateOriginByAdd(XYZ givenOrigin, Autodesk.Revit.ApplicationServices.Application app)
        {
            XYZ zeroDir = null;
            // Within ShortCurveTolerance of zero, the result is placed 2 × tolerance from zero
            // along givenOrigin's direction, or along (−1,−1,0) when givenOrigin is almost exactly
            // zero. That vector is not normalized, so the offset there is 2√2 × tolerance; with
            // tolerance t, exact zero gives (−2t,−2t,0). Points farther away come back unchanged.
            if (givenOrigin.Subtract(XYZ.Zero).GetLength() < app.ShortCurveTolerance)
            {
                zeroDir = null;
                if (givenOrigin.IsAlmostEqualTo(XYZ.Zero))
                {
                    zeroDir = new XYZ(-1, -1, 0);
                }
                else
                {
                    zeroDir = givenOrigin.Subtract(XYZ.Zero).Normalize();
                }
                return XYZ.Zero.Add(zeroDir.Multiply(app.ShortCurveTolerance * 2));
            }
            else
            {
                return givenOrigin;
            }
        }
        
        /// <summary>
        /// Mirrors calculateOriginByAdd, but a point near zero is moved 2 × tolerance to the
        /// opposite side of zero, so exact zero gives (2t,2t,0) for tolerance t.
        /// </summary>
        public static XYZ calculateOriginBySubtract(XYZ givenOrigin, Autodesk.Revit.ApplicationServices.Application app)
        {
            XYZ zeroDir = null;
            if (givenOrigin.Subtract(XYZ.Zero).GetLength() < app.ShortCurveTolerance)
            {
                zeroDir = null;
                if (givenOrigin.IsAlmostEqualTo(XYZ.Zero))
                {
                    zeroDir = new XYZ(-1, -1, 0);
                }
                else
                {
                    zeroDir = givenOrigin.Subtract(XYZ.Zero).Normalize();
                }
                return XYZ.Zero.Subtract(zeroDir.Multiply(app.ShortCurveTolerance * 2));
            }
            else
            {
                return givenOrigin;
            }
        }
        

        /// <summary>
        /// The curves that meet the connector line: those with an end point on one of the line's end points
        /// (within Revit's short curve tolerance, 1/32 inch).
        /// </summary>
        public static List<Autodesk.Revit.DB.Curve> curvesOnPoints(List<Autodesk.Revit.DB.Curve> curves, Line connectorLocation)
        {
            const double shortCurveTolerance = 0.0025602645572916664;
            List<Autodesk.Revit.DB.Curve> result = new List<Autodesk.Revit.DB.Curve>();
            foreach (Autodesk.Revit.DB.Curve curve in curves)
            {
                // The four passes test every end pair: i/2 picks the curve end (0,0,1,1) and i%2
                // the line end (0,1,0,1); break adds each curve at most once.
                for (int i = 0; i < 4; i++)
                {
                    if (curve.GetEndPoint(i / 2).DistanceTo(connectorLocation.GetEndPoint(i % 2)) < shortCurveTolerance)
                    {
                        result.Add(curve);
                        break;
                    }
                }
            }
            return result;
        }
    }
}
