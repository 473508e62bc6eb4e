/*
 * Lets a pick operation accept only pipe segments whose piping system type appears in the list
 * given at construction. An empty or null list rejects every element, and references are never
 * pickable.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;

namespace BelviLix.Plugins.Revit.Filters;

    public class PipeFilter : ISelectionFilter
    {
        public PipeFilter(List<PipeSystemType> pipeSystemTypes)
        {
            PipeSystemTypes = pipeSystemTypes;
        }

        private List<PipeSystemType> PipeSystemTypes { get; }

        public bool AllowElement(Element element)
        {
            try
            {
                // With nothing to match against, no pipe can pass.
                if (PipeSystemTypes == null || PipeSystemTypes.Count == 0)
                {
                    return false;
                }

                if (element.Category != null && element.CategoryIdValue() == (int)BuiltInCategory.OST_PipeCurves)
                {
                    if (element is Pipe pipe)
                    {
                        MEPSystem system = pipe.MEPSystem;
                       
                        // A pipe without a system, or whose system is not a piping system, falls
                        // through to the final false.
                        if (system is PipingSystem pipingSystem)
                        {
                            return PipeSystemTypes.Any(pipeSystemType => pipingSystem.SystemType == pipeSystemType);
                        }
                    }
                }
            }
            catch
            {
                // Any exception thrown while inspecting the element means it is rejected instead
                // of breaking the pick.
                return false;
            }
            
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
