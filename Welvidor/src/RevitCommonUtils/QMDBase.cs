/*
 * Supplies the shared state and helpers for builders that add primitives to a family document.
 * QMDBase holds write-only inputs (base point, normal, face thickness, subcategory, colour) and
 * the error record that callers read after a build. Unit converts millimetres to feet and gives
 * pi, and Profile makes circle and arc curves on a plane. QMDCylinder uses them to extrude a solid
 * cylinder and, for most geometry types, cut a void from it to leave a shell. Builders catch their
 * own exceptions and record them in errCount and errInfo rather than throwing.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class QMDBase
    {
        /// <summary>
        /// Only ever incremented here, so a builder reused for several primitives reports earlier
        /// failures as well.
        /// </summary>
        protected int m_errCount = 0;
        public int errCount
        {
            get { return m_errCount; }
        }

        /// <summary>
        /// Starts null. Each failure appends one entry ending in "\r\n"; concatenating onto null
        /// yields just the new text.
        /// </summary>
        protected string m_errorInfo;
        public string errInfo
        {
            get { return m_errorInfo; }
        }
        /// <summary>
        /// Base point and normal have only setters. They stay null until set, and Cylinder needs
        /// both to build its plane.
        /// </summary>
        protected XYZ m_basePoint = null;
        public XYZ BasePoint
        {
            set { m_basePoint = value; }
        }

        protected XYZ m_normal = null;
        public XYZ Normal
        {
            set { m_normal = value; }
        }

        /// <summary>
        /// In the same unit as the diameter and height, which Cylinder compares against millimetres
        /// converted to feet.
        /// </summary>
        protected double m_faceThickness = 0;
        public double FaceThickness
        {
            set { m_faceThickness = value; }
        }

        /// <summary>
        /// Stored here for subclasses; the cylinder build shown does not read it.
        /// </summary>
        protected string m_subCategoryName;
        public string subCategoryName
        {
            set { m_subCategoryName = value; }
        }

        /// <summary>
        /// Red, green and blue are set-only, start at 0 and are not read by the cylinder build.
        /// </summary>
        protected int m_red = 0;
        public int red
        {
            set { m_red = value; }
        }

        protected int m_green = 0;
        public int green
        {
            set { m_green = value; }
        }

        protected int m_blue = 0;
        public int blue
        {
            set { m_blue = value; }
        }
        /// <summary>
        /// Unlike errCount, this describes only the latest build: Cylinder resets it to 0 and sets
        /// 1 on failure.
        /// </summary>
        private int m_GeomErr = 0;
        public int geomErr
        {
            get { return m_GeomErr; }
            set { m_GeomErr = value; }
        }
        public QMDBase()
        {
        }
    }

    public class Unit
    {
        /// <summary>
        /// The factor is 1/304.8, so 304.8 mm gives 1.0 ft and 1 mm gives about 0.00328 ft.
        /// </summary>
        public double mmTofeet(double mm)
        {
            double feet = 0.0;
            feet = mm * 0.00328083989501312d;
            return feet;
        }

        double pi = 3.14159265358979D;

        // Expose the value of PI as a read-only property
        public double PI
        {
            // Rewrites the field on each read, so the value cannot drift from the literal.
            get
            {
                pi = 3.14159265358979D;
                return pi;
            }
        }
    }

    public class Profile
    {
        /// <summary>
        /// The profile is one closed arc from 0 to 2π around the plane's origin, in the plane's own
        /// coordinates.
        /// </summary>
        public CurveArray CircularProfile(Autodesk.Revit.ApplicationServices.Application m_revit, Plane plane, double radius)
        {
            CurveArray profile = null;

            profile = new CurveArray();
            profile.Append(Arc.Create(plane, radius, 0, 2 * Math.PI));

            return profile;
        }

        /// <summary>
        /// Angles are in radians, measured from the plane's X direction. The arc is returned alone,
        /// not wrapped in a CurveArray.
        /// </summary>
        public Arc ArcProfile(Autodesk.Revit.ApplicationServices.Application m_revit, Plane plane, double radius, double srartAngle, double endAngle)
        {
            Arc arcProfile = null;

            arcProfile = Arc.Create(plane, radius, srartAngle, endAngle);

            return arcProfile;
        }
    }

    public class QMDCylinder : QMDBase
    {
        private double m_diameter = 0.0;
        public double Diameter
        {
            set { m_diameter = value; }
        }

        private double m_height = 0.0;
        public double Height
        {
            set { m_height = value; }
        }

        /// <summary>
        /// Extrudes a solid disc of m_diameter by m_height along the normal. The type decides
        /// whether a void is cut and where it starts and ends. Nothing is thrown: failures go to
        /// the error record.
        /// </summary>
        public void Cylinder(Autodesk.Revit.ApplicationServices.Application m_revitApp, Document m_familyDocument, int type)
        {
            double m_faceOffset0 = 0.0;
            double m_faceOffset1 = 0.0;
            int isHaveHollowCore = 1;

            Autodesk.Revit.DB.CombinableElementArray elemArr = null;
            Plane plane = null;
            SketchPlane sketchPlane = null;
            CurveArrArray profileBottom = null;
            CurveArrArray profileTopInner = null;
            Profile profileEntity = null;
            double innerDiameter = 0.0;
            Autodesk.Revit.Creation.FamilyItemFactory familyCreator = null;
            Extrusion body = null;
            Extrusion cavity = null;
            Element tempBody = null;
            Element tempCavity = null;


            try
            {
                familyCreator = m_familyDocument.FamilyCreate;

                m_faceOffset0 = 0.0; // offset will be zero if geomType is null
                m_faceOffset1 = 0.0;
                isHaveHollowCore = 1; geomErr = 0; // no errors

                // Example with height 10 and thickness 1: HeightDown voids 0 to 10 (open both
                // ends), HeightUp 0 to 9 (closed top), DepthDown 1 to 10 (closed bottom). DepthUp
                // cuts no void and leaves a solid cylinder.
                switch (type)
                {
                    case (int)ProductGeometryType.CylinderDepthUp:
                    case (int)ProductGeometryType.SphereDepthUp:
                    case (int)ProductGeometryType.BallDepthUp:
                    case (int)ProductGeometryType.ConeDepthUp:
                    case (int)ProductGeometryType.PyramidDepthUp:
                    case (int)ProductGeometryType.HexagonDepthUp:
                    case (int)ProductGeometryType.HexagonAngledDepthUp:
                    case (int)ProductGeometryType.HexagonFlatDepthUp:
                        m_faceOffset0 = m_faceThickness;
                        m_faceOffset1 = m_height - m_faceThickness;
                        isHaveHollowCore = 0;
                        break;

                    case (int)ProductGeometryType.CylinderHeightDown:
                    case (int)ProductGeometryType.SphereHeightDown:
                    case (int)ProductGeometryType.BallHeightDown:
                    case (int)ProductGeometryType.ConeHeightDown:
                    case (int)ProductGeometryType.PyramidHeightDown:
                    case (int)ProductGeometryType.HexagonHeightDown:
                    case (int)ProductGeometryType.HexagonAngledHeightDown:
                    case (int)ProductGeometryType.HexagonFlatHeightDown:
                        m_faceOffset0 = 0.0;
                        m_faceOffset1 = m_height;
                        break;

                    case (int)ProductGeometryType.CylinderHeightUp:
                    case (int)ProductGeometryType.SphereHeightUp:
                    case (int)ProductGeometryType.BallHeightUp:
                    case (int)ProductGeometryType.ConeHeightUp:
                    case (int)ProductGeometryType.PyramidHeightUp:
                    case (int)ProductGeometryType.HexagonHeightUp:
                    case (int)ProductGeometryType.HexagonAngledHeightUp:
                    case (int)ProductGeometryType.HexagonFlatHeightUp:
                        m_faceOffset0 = 0.0;
                        m_faceOffset1 = m_height - m_faceThickness;
                        break;

                    case (int)ProductGeometryType.CylinderDepthDown:
                    case (int)ProductGeometryType.SphereDepthDown:
                    case (int)ProductGeometryType.BallDepthDown:
                    case (int)ProductGeometryType.ConeDepthDown:
                    case (int)ProductGeometryType.PyramidDepthDown:
                    case (int)ProductGeometryType.HexagonDepthDown:
                    case (int)ProductGeometryType.HexagonAngledDepthDown:
                    case (int)ProductGeometryType.HexagonFlatDepthDown:
                        m_faceOffset0 = m_faceThickness;
                        m_faceOffset1 = m_height;
                        break;

                    // An unlisted type is treated like HeightDown, a void through the full height.
                    default:
                        m_faceOffset0 = 0.0; // offset will be zero if geomType is null
                        m_faceOffset1 = m_height; //defautl set
                        break;
                }


                // Create a new SketchPlane to use as the profile host

                plane = Welvidor.RevitAPI.Geometry.PlaneExtension.Create(m_normal, m_basePoint, m_familyDocument);
                // The sketch plane passes through the base point with the given normal, so the
                // circles are centred on the base point.
                sketchPlane = Autodesk.Revit.DB.SketchPlane.Create(m_familyDocument, plane);

                profileBottom = new CurveArrArray();
                profileTopInner = new CurveArrArray();
                profileEntity = new Profile();
                // Holds half the diameter minus the thickness and is passed as a radius. For
                // example, diameter 0.5 and thickness 0.05 give 0.2.
                innerDiameter = m_diameter / 2 - m_faceThickness;

                const double MIN_CYLINDER_HEIGHT = 2;

                Unit m_unit = new Unit();
                var oneMmToFt = m_unit.mmTofeet(1.0);
                // The minimums are applied after the offsets were computed. So a raised height
                // does not shift m_faceOffset0, and only m_faceOffset1 gets its own 2 mm floor. A
                // thickness at or beyond the radius leaves a 1 mm void radius.
                if (m_diameter < oneMmToFt)
                    m_diameter = oneMmToFt;
                if( innerDiameter < oneMmToFt )
                    innerDiameter = oneMmToFt;


                if (m_height < MIN_CYLINDER_HEIGHT * oneMmToFt)
                    m_height = MIN_CYLINDER_HEIGHT * oneMmToFt;
                if (m_faceOffset1 < MIN_CYLINDER_HEIGHT * oneMmToFt)
                    m_faceOffset1 = MIN_CYLINDER_HEIGHT * oneMmToFt;

                profileBottom.Append(profileEntity.CircularProfile(m_revitApp, plane, m_diameter / 2));
                if (isHaveHollowCore > 0)
                {
                    profileTopInner.Append(profileEntity.CircularProfile(m_revitApp, plane, innerDiameter));
                }

                // The solid comes first, then the void, whose end offset is m_faceOffset1 and
                // whose start offset is set just after.
                body = familyCreator.NewExtrusion(true, profileBottom, sketchPlane, m_height);
                if (isHaveHollowCore > 0)
                {
                    cavity = familyCreator.NewExtrusion(false, profileTopInner, sketchPlane, m_faceOffset1);
                    cavity.StartOffset = m_faceOffset0;

                    // Both elements are fetched again by id so they can be cast to
                    // CombinableElement and combined, making the void cut the body.
                    tempBody = m_familyDocument.GetElement(body.Id);
                    tempCavity = m_familyDocument.GetElement(cavity.Id);

                    elemArr = new CombinableElementArray();
                    var a = tempBody as CombinableElement;
                    var b = tempCavity as CombinableElement;
                    elemArr.Append(a);
                    elemArr.Append(b);
                    m_familyDocument.CombineElements(elemArr);
                }
            }
            catch (Exception ex)
            {
                // Elements created before the exception stay in the document, so callers check
                // errCount or geomErr rather than relying on an empty result.
                m_errCount = m_errCount + 1;
                geomErr = 1;
                m_errorInfo = m_errorInfo + "QMDCylinder/Unexpected exceptions occur When Creating Cylinder : " + ex.ToString() + "\r\n";
            }
            GC.KeepAlive(this);
        }
    }
}
