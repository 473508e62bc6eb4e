/*
 * Creates a short straight pipe at a random position in a document.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace Welvidor.RevitCommonUtils
{
    public class PipeUtils
    {
        /// <summary>
        /// Uses the first pipe type, piping system type and level each collector returns, so the
        /// result depends on collector order; a document without one of them gives InvalidElementId
        /// for it. The start has random whole coordinates from 0 to 999 in Revit's internal feet,
        /// and the pipe runs 20 feet along X, for example from (5, 7, 9) to (25, 7, 9).
        /// </summary>
        public static Pipe createNewPipe(Document document)
        {
            FilteredElementCollector pipeTypeCollector = new FilteredElementCollector(document);
            pipeTypeCollector.OfClass(typeof(PipeType));
            ElementId pipeTypeId = pipeTypeCollector.FirstElementId();

            FilteredElementCollector systemTypeCollector = new FilteredElementCollector(document);
            systemTypeCollector.OfClass(typeof(PipingSystemType));
            ElementId systemTypeId = systemTypeCollector.FirstElementId();

            FilteredElementCollector levelCollector = new FilteredElementCollector(document);
            levelCollector.OfClass(typeof(Level));
            ElementId levelId = levelCollector.FirstElementId();

            Random random = new Random();
            XYZ start = new XYZ(random.Next(1000), random.Next(1000), random.Next(1000));
            XYZ end = new XYZ(start.X + 20.0, start.Y, start.Z);
            return Pipe.Create(document, systemTypeId, pipeTypeId, levelId, start, end);
        }

        public PipeUtils()
        {
        }
    }
}
