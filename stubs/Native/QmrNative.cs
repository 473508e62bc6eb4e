// Stand-in for the maker's native C++ library: the accessors of the Revit-shaped product model (CQmodelRfa and its
// CQmr* items) that the managed code calls. Not the native library: they read the plain structs of QModel.cs.
namespace MagiQCore
{
	public static unsafe class QmrNative
	{
		public static CQmrSolid* getFirstSolid(CQmodelRfa* qmr) { return qmr->solidsCount > 0 ? qmr->solids : null; }
		public static CQmrSolid* getNextSolid(CQmrSolid* solid) { return solid->nextSolid; }
		public static CQmrSolid.solidTypeId getSolidType(CQmrSolid* solid) { return solid->type; }
		public static int getSolidId(CQmrSolid* solid) { return solid->id; }
		public static double getSolidLength(CQmrSolid* solid) { return solid->length; }
		public static CQmrIdArray* getSolidProfileIds(CQmrSolid* solid) { return &solid->profileIds; }
		public static int getSolidPathId(CQmrSolid* solid) { return solid->pathId; }

		public static int getIdCount(CQmrIdArray* ids) { return ids->idCount; }
		public static int getIdAt(CQmrIdArray* ids, int index) { return ids->id[index]; }

		/// <summary>The model's profile or path curve with the id; null when it has none.</summary>
		public static CQmrProfileCurve* findProfileCurve(CQmodelRfa* qmr, int id)
		{
			for (int i = 0; i < qmr->profileCurvesCount; i++)
				if (qmr->profileCurves[i].id == id)
					return qmr->profileCurves + i;
			return null;
		}

		public static int getProfileCurveId(CQmrProfileCurve* curve) { return curve->id; }
		public static bool isCircleProfile(CQmrProfileCurve* curve) { return curve->type == CQmrProfileCurve.curveTypeId.circle; }
		public static bool isEllipseProfile(CQmrProfileCurve* curve) { return curve->type == CQmrProfileCurve.curveTypeId.ellipse; }

		public static CQmrSubmodelRef* getFirstSubmodelRef(CQmodelRfa* qmr) { return qmr->submodelRefsCount > 0 ? qmr->submodelRefs : null; }
		public static CQmrSubmodelRef* getNextSubmodelRef(CQmrSubmodelRef* subModelRef) { return subModelRef->nextSubmodelRef; }
		public static int getSubmodelRefId(CQmrSubmodelRef* subModelRef) { return subModelRef->id; }
		public static int getSubmodelRefHostPlaneId(CQmrSubmodelRef* subModelRef) { return subModelRef->hostPlaneId; }

		public static CQmrCopyArray* getFirstCopyArray(CQmodelRfa* qmr) { return qmr->copyArraysCount > 0 ? qmr->copyArrays : null; }
		public static CQmrCopyArray* getNextCopyArray(CQmrCopyArray* copyArray) { return copyArray->nextCopyArray; }
		public static CQmrCopyArray.arrayTypeId getCopyArrayType(CQmrCopyArray* copyArray) { return copyArray->type; }
		public static int getCopyArrayItemId(CQmrCopyArray* copyArray) { return copyArray->itemId; }

		/// <summary>Copies the array's values into another (the next link too).</summary>
		public static void assignCopyArray(CQmrCopyArray* to, CQmrCopyArray* from) { *to = *from; }

		public static CQmrConnectionPoint* getFirstConnectionPoint(CQmodelRfa* qmr) { return qmr->connectors; }
		public static CQmrConnectionPoint* getNextConnectionPoint(CQmrConnectionPoint* point) { return point->nextConnectionPoint; }
		public static short getConnectionPointId(CQmrConnectionPoint* point) { return point->id; }
		public static bool isRoundConnection(CQmrConnectionPoint* point) { return point->shape == CQmrConnectionPoint.shapeTypeId.round; }
		public static bool isRectangularConnection(CQmrConnectionPoint* point) { return point->shape == CQmrConnectionPoint.shapeTypeId.rectangular; }
		public static double getConnectionDiameter(CQmrConnectionPoint* point) { return point->diameter; }
		public static double getConnectionWidth(CQmrConnectionPoint* point) { return point->width; }
		public static double getConnectionHeight(CQmrConnectionPoint* point) { return point->height; }
	}
}
