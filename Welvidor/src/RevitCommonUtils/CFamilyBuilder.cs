/*
 * Defines the abstract base that builds a Revit family document from product families and then
 * places types in a project. Subclasses supply the type, family, parameter and post-handling steps
 * through the abstract members, and read the shared protected state: documents, current type,
 * product families, first/last/update flags and a native query pointer. Static helpers tie a 2D
 * symbol's parameters to family parameters and list the instance parameter ids that labels accept.
 * Disposal funnels through Dispose(bool), which calls cleanup.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Microsoft.VisualBasic;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Welvidor.RevitCommonUtils
{
	public abstract partial class CFamilyBuilder : IDisposable
    {
        /// <summary>
        /// Static, so every builder instance shares the one application reference.
        /// </summary>
        protected static Autodesk.Revit.ApplicationServices.Application  m_app;
        protected string m_templateFolder;
        protected Document m_familyDocument;
        protected string m_revitTypeCatalogContents;
        protected Document m_projectDocument;
        protected FamilySymbol  m_currentType;
        protected CProductFamily m_currentProductFamily;
        protected List<CProductFamily> m_productFamilies;
        protected bool m_isFirstType;
        protected bool m_isSymbolUpdate;
        protected bool m_isLastType;
        /// <summary>
        /// A native pointer; the builder keeps it as a raw address with no managed tracking.
        /// </summary>
        protected unsafe CQbase* m_qb;
        protected Family m_familyInProject;
        protected string m_genericNestedTemplateName;
        protected string m_genericRadialArrayTemplateName;
        protected string m_fontFamily;
        protected double m_widthFactor;
        protected HashSet<int> m_partTypesForRoomPointExtended;

        public Document familyDocument	{get {
            Document functionReturnValue = default(Document);            	functionReturnValue = m_familyDocument;
        	return functionReturnValue;	}}

        public string revitTypeCatalogContents		{get {
            string functionReturnValue = null;            functionReturnValue = m_revitTypeCatalogContents;
        	return functionReturnValue;	}}

   		public bool isFirstType		{get {
            bool functionReturnValue = false;            functionReturnValue = m_isFirstType;
        	return functionReturnValue;	}}

		public abstract bool addType(Transaction projDocTr);

        public abstract bool createCompleteFamily( ref Document completeFamilyDocument, ref COperationResult result);

        /// <summary>
        /// Only a true isSymbolUpdate changes the flags. With false, m_isFirstType and
        /// m_isSymbolUpdate keep whatever they held before. The family document is replaced in both
        /// cases before the parameterless add2DSymbol runs on it.
        /// </summary>
        public bool add2DSymbol( bool isSymbolUpdate,  Document familyDocument)
        {
		    bool functionReturnValue = false;

		    if (isSymbolUpdate) {
			    m_isFirstType = false;
			    m_isSymbolUpdate = true;
		    }

		    m_familyDocument = familyDocument;
		    functionReturnValue = add2DSymbol();
		    return functionReturnValue;
    	}

        /// <summary>
        /// Forwards to the longer overload with its extra flag set to false. All other arguments
        /// are passed unchanged.
        /// </summary>
        public static unsafe bool addWaterPointSymbols( CWaterPointFamily productFamily, ref Document familyDocument, string twoDFilename, string additionalTwoDFilename, string templateFolder, CMcSymbolModel* mcs2Dsymbol, CMcSymbolModel* mcsAdditional2Dsymbol, string fontFamily, double widthFactor)
        {
		    bool functionReturnValue = false;

		    functionReturnValue = addWaterPointSymbols(productFamily, ref familyDocument, twoDFilename, additionalTwoDFilename, templateFolder, mcs2Dsymbol, mcsAdditional2Dsymbol, false, fontFamily, widthFactor);
		    return functionReturnValue;
    	}

	    public abstract bool setFamilyTypeParameters();

        protected abstract bool runPostHandlings();

        protected abstract unsafe bool getUpdatedQmodel(CQmodel* qm, CWszArray* acceptedParams);

        /// <summary>
        /// For each parameter of the 2D symbol, this gets a matching family parameter and copies
        /// the current value into it. Only string and double values are copied; other storage types
        /// leave the family value as it was. It then associates the two, and does the same for a
        /// yes/no "&lt;name&gt; Visibility" parameter. The first exception shows a message and
        /// returns false, and associations made before it stay. A symbol without parameters returns
        /// true.
        /// </summary>
        public static bool addTextAndLabelTwoDSymbolParameters(Document productFamily, FamilySymbol twoDSymbol, int partClassId, Welvidor.SymbolUtils.symbolTemplateType symbolType)
        {
            Category cat = null;
            IEnumerator twoDSymbolParameters = null;
            Parameter param = null;
            FamilyParameter faParam = null;

            cat = productFamily.OwnerFamily.FamilyCategory;
            // The family's category value is passed to every parameter creation below.
            var builtInCF = Welvidor.RevitAPI.Element.ElemId.GetCategoryValue(cat.Id);


            twoDSymbolParameters = twoDSymbol.Parameters.GetEnumerator();
            try
            {
                while (twoDSymbolParameters.MoveNext())
                {
                    param = (Parameter)twoDSymbolParameters.Current;
                    faParam = Welvidor.SymbolUtils.Geometry.CTextAttribute2D.createAssosiateFamilyParameter(productFamily, param.Definition.Name, builtInCF, 
                        partClassId, symbolType);

                    // When no family parameter comes back, that symbol parameter is skipped
                    // without error.
                    if (param != null && faParam != null)
                    {
                        try
                        {
                            var t = param.AsValueString();
                            if (param.StorageType == StorageType.String)
                            {
                                productFamily.FamilyManager.Set(faParam, param.AsString());
                            }
                            else if (param.StorageType == StorageType.Double)
                            {
                                productFamily.FamilyManager.Set(faParam, param.AsDouble());
                            }

                            productFamily.FamilyManager.AssociateElementParameterToFamilyParameter(param, faParam);

                            // For a symbol parameter named "Text", the lookup is "Text
                            // Visibility". It is created only if the family lacks it.
                            var vis = productFamily.FamilyManager.get_Parameter(param.Definition.Name + " Visibility");
                            if (vis == null)
                            {
                                // The visibility parameter takes the same instance or type scope
                                // as the family parameter it accompanies.
                                vis = Welvidor.RevitAPI.Unit.ForgeSupport.ForgeCalls.FamilyManager_AddParameter(productFamily.FamilyManager, param.Definition.Name + " Visibility",
                                    Welvidor.RevitAPI.Unit.ForgeSupport.FBuiltInParameterGroup.GetId("PG_VISIBILITY"),
                                    Welvidor.RevitAPI.Unit.ForgeSupport.FParameterType.GetId("YesNo"), faParam.IsInstance);
                            }
                            // The symbol's own visibility parameter is associated only if the
                            // symbol has one.
                            var visParam2D = twoDSymbol.LookupParameter(param.Definition.Name + " Visibility");
                            if(visParam2D != null && vis != null)
                            {
                                productFamily.FamilyManager.AssociateElementParameterToFamilyParameter(visParam2D, vis);
                            }


                        }
                        catch (Exception ex)
                        {
                            productFamily.Application.WriteJournalComment("CFamilyBuilder::addTextAndLabelTwoDSymbolParameters/Set 2D family parameters:\n" + ex.ToString(), false);
                            System.Windows.Forms.MessageBox.Show("Error: association of 2D and 3D parameters.", "BelviLix Notice:", System.Windows.Forms.MessageBoxButtons.OK);
                            return false;
                        }
                    }
                }
            }
            finally
            {
                // Runs on the early return too, so the parameter enumerator is released either
                // way.
                IDisposable disposable = twoDSymbolParameters as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Each call builds a new list of 15 ids as decimal text, e.g. -1140078L becomes
        /// "-1140078". A lookup must compare strings written in that same form.
        /// </summary>
        public static List<string> instanceParamsSupportedInLabels()
        {
            List<string> supported = null;

            supported = new List<string>();

            supported.Add(System.Convert.ToString(2015));
            supported.Add(System.Convert.ToString(2100));
            supported.Add(System.Convert.ToString(2012));
            supported.Add(System.Convert.ToString(2107));
            supported.Add(System.Convert.ToString(2103));
            supported.Add(System.Convert.ToString(2102));
            supported.Add(System.Convert.ToString(2016));
            supported.Add(System.Convert.ToString(2022));
            supported.Add(System.Convert.ToString(2230));
            supported.Add(System.Convert.ToString(2315));
            supported.Add(System.Convert.ToString(2025));
            supported.Add(System.Convert.ToString(2026));
            supported.Add(System.Convert.ToString(2019));
            supported.Add(System.Convert.ToString(2027));
            supported.Add(System.Convert.ToString(-1140078L));
            
            return supported;
        }

        /// <summary>
        /// The base version ignores its argument and reports false; a subclass that builds catalogs
        /// must override it.
        /// </summary>
        public virtual bool buildTypeCatlog(List<CProductFamily> productFamilySet)
        {
            bool functionReturnValue = false;
            return functionReturnValue;
        }
        
        /// <summary>
        /// Only stored and returned here; the subclasses decide what it changes.
        /// </summary>
        private bool m_generateHighOrLowDetailModels;

   		public bool generateHighOrLowDetailModels		{get {
            bool functionReturnValue = false;
            functionReturnValue = m_generateHighOrLowDetailModels;
        	return functionReturnValue;	}
		set	{
            
            m_generateHighOrLowDetailModels = value;
        	}
   		}

        #region "IDisposable Support"
        /// <summary>
        /// cleanup runs only when disposing is true. The false path releases nothing at this level.
        /// </summary>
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
            // Suppressed after the managed cleanup so the object is not finalized again.
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }


        #endregion


    }
}
