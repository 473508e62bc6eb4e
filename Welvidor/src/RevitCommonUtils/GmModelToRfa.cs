using System;
using System.Collections.Generic;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class GmModelToRfa: IDisposable
    {
        private Autodesk.Revit.ApplicationServices.Application m_revit;
        private Autodesk.Revit.DB.Document m_familyDocument;

        private List<CMagiConnector> m_conList;
        public List<CMagiConnector> ConList
        {
            get { return m_conList; }
        }
        private List<CMagiConnector> m_conList_Dim;
        public List<CMagiConnector> ConList_Dim
        {
            get { return m_conList_Dim; }
        }
        
        private unsafe CGmModel *m_gmModel;
        private unsafe CReadQmd* m_qmd;

        /// <summary>
        /// Destroys the native objects and clears the pointers, so running it again does nothing.
        /// </summary>
        private unsafe void cleanup()
        {
            if (m_gmModel != null )
            {
                var dummy2 = MagiQpdSrvModule.ForgeCalls.CGmModel_Destroy(m_gmModel);
                m_gmModel = null;
            }
            if (m_qmd != null)
            {
                var dummy2 = WelvidorRevitAPIModule.ForgeCalls.CReadQmd_Destroy( m_qmd);
                m_qmd = null;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// For a triangle with sides ab, ac and bc, m is the distance along ab from A to the foot
        /// of the height from C, n the rest of ab, and hc that height. For sides 5, 3, 4 this gives
        /// m 1.8, n 3.2 and hc 2.4. A zero lab divides by zero.
        /// </summary>
        private void  calTriangle ( double lab,  double lac,  double lbc, out double m, out double n, out double hc) 
        {
 	        m = 0;
			m  = (lac * lac  - lbc * lbc + lab * lab) / (2 * lab);
 	        n = 0;
			n  = System.Math.Abs(lab - m);
			hc = 0; 
			hc = Math.Sqrt(lac * lac - m * m);
            GC.KeepAlive(this);
 		}

        /// <summary>
        /// Builds into the given family document. The model to convert is handed to
        /// createGeometry and stays its owner's.
        /// </summary>
        public GmModelToRfa(Autodesk.Revit.ApplicationServices.Application revit, Autodesk.Revit.DB.Document familyDocument)
        {
            m_revit = revit;
            m_familyDocument = familyDocument;
            m_conList = new List<CMagiConnector>();
        }

        /// <summary>
        /// Builds every primitive of the model (lengths in mm, angles in degrees) in the family
        /// document, inside the caller's open transaction: layers become subcategories, boxes,
        /// cylinders and collars extrusions, circles, arcs and polylines model curves on their
        /// layer, and connection points the CMagiConnectors of ConList. Returns false when a
        /// primitive failed; its error goes to the journal and the others are still built.
        /// </summary>
        public unsafe bool createGeometry(CGmModel* gmModel)
        {
            Unit unit = new Unit();
            bool result = true;
            m_conList.Clear();
            for (int i = 0; i < gmModel->layerCount; i++)
            {
                QMDLayer layer = new QMDLayer();
                layer.subCategoryName = new string(gmModel->layer[i].name);
                layer.subCategory(m_revit, m_familyDocument);
                result &= builderSucceeded(layer);
            }
            for (int i = 0; i < gmModel->boxCount; i++)
            {
                result &= createBox(gmModel->box + i, unit);
            }
            for (int i = 0; i < gmModel->cylCount; i++)
            {
                qmd_cyl* cyl = gmModel->cyl + i;
                QMDCylinder cylinder = new QMDCylinder();
                cylinder.BasePoint = toFeet(unit, cyl->x, cyl->y, cyl->z);
                cylinder.Normal = new XYZ(cyl->nx, cyl->ny, cyl->nz);
                cylinder.Diameter = unit.mmTofeet(cyl->diameter);
                cylinder.Height = unit.mmTofeet(cyl->height);
                cylinder.FaceThickness = unit.mmTofeet(cyl->faceThickness);
                cylinder.Cylinder(m_revit, m_familyDocument, cyl->geomType);
                result &= builderSucceeded(cylinder);
            }
            for (int i = 0; i < gmModel->cccollarCount; i++)
            {
                qmd_cccollar* cccollar = gmModel->cccollar + i;
                QMDCCCollar collar = new QMDCCCollar();
                collar.BasePointMain = toFeet(unit, cccollar->mx, cccollar->my, cccollar->mz);
                collar.NormalMain = new XYZ(cccollar->mnx, cccollar->mny, cccollar->mnz);
                collar.BasePointBranch = toFeet(unit, cccollar->bx, cccollar->by, cccollar->bz);
                collar.NormalBranch = new XYZ(cccollar->bnx, cccollar->bny, cccollar->bnz);
                collar.DiameterMain = unit.mmTofeet(cccollar->diameterMain);
                collar.DiameterBranch = unit.mmTofeet(cccollar->diameterBranch);
                collar.FaceThickness = unit.mmTofeet(cccollar->faceThickness);
                collar.CCCollar(m_revit, m_familyDocument);
                result &= builderSucceeded(collar);
            }
            for (int i = 0; i < gmModel->circleCount; i++)
            {
                qmd_circle* circle = gmModel->circle + i;
                QMDCircle curve = new QMDCircle();
                curve.BasePoint = toFeet(unit, circle->x, circle->y, circle->z);
                curve.Normal = new XYZ(circle->nx, circle->ny, circle->nz);
                curve.radius = unit.mmTofeet(circle->radius);
                curve.subCategoryName = new string(circle->layer);
                curve.circle(m_revit, m_familyDocument);
                result &= builderSucceeded(curve);
            }
            for (int i = 0; i < gmModel->circular_arcCount; i++)
            {
                qmd_circular_arc* arc = gmModel->circular_arc + i;
                QMDCircularArc curve = new QMDCircularArc();
                curve.BasePoint = toFeet(unit, arc->x, arc->y, arc->z);
                curve.Normal = new XYZ(arc->nx, arc->ny, arc->nz);
                curve.baseAxis = new XYZ(arc->ax, arc->ay, arc->az);
                curve.radius = unit.mmTofeet(arc->radius);
                curve.startAngle = toRadians(unit, arc->startAngle);
                curve.endAngle = toRadians(unit, arc->endAngle);
                curve.subCategoryName = new string(arc->layer);
                curve.arc(m_revit, m_familyDocument);
                result &= builderSucceeded(curve);
            }
            for (int i = 0; i < gmModel->elliptical_arcCount; i++)
            {
                qmd_elliptical_arc* arc = gmModel->elliptical_arc + i;
                QMDEllipticalArc curve = new QMDEllipticalArc();
                curve.BasePoint = toFeet(unit, arc->x, arc->y, arc->z);
                curve.Normal = new XYZ(arc->nx, arc->ny, arc->nz);
                curve.baseAxis = new XYZ(arc->ax, arc->ay, arc->az);
                curve.radiusX = unit.mmTofeet(arc->radiusX);
                curve.radiusY = unit.mmTofeet(arc->radiusY);
                curve.startAngle = toRadians(unit, arc->startAngle);
                curve.endAngle = toRadians(unit, arc->endAngle);
                curve.subCategoryName = new string(arc->layer);
                curve.ellipticalarc(m_revit, m_familyDocument);
                result &= builderSucceeded(curve);
            }
            for (int i = 0; i < gmModel->polylineCount; i++)
            {
                qmd_polyline* polyline = gmModel->polyline + i;
                // Each pair of neighbouring points is one segment; the polyline is open.
                for (int j = 1; j < polyline->pointCount; j++)
                {
                    QMDPolyLineSegment segment = new QMDPolyLineSegment();
                    segment.startPoint = toFeet(unit, polyline->point[j - 1].x, polyline->point[j - 1].y, polyline->point[j - 1].z);
                    segment.endPoint = toFeet(unit, polyline->point[j].x, polyline->point[j].y, polyline->point[j].z);
                    segment.subCategoryName = new string(polyline->layer);
                    segment.polyLineSegment(m_revit, m_familyDocument);
                    result &= builderSucceeded(segment);
                }
            }
            for (int i = 0; i < gmModel->connectionpointCount; i++)
            {
                qmd_connectionpoint* point = gmModel->connectionpoint + i;
                CMagiConnector connector = new CMagiConnector();
                // The spherical values, type and sizes stay as the model gives them (mm and
                // degrees); the vectors are in feet. Theta is measured from +Z, phi from +X about
                // Z.
                connector.ConTypeID = point->id;
                connector.ConLocR = point->locR;
                connector.ConcLocTheta = point->locTheta;
                connector.ConcLocPhi = point->locPhi;
                connector.ConcDirTheta = point->dirTheta;
                connector.ConcDirPhi = point->dirPhi;
                connector.ConcTypeCode = point->typeCode;
                connector.Dim1 = point->dim1;
                connector.Dim2 = point->dim2;
                connector.Dim3 = point->dim3;
                connector.Origin = sphericalToXYZ(unit.mmTofeet(point->locR), toRadians(unit, point->locTheta), toRadians(unit, point->locPhi));
                connector.Direction = sphericalToXYZ(1.0, toRadians(unit, point->dirTheta), toRadians(unit, point->dirPhi));
                // The normal is the direction turned a quarter turn up, towards +Z, in its
                // vertical plane: a horizontal direction gets +Z.
                connector.Normal = sphericalToXYZ(1.0, toRadians(unit, point->dirTheta) - unit.PI / 2.0, toRadians(unit, point->dirPhi));
                m_conList.Add(connector);
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// A box has no builder of its own: its rectangle, length along the axis and width along
        /// normal x axis from the base point, is extruded as a solid by its height along the
        /// normal, on the subcategory its layer names.
        /// </summary>
        private unsafe bool createBox(qmd_box* box, Unit unit)
        {
            try
            {
                XYZ origin = toFeet(unit, box->x, box->y, box->z);
                XYZ normal = new XYZ(box->nx, box->ny, box->nz).Normalize();
                XYZ axis = new XYZ(box->ax, box->ay, box->az).Normalize();
                XYZ length = axis.Multiply(unit.mmTofeet(box->length));
                XYZ width = normal.CrossProduct(axis).Multiply(unit.mmTofeet(box->width));
                XYZ[] corners = { origin, origin.Add(length), origin.Add(length).Add(width), origin.Add(width) };
                CurveArray loop = new CurveArray();
                for (int i = 0; i < corners.Length; i++)
                {
                    loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % corners.Length]));
                }
                CurveArrArray profile = new CurveArrArray();
                profile.Append(loop);
                Plane plane = Welvidor.RevitAPI.Geometry.PlaneExtension.Create(normal, origin, m_familyDocument);
                SketchPlane sketchPlane = SketchPlane.Create(m_familyDocument, plane);
                Extrusion body = m_familyDocument.FamilyCreate.NewExtrusion(true, profile, sketchPlane, unit.mmTofeet(box->height));
                string layer = new string(box->layer);
                if (layer.Length > 0)
                {
                    body.Subcategory = m_familyDocument.OwnerFamily.FamilyCategory.SubCategories[layer];
                }
                return true;
            }
            catch (Exception ex)
            {
                m_revit.WriteJournalComment("GmModelToRfa/Unexpected exceptions occur When Creating box : " + ex.ToString(), true);
                return false;
            }
        }

        /// <summary>
        /// The builders keep their failures in errCount and errInfo; a failed one's errors go to
        /// the journal.
        /// </summary>
        private bool builderSucceeded(QMDBase builder)
        {
            if (builder.errCount == 0)
            {
                return true;
            }
            m_revit.WriteJournalComment(builder.errInfo, true);
            return false;
        }

        private static XYZ toFeet(Unit unit, double x, double y, double z)
        {
            return new XYZ(unit.mmTofeet(x), unit.mmTofeet(y), unit.mmTofeet(z));
        }

        private static double toRadians(Unit unit, double degrees)
        {
            return degrees * unit.PI / 180.0;
        }

        /// <summary>
        /// The point at distance r, theta from +Z and phi from +X about Z (radians).
        /// </summary>
        private static XYZ sphericalToXYZ(double r, double theta, double phi)
        {
            return new XYZ(r * Math.Sin(theta) * Math.Cos(phi), r * Math.Sin(theta) * Math.Sin(phi), r * Math.Cos(theta));
        }

        #region "IDisposable Support"
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                cleanup();
            }
        }

        /// <summary>Release all resources used by this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }
        #endregion
    }
}
