using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Places instances of a family symbol at the points the user picks in the active view.
    /// </summary>
    public class CInstanceCreator
    {
        private Application m_app;
        private UIDocument m_uiDoc;
        private FamilySymbol m_symbol;

        public CInstanceCreator(Application app, UIDocument uiDoc, FamilySymbol symbol)
        {
            m_app = app;
            m_uiDoc = uiDoc;
            m_symbol = symbol;
        }

        /// <summary>
        /// Asks for insertion points until the user presses Esc, or for one point only. Each instance
        /// is placed on the level of the active plan view in a transaction of its own. Returns the
        /// placed instances, an empty list when the user cancelled at once.
        /// </summary>
        public List<Element> placeInstances(bool oneInstanceOnly = false)
        {
            List<Element> instances = new List<Element>();
            Document doc = m_uiDoc.Document;
            ViewPlan plan = m_uiDoc.ActiveView as ViewPlan;
            Level level = plan != null ? plan.GenLevel : null;
            while (true)
            {
                XYZ point = null;
                try
                {
                    point = m_uiDoc.Selection.PickPoint("Pick the insertion point of " + m_symbol.Name);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    break;
                }

                using (Transaction transaction = new Transaction(doc, "Place " + m_symbol.Name))
                {
                    transaction.Start();
                    if (!m_symbol.IsActive)
                    {
                        m_symbol.Activate();
                    }
                    FamilyInstance instance = level != null
                        ? doc.Create.NewFamilyInstance(point, m_symbol, level, StructuralType.NonStructural)
                        : doc.Create.NewFamilyInstance(point, m_symbol, StructuralType.NonStructural);
                    transaction.Commit();
                    instances.Add(instance);
                }

                if (oneInstanceOnly)
                {
                    break;
                }
            }
            return instances;
        }

        /// <summary>
        /// Turns the instance about its location point so that its own x axis (hand orientation)
        /// points along direction and its own z axis along normal; neither needs to be a unit
        /// vector. Runs in the caller's transaction. Returns false when a vector has no length.
        /// </summary>
        public static bool rotateInstance(FamilyInstance instance, XYZ direction, XYZ normal)
        {
            if (direction.IsZeroLength() || normal.IsZeroLength())
            {
                return false;
            }
            Document doc = instance.Document;
            XYZ origin = ((LocationPoint)instance.Location).Point;
            XYZ up = instance.HandOrientation.CrossProduct(instance.FacingOrientation);
            XYZ axis = up.CrossProduct(normal.Normalize());
            if (!axis.IsZeroLength())
            {
                ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateUnbound(origin, axis), up.AngleTo(normal));
            }
            else if (up.DotProduct(normal) < 0)
            {
                ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateUnbound(origin, instance.HandOrientation), Math.PI);
            }
            double angle = instance.HandOrientation.AngleOnPlaneTo(direction, normal);
            if (Math.Abs(angle) > 1e-9)
            {
                ElementTransformUtils.RotateElement(doc, instance.Id, Line.CreateUnbound(origin, normal), angle);
            }
            return true;
        }
    
        /// <summary>
        /// Turns the instance about the axis through its location point by the angle (radians).
        /// </summary>
        public static bool rotateInstance(FamilyInstance instance, XYZ axis, double angle)
        {
            if (axis == null || axis.IsZeroLength())
            {
                return false;
            }
            XYZ origin = ((LocationPoint)instance.Location).Point;
            ElementTransformUtils.RotateElement(instance.Document, instance.Id, Line.CreateUnbound(origin, axis), angle);
            return true;
        }

        /// <summary>
        /// Turns the instance about its location point so that its two end connectors point along the
        /// two target connectors (the first end along the first target). False when the instance or the
        /// targets have not two ends that span a plane.
        /// </summary>
        public static bool rotateInstance(FamilyInstance instance, List<Connector> targets)
        {
            List<Connector> ends = instance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End).ToList();
            if (targets == null || targets.Count != 2 || ends == null || ends.Count != 2)
            {
                return false;
            }
            XYZ targetNormal = targets[0].CoordinateSystem.BasisZ.CrossProduct(targets[1].CoordinateSystem.BasisZ);
            XYZ normal = ends[0].CoordinateSystem.BasisZ.CrossProduct(ends[1].CoordinateSystem.BasisZ);
            if (targetNormal.IsZeroLength() || normal.IsZeroLength())
            {
                return false;
            }
            XYZ axis = normal.CrossProduct(targetNormal);
            if (!axis.IsZeroLength())
            {
                rotateInstance(instance, axis, normal.AngleTo(targetNormal));
            }
            else if (normal.DotProduct(targetNormal) < 0)
            {
                rotateInstance(instance, ends[0].CoordinateSystem.BasisZ, Math.PI);
            }
            instance.Document.Regenerate();
            XYZ first = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First(c => c.ConnectorType == ConnectorType.End).CoordinateSystem.BasisZ;
            double angle = first.AngleOnPlaneTo(targets[0].CoordinateSystem.BasisZ.Negate(), targetNormal.Normalize());
            return Math.Abs(angle) < 1e-9 || rotateInstance(instance, targetNormal, angle);
        }

        /// <summary>
        /// Moves the instance so that its location point is at the point.
        /// </summary>
        public static bool moveTo(FamilyInstance instance, XYZ point)
        {
            LocationPoint location = instance.Location as LocationPoint;
            if (location == null || point == null)
            {
                return false;
            }
            ElementTransformUtils.MoveElement(instance.Document, instance.Id, point.Subtract(location.Point));
            return true;
        }

        /// <summary>
        /// The point moved along the direction by the distance.
        /// </summary>
        public static XYZ move(XYZ point, XYZ direction, double distance)
        {
            return point.Add(direction.Normalize().Multiply(distance));
        }
}
}
