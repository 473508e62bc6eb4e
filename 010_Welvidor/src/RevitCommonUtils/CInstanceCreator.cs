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
        /// Turns the instance by angle (radians) about the axis through its location point. Runs in the caller's
        /// transaction. Returns false when the axis has no length.
        /// </summary>
        public static bool rotateInstance(FamilyInstance instance, XYZ axis, double angle)
        {
            if (axis.IsZeroLength())
            {
                return false;
            }
            XYZ origin = ((LocationPoint)instance.Location).Point;
            ElementTransformUtils.RotateElement(instance.Document, instance.Id, Line.CreateUnbound(origin, axis), angle);
            return true;
        }

        /// <summary>
        /// Turns the instance about its location point so that its first two duct connectors point as the two given
        /// connectors do (those of a bend the instance is put into): first the plane of its connectors onto the plane
        /// of theirs, then its first connector onto the first one. Returns false when either pair does not span a
        /// plane.
        /// </summary>
        public static bool rotateInstance(FamilyInstance instance, List<Connector> connectors)
        {
            List<Connector> own = instance.MEPModel?.ConnectorManager?.Connectors.Cast<Connector>().Where(c => c.Domain == Domain.DomainHvac).ToList();
            if (connectors == null || connectors.Count < 2 || own == null || own.Count < 2)
            {
                return false;
            }
            XYZ targetNormal = connectors[0].CoordinateSystem.BasisZ.CrossProduct(connectors[1].CoordinateSystem.BasisZ);
            XYZ ownNormal = own[0].CoordinateSystem.BasisZ.CrossProduct(own[1].CoordinateSystem.BasisZ);
            if (targetNormal.IsZeroLength() || ownNormal.IsZeroLength())
            {
                return false;
            }
            XYZ axis = ownNormal.CrossProduct(targetNormal);
            if (!axis.IsZeroLength())
            {
                rotateInstance(instance, axis, ownNormal.AngleTo(targetNormal));
            }
            else if (ownNormal.DotProduct(targetNormal) < 0)
            {
                rotateInstance(instance, own[0].CoordinateSystem.BasisZ, Math.PI);
            }
            XYZ first = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Domain == Domain.DomainHvac).CoordinateSystem.BasisZ;
            double angle = first.AngleOnPlaneTo(connectors[0].CoordinateSystem.BasisZ, targetNormal.Normalize());
            if (Math.Abs(angle) > 1e-9)
            {
                rotateInstance(instance, targetNormal, angle);
            }
            return true;
        }

        /// <summary>Moves the instance so that its location point is at point. Runs in the caller's transaction.</summary>
        public static bool moveTo(FamilyInstance instance, XYZ point)
        {
            LocationPoint location = instance.Location as LocationPoint;
            if (location == null)
            {
                return false;
            }
            ElementTransformUtils.MoveElement(instance.Document, instance.Id, point - location.Point);
            return true;
        }
    }
}
