/*
 * Gathers the solids of one family instance and prepares them for meshing.
 * GeomObjectFromFamilyInstance fetches fine-detail geometry and hands it to
 * PrimtivesFromGeomObject, which recurses through GeomObjectFromGeomInstance into nested symbol
 * geometry and appends each solid to m_allSolids. FacesFromSolid then splits a solid's faces into
 * m_curverdFaces and m_planarFaces. TriangleOneToFour and MidPoint refine mesh triangles, and
 * ProjectToFace pulls refined points back onto a face. The three lists are shared state and must
 * exist before these methods run, since they only append to them.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

namespace Welvidor.RevitCommonUtils
{
    public class CElementToGmModel
    {
        Application  m_application;
        Document m_document;
        FamilyInstance m_familyInstance;
        private List<Solid> m_allSolids;
	    private List<Face> m_planarFaces;
	    private List<Face> m_curverdFaces;
        private double m_FT_TO_MM;

        /// <summary>
        /// Fine detail gives the fullest geometry. ComputeReferences makes the returned faces carry
        /// references.
        /// </summary>
        private void GeomObjectFromFamilyInstance()
        {
            Options opt = null;
            GeometryElement geomElem = null;

            opt = m_application.Create.NewGeometryOptions();
            opt.DetailLevel = ViewDetailLevel.Fine;
            opt.ComputeReferences = true;

            geomElem = m_familyInstance.get_Geometry(opt);
            PrimtivesFromGeomObject(geomElem);
        }
    
        /// <summary>
        /// Dispatches on the runtime type name, not on is-checks. Objects that match neither test,
        /// such as curves, points or meshes, are skipped. The enumerator is disposed in finally
        /// even if a cast or recursion throws.
        /// </summary>
        private void PrimtivesFromGeomObject(IEnumerable<GeometryObject> geomObjects)
        {
            GeometryObject geomObj = null;
            GeometryInstance instance = null;
            Solid solid = null;
            String objTypeFullName;

            solid = null;
            geomObj = null;

            IEnumerator<GeometryObject> enumerator = geomObjects.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                        geomObj = enumerator.Current;
                    objTypeFullName = geomObj.GetType().Name;
                    // "Instance" must appear after index 0, e.g. "GeometryInstance" gives 8. A
                    // name must start with "Solid" to be collected.
                    if (objTypeFullName.IndexOf("Instance") > (0))
                    {
                        instance = (GeometryInstance)geomObj;
                        GeomObjectFromGeomInstance(geomObj);
                    }
                    else if ((objTypeFullName.IndexOf("Solid") == (0)))
                    {
                        solid = null;
                        solid = (Solid)geomObj;
                        m_allSolids.Add(solid);
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Nested instances recurse again through PrimtivesFromGeomObject. SymbolGeometry is in the
        /// symbol's own coordinates, so solids found this way carry no instance transform.
        /// </summary>
        private void GeomObjectFromGeomInstance(GeometryObject geomObject)
        {
            GeometryInstance instance = null;
            GeometryElement instanceGeometryElement = null;

            instance = null;
            instanceGeometryElement = null;
            
            instance = (GeometryInstance)geomObject;
            instanceGeometryElement = instance.SymbolGeometry;
            PrimtivesFromGeomObject(instanceGeometryElement);
        }

        /// <summary>
        /// A face that is cyclic in either parameter direction, such as a cylinder's side, counts
        /// as curved. Every other face goes to the planar list, including curved faces that are not
        /// periodic.
        /// </summary>
        private void FacesFromSolid(Solid solid)
        {
    	    Face solidFace = null;

    	    solidFace = null;
            for (int i = 0; i < solid.Faces.Size; i++)
            {
                solidFace = solid.Faces[i];
           		if (solidFace.get_IsCyclic(0) || solidFace.get_IsCyclic(1))
                {
    				m_curverdFaces.Add(solidFace);
    			}
           		else
                {
    				m_planarFaces.Add(solidFace);
            	}
            }
            GC.KeepAlive(this);
    	}

	    /// <summary>
	    /// Splits a triangle into three corner triangles and one middle triangle built from the
	    /// edge midpoints. For (0,0,0),(2,0,0),(0,2,0), the midpoints are (1,0,0),(1,1,0),(0,1,0),
	    /// and all four results keep the original +Z winding.
	    /// </summary>
	    private List<MrvMeshTriangle> TriangleOneToFour(MrvMeshTriangle mrvMeshTriangle)
        {
		    List<MrvMeshTriangle> mTriSplit = null;
		    XYZ V1 = null, V2 = null, V3 = null, V12 = null, V23 = null, V31 = null;
		    MrvMeshTriangle meshTri = null;

		    mTriSplit = new List<MrvMeshTriangle>();
		    meshTri = null;
            V1 = new XYZ();
		    V1 = mrvMeshTriangle.GetVertex(0);	
            V2 = new XYZ();
		    V2 = mrvMeshTriangle.GetVertex(1);	
            V3 = new XYZ();
		    V3 = mrvMeshTriangle.GetVertex(2);	

            V12 = new XYZ();
		    V12 = MidPoint(V1, V2);
            V23 = new XYZ();
		    V23 = MidPoint(V2, V3);
            V31 = new XYZ();
		    V31 = MidPoint(V3, V1);

            meshTri = new MrvMeshTriangle();
			meshTri.SetVertex(0, V1);
			meshTri.SetVertex(1, V12);
			meshTri.SetVertex(2, V31);
			mTriSplit.Add(meshTri);
			
            meshTri = new MrvMeshTriangle();
			meshTri.SetVertex(0, V12);
			meshTri.SetVertex(1, V2);
			meshTri.SetVertex(2, V23);
			mTriSplit.Add(meshTri);
			
            meshTri = new MrvMeshTriangle();
			meshTri.SetVertex(0, V31); 
			meshTri.SetVertex(1, V23);
			meshTri.SetVertex(2, V3);
			mTriSplit.Add(meshTri);

            meshTri = new MrvMeshTriangle();
			meshTri.SetVertex(0, V12);
			meshTri.SetVertex(1, V23);
			meshTri.SetVertex(2, V31); 
			mTriSplit.Add(meshTri);

            GC.KeepAlive(this);
            return mTriSplit;
		}
		
	    /// <summary>
	    /// Computes pt0 + (pt1 - pt0) / 2. For example, (0,0,0) and (2,4,6) give (1,2,3).
	    /// </summary>
	    private XYZ MidPoint(XYZ pt0, XYZ pt1) {
		    XYZ offset = null;
		    XYZ midPoint = null;

            offset = new XYZ();
		    offset = pt1.Subtract(pt0);
		    offset = offset.Divide(2d);
            midPoint = new XYZ();
		    midPoint = pt0.Add(offset);

            GC.KeepAlive(this);
            return midPoint;
        }

        // Projection to original geometry to avoid projection errors
	    private XYZ ProjectToFace(Face face, XYZ pt) {
		    IntersectionResult projectedPt = null;
		    XYZ resultPt = null;
		    XYZ nullPt = null;

			// The fallback is a new point with the input's coordinates. It is returned when the
			// projection is missing, too far away or throws.
			nullPt = new XYZ(pt.X, pt.Y, pt.Z);

		    projectedPt = null;
		    resultPt = null;
            try 
		    {
                projectedPt = new IntersectionResult();
		        projectedPt = face.Project(pt);
    			
		        if (projectedPt != null)
                {
		            if (projectedPt.XYZPoint != null)
                    {
                        // The distance is in Revit internal units (feet), so 0.04 is about 12 mm.
                        // A projection at or beyond it leaves the point where it was.
                        double MAX_DISTANCE = 0.04;
				        if (projectedPt.Distance < MAX_DISTANCE)
                        {
					        resultPt = projectedPt.XYZPoint;
                            GC.KeepAlive(this);
                            return resultPt;
				        }
				        else 
                        {
                             GC.KeepAlive(this);
                             return nullPt;
				        }
                    }
                    else
                    {
				        GC.KeepAlive(this);
                        return nullPt;
                    }

		        }
		        else
                {
		            GC.KeepAlive(this);
                    return nullPt;
                }

            }
		    catch (Exception ex)
            {
			    // Failures are logged to the journal, not rethrown, so callers cannot tell a
			    // failed projection from one that was too far.
			    m_application.WriteJournalComment("CElementToGmModel::ProjectToFace exception:\n" + ex.ToString(), false);
                GC.KeepAlive(this);
                return nullPt;
		    }
        }
    }
}
