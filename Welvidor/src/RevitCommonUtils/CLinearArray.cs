/*
 * Builds a Revit linear array of a nested element inside a family document and ties it to family
 * parameters so the array can flex. A caller constructs the object with the document, source
 * element, translation, count and views. It then sets the optional parameter and reference-plane
 * properties and calls create. create makes the array, adds a per-array gap length parameter with
 * a formula, and dimensions a copied member to each lock plane perpendicular to the array
 * direction. The private helpers read the stored document, count, translation and properties, so
 * those properties must be set before create runs. The static readers find array members by
 * reading each member element as a group.
 */
using System;
using System.Globalization;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI; 
using Welvidor.RevitAPI;
using System.Drawing;
using Welvidor.RevitAPI.Element;
namespace Welvidor.RevitCommonUtils
{
    public class CLinearArray
    {
        /// <summary>
        /// Walks every original member id and keeps the last one, then reads that element as a
        /// Group and again keeps the last of its member ids. The result is that element as a
        /// FamilyInstance, or null when it is absent or of another type. So the "first" member here
        /// is the last id in each enumeration.
        /// </summary>
        public static FamilyInstance getFirstMember(LinearArray arrayInstance)
        {
            FamilyInstance familyFirstMember;
            Element sourceEle;
            ElementId sourceId = null;
            foreach (ElementId instanceId in arrayInstance.GetOriginalMemberIds())
            {
                sourceId = instanceId;
            }
            sourceEle = arrayInstance.Document.GetElement(sourceId);
            Group group = sourceEle as Group;

            ElementId memberId = null;
            foreach (ElementId instanceId in group.GetMemberIds())
            {
                memberId = instanceId;
            }
            
            Element element = arrayInstance.Document.GetElement(memberId);
            familyFirstMember = null;
            if (element != null)
            {
                familyFirstMember = element as FamilyInstance;
            }
            return (familyFirstMember);
        }
        /// <summary>
        /// Same lookup as getFirstMember, but it starts from the copied members and takes the first
        /// copied id, since the loop breaks at once. Within that group the last member id is still
        /// used. create dimensions this member to the lock planes.
        /// </summary>
        public static FamilyInstance getSecondMember(LinearArray arrayInstance)
        {
            FamilyInstance familyMember;
            Element sourceEle;
            ElementId sourceId = null;
            
            foreach (ElementId elementid in arrayInstance.GetCopiedMemberIds())
            {
                {
                    sourceId = elementid;
                    break;
                }
            }
            sourceEle = arrayInstance.Document.GetElement(sourceId);
            Group group = sourceEle as Group;
            ElementId memberId = null;
            foreach (ElementId instanceId in group.GetMemberIds())
            {
                memberId = instanceId;
            }
            Element element = arrayInstance.Document.GetElement(memberId);
            familyMember = null;
            if (element != null)
            {
                familyMember = element as FamilyInstance;
            }
            return (familyMember);
        }
        /// <summary>
        /// Takes the last copied member id instead of the first, then the last member of that
        /// group, as getFirstMember does.
        /// </summary>
        public static FamilyInstance getLastMember(LinearArray arrayInstance)
        {
            FamilyInstance familyMember;
            Element sourceEle;
            ElementId sourceId = null;
            
            foreach(ElementId elementid in arrayInstance.GetCopiedMemberIds())
            {
                sourceId = elementid;
            }
            sourceEle = arrayInstance.Document.GetElement(sourceId);
            Group group = sourceEle as Group;
            
            ElementId memberId = null;
            foreach (ElementId instanceId in group.GetMemberIds())
            {
                memberId = instanceId;
            }
            Element element = arrayInstance.Document.GetElement(memberId);
            familyMember = null;
            if (element != null)
            {
                familyMember = element as FamilyInstance;
            }
            return (familyMember);
        }
        /// <summary>
        /// Passed as the final flag of ForgeCalls.FamilyManager_AddParameter whenever the gap and
        /// dimension parameters are added.
        /// </summary>
        public bool isArrayInSubModel { get; set; } = false;
        /// <summary>
        /// When set, create labels the array's member count with it, and addMemberGapFormula uses
        /// its name as the gap formula's divisor term.
        /// </summary>
        public FamilyParameter numberOfMembersParameter { get; set; }
        /// <summary>
        /// Its name is the numerator of the gap formula; when it is null, the gap gets a fixed
        /// value or is left alone instead.
        /// </summary>
        public FamilyParameter totalArrayLengthParameter { get; set; }
        public ReferencePlane sourceElemHostRefPlane { get; set; }
        /// <summary>
        /// create checks both lock planes; each one whose normal is parallel to the array direction
        /// gets a driven dimension to the second member.
        /// </summary>
        public ReferencePlane sourceElemLock1RefPlane { get; set; }
        public ReferencePlane sourceElemLock2RefPlane { get; set; }
        public ElementId arrayInstanceId { get { return m_arrayInstanceId; } }
        /// <summary>
        /// Looks the parameter up by name and adds a Length parameter in the given group only if it
        /// is absent, so repeated calls reuse it. The value is then set, and a formula set later
        /// overrides it. The returned parameter may be null, and then no value is set.
        /// </summary>
        private FamilyParameter addGeometryLengthParameter(double geometryLengthValue, string parameterName, ForgeTypeId group, bool isIns)
        {
            FamilyParameter familyParameter = null;
            familyParameter = m_document.FamilyManager.get_Parameter(parameterName);
            if (familyParameter == null)
            {
                familyParameter = ForgeCalls.FamilyManager_AddParameter(m_document.FamilyManager,
                                                            parameterName,
                                                            group,
                                                            FParameterType.GetId("Length"),
                                                            isIns);
            }
            if (familyParameter != null)
            {
                m_document.FamilyManager.Set(familyParameter, geometryLengthValue);
            }
            GC.KeepAlive(this);
            return (familyParameter);
        }
        /// <summary>
        /// Gets or adds a Length parameter under PG_GEOMETRY, then labels the dimension with it and
        /// sets its value, which makes the dimension parameter-driven. A null dimension or
        /// parameter skips the labeling. The result is always true.
        /// </summary>
        private bool addDimensionParameter(Dimension dim, double geometryLengthValue, string parameterName)
        {
            FamilyParameter familyParameter = null;
            familyParameter = m_document.FamilyManager.get_Parameter(parameterName);
            if (familyParameter == null)
            {
                familyParameter = ForgeCalls.FamilyManager_AddParameter(m_document.FamilyManager,
                                                    parameterName,
                                                    FBuiltInParameterGroup.GetId("PG_GEOMETRY"),
                                                    FParameterType.GetId("Length"),
                                                    isArrayInSubModel);
            }
            if (dim != null && familyParameter != null)
            {
                dim.FamilyLabel = familyParameter;
                m_document.FamilyManager.Set(familyParameter, geometryLengthValue);
            }
            GC.KeepAlive(this);
            return (true);
        }
        /// <summary>
        /// Add dimension parameter based on other distance dimension pareameter value 
        /// </summary>
        private bool addParameterFormula(string parameterName, double distanceParameterFactor, string distanceBetweenTwoMembersParameterName)
        {
            FamilyParameter familyParameter = null;
            familyParameter = m_document.FamilyManager.get_Parameter(parameterName);
            if (familyParameter != null)
            {
                // The formula is the other parameter's name times the factor, formatted with the
                // invariant culture so the decimal mark is a point under any locale;
                // "ArrayGap4521" with 1.0 gives "ArrayGap4521*1". Nothing happens if the target
                // parameter does not exist yet, so it must be added first.
                String distanceParameterFomula = distanceBetweenTwoMembersParameterName + "*" +
                                                 Convert.ToString(distanceParameterFactor, CultureInfo.InvariantCulture);
                m_document.FamilyManager.SetFormula(familyParameter, distanceParameterFomula);
            }
            GC.KeepAlive(this);
            return (true);
        }
        // adds member gap parameter for the linear array
        private bool addMemberGapFormula(string parameterNameMmeberGap)
        {
            FamilyParameter familyParameter = null;
            Exception exception = null;
            string memberGapFormula = null;
            try
            {
                familyParameter = m_document.FamilyManager.get_Parameter(parameterNameMmeberGap);
                // The gap definition depends on which parameters exist. With both total length and
                // count parameters the gap is total/(count-1), e.g. "Length/(Count-1)". With only
                // the total, the count is baked in from m_numberOfMembers. With neither, the gap
                // is a fixed value. A count parameter without a total-length parameter leaves the
                // gap unchanged.
                if (familyParameter != null && this.totalArrayLengthParameter != null && this.numberOfMembersParameter != null)
                {
                    memberGapFormula = this.totalArrayLengthParameter.Definition.Name + "/(" +
                                       this.numberOfMembersParameter.Definition.Name + "-1)";
                    m_document.FamilyManager.SetFormula(familyParameter, memberGapFormula);
                }
                else if (familyParameter != null && this.totalArrayLengthParameter != null && this.numberOfMembersParameter == null)
                {
                    // Five members give four intervals, so the formula reads "<total> / 4".
                    int numberOfMembers = m_numberOfMembers - 1;
                    String memberGapFormulaInOneStep = this.totalArrayLengthParameter.Definition.Name + " / " +
                                                       Convert.ToString(numberOfMembers, CultureInfo.InvariantCulture);
                    m_document.FamilyManager.SetFormula(familyParameter, memberGapFormulaInOneStep);
                }
                else if (familyParameter != null && this.totalArrayLengthParameter == null && this.numberOfMembersParameter == null)
                {
                    // With no driving parameters, the gap keeps the translation's length in feet.
                    m_document.FamilyManager.Set(familyParameter, m_arrayTranslation.GetLength());
                }
            }
            catch (Exception ee)
            {
                exception = ee;
                // Failures are traced and swallowed, and the method still returns true, so create
                // goes on to dimensioning.
                StaticUtils.traceError(m_document.Application, "CLinearArray::create() exception: " + exception.Message);
            }
            GC.KeepAlive(this);
            return (true);
        }
        /// <summary>
        /// Ties a member to a reference plane through the member's visible axis line. It makes an
        /// alignment when the member point sits on the plane. Otherwise it makes a labeled linear
        /// dimension whose parameter gets a formula from another distance parameter.
        /// </summary>
        private bool addDimInsToRefPlaneByAxisLine(FamilyInstance familyInstance, ReferencePlane referencePlaneArrDir, XYZ axisLineDirection, View view, double orthoDistance, string orthoDistanceParameterName, double distanceParameterFactor, string distanceBetweenTwoMembersParameterName)
        {
            LocationPoint memberPnt = null;
            Line modelLineMemberPnt = null;
            ReferenceArray refArr = null;
            memberPnt = familyInstance.Location as LocationPoint;
            // Regenerates before searching geometry so the newly arrayed member's model lines
            // exist at their current positions.
            m_document.Regenerate();
            modelLineMemberPnt = CQmdToRfaUtils.getVisibleModelLine(familyInstance, axisLineDirection, memberPnt.Point);
            refArr = new ReferenceArray();
            refArr.Append(referencePlaneArrDir.GetReference());
            refArr.Append(modelLineMemberPnt.Reference);
            XYZ line_point_1 = memberPnt.Point;
            // The dimension line runs from the member point to its perpendicular foot on the
            // plane, so its length is the point's distance to the plane.
            XYZ line_point_2 = CQmdToRfaUtils.projectToPlane(referencePlaneArrDir.GetPlane(), line_point_1);
            // Below 0.002625 feet the point is taken to lie on the plane and there is no length to
            // dimension, so the axis line is locked to the plane by an alignment instead.
            if (line_point_1.DistanceTo(line_point_2) < 0.002625)
            {
                m_document.FamilyCreate.NewAlignment(view, referencePlaneArrDir.GetReference(),
                                                            modelLineMemberPnt.Reference);
                GC.KeepAlive(this);
                return true;
            }
            else
            {
                var line = Line.CreateBound(line_point_1, line_point_2);
                var dimType = CElementIter.findDimensionType(m_document, DimensionStyleType.Linear);
                Dimension dim = m_document.FamilyCreate.NewLinearDimension(view, line, refArr, dimType);
                // Regenerates so the new dimension is in place before labeling. Labeling first
                // sets the measured distance, then the formula replaces that value with the driven
                // one; this order matters because addParameterFormula needs the parameter to
                // exist.
                m_document.Regenerate();
                addDimensionParameter(dim, orthoDistance, orthoDistanceParameterName);
                addParameterFormula(orthoDistanceParameterName, distanceParameterFactor, distanceBetweenTwoMembersParameterName);
                return true;
            }
        }
        /// <summary>
        /// A linear array of numberOfMembers copies of sourceElement (a nested family instance or group),
        /// translation apart (feet), anchored at anchorMember, in the family document with its views.
        /// </summary>
        internal CLinearArray(Document document, Element sourceElement, XYZ arrayTranslation, ArrayAnchorMember anchorMember, int numberOfMembers, CRfaView rfaViews)
        {
            m_document = document;
            m_sourceElement = sourceElement;
            m_arrayTranslation = arrayTranslation;
            m_arrayAnchorMember = anchorMember;
            m_numberOfMembers = numberOfMembers;
            m_rfaViews = rfaViews;
        }

        /// <summary>
        /// Makes the Revit linear array (LinearArray.Create in the view the translation lies in) and keeps it in
        /// m_arrayInstance / m_arrayInstanceId; labels its member count with numberOfMembersParameter, adds the
        /// member gap parameter "ArrayGap&lt;id&gt;" (addGeometryLengthParameter) with its formula from the total
        /// length and count (addMemberGapFormula), and dimensions the second member to the source's lock
        /// reference planes by its axis line, driven by the gap (addDimInsToRefPlaneByAxisLine). False on
        /// failure (traced).
        /// </summary>
        public bool create()
        {
            try
            {
                // A translation with no vertical component lies in the plan view's plane; any
                // other translation, including a vertical one, is arrayed in the front view.
                View view = Math.Abs(m_arrayTranslation.Normalize().Z) < 1e-9 ? m_rfaViews.planView : m_rfaViews.frontView;
                m_arrayInstance = LinearArray.Create(m_document, view, m_sourceElement.Id, m_numberOfMembers, m_arrayTranslation, m_arrayAnchorMember);
                // The id is stored right after creation, so it stays set even if a later step
                // throws and create returns false.
                m_arrayInstanceId = m_arrayInstance.Id;
                if (numberOfMembersParameter != null)
                {
                    m_arrayInstance.Label = numberOfMembersParameter;
                }
                // The gap parameter name includes the array's element id value, e.g. id 4521 gives
                // "ArrayGap4521", so each array in the family gets its own parameter.
                string gapName = "ArrayGap" + m_arrayInstanceId.Value;
                // The parameter is added with the translation length as its value first;
                // addMemberGapFormula may then replace that value with a formula.
                addGeometryLengthParameter(m_arrayTranslation.GetLength(), gapName, FBuiltInParameterGroup.GetId("PG_GEOMETRY"), isArrayInSubModel);
                addMemberGapFormula(gapName);
                XYZ direction = m_arrayTranslation.Normalize();
                foreach (ReferencePlane lockPlane in new[] { sourceElemLock1RefPlane, sourceElemLock2RefPlane })
                {
                    // Only a lock plane whose normal is parallel or antiparallel to the array
                    // direction (|dot| within 1e-9 of 1) measures distance along the array, so
                    // only such planes are dimensioned.
                    if (lockPlane != null && Math.Abs(lockPlane.Normal.DotProduct(direction)) > 1 - 1e-9)
                    {
                        FamilyInstance second = getSecondMember(m_arrayInstance);
                        // Perpendicular distance from the second member's point to the plane: the
                        // offset from a point on the plane (FreeEnd), projected on the unit
                        // normal.
                        double distance = Math.Abs(((LocationPoint)second.Location).Point.Subtract(lockPlane.FreeEnd).DotProduct(lockPlane.Normal));
                        // The axis line is horizontal and perpendicular to the direction, e.g. Z ×
                        // (1,0,0) = (0,1,0); a vertical direction has a zero cross product with Z,
                        // so X is used. The parameter name is gapName plus the plane's name, and
                        // its formula is gapName*1, which keeps that distance equal to the gap.
                        addDimInsToRefPlaneByAxisLine(second, lockPlane, direction.CrossProduct(XYZ.BasisZ).IsZeroLength() ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(direction).Normalize(), view, distance, gapName + "_" + lockPlane.Name, 1.0, gapName);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is traced, and the caller gets false.
                StaticUtils.traceError(m_document.Application, "CLinearArray::create() exception: " + ex.Message);
                return false;
            }
        }

        private Document m_document;
        /// <summary>
        /// The element that LinearArray.Create copies.
        /// </summary>
        private Element m_sourceElement;
        /// <summary>
        /// Translation between neighbouring members, in feet. Its length is the default gap, and
        /// its direction picks the view and the lock planes.
        /// </summary>
        private XYZ m_arrayTranslation;
        private ArrayAnchorMember m_arrayAnchorMember;
        /// <summary>
        /// Member count passed to LinearArray.Create, and baked into the gap formula when no count
        /// parameter exists.
        /// </summary>
        private int m_numberOfMembers;
        private CRfaView m_rfaViews;
        /// <summary>
        /// Set only by create; it is null before create runs.
        /// </summary>
        private LinearArray m_arrayInstance;
        private ElementId m_arrayInstanceId;
    }
}
