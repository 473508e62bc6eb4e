/*
 * Gives a static family builder and a DXF subclass a disposal chain, with stubbed overrides of the
 * base builder's creation steps. On explicit disposal, each level runs cleanup inside a try block
 * so that the next class up still receives Dispose(true) if cleanup throws. On the false path,
 * only the base call runs.
 */
using Microsoft.VisualBasic;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using System.Windows;

using Welvidor.SymbolUtils;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyBuilderStatic : CFamilyBuilder
    {
        protected Document m_genericDocument;
        protected GmModelToRfa m_gmModelToRfa;

        /// <summary>
        /// Placeholder overrides: they return false without doing any work.
        /// </summary>
        public override bool createCompleteFamily(ref Document completeFamilyDocument, ref COperationResult result)
        {
            bool functionReturnValue = false;
            return functionReturnValue;
        }


        public override bool setFamilyTypeParameters()
        {
            bool functionReturnValue = false;
            return functionReturnValue;
        }


        protected unsafe override bool getUpdatedQmodel(CQmodel* qm, CWszArray* acceptedParams)
        {
            bool functionReturnValue = false;
            return functionReturnValue;
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks></remarks>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally block makes sure base.Dispose(true) runs even when cleanup throws.
                // The exception still propagates after the base disposal finishes.
                try 
                {
                    cleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // When disposing is false, cleanup is skipped and only the base class handles
                // disposal.
                base.Dispose(false);
            }
        }
    }

    public partial class CFamilyBuilderDXF : CFamilyBuilderStatic
    {
        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks></remarks>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs this level's cleanup first, then hands off to CFamilyBuilderStatic's
                // Dispose(true), which applies its own try/finally around cleanup before reaching
                // its base.
                try 
                { 
                    cleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            { 
                base.Dispose(false);
            }
        }
    }
}
