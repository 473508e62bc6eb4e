/*
 * Exposes a template resource's family category, template names and connector holder, plus three
 * string-keyed dictionaries of family, built-in and shared parameter definitions; its two bool
 * methods load those parameters into the properties and report validity.
 */
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;


namespace Welvidor.RevitCommonUtils
{
    // Decouple from Revit UI .Net methods/types!
    public interface ITemplateResourceReader
    {
        string FamilyCategory { get; }
        string GenaricTemplateName { get;  }
        string ConnectorHolder { get;  }

        Dictionary<string, CFamilyParamDef> FamilyParams
        {
            get;
        }
        Dictionary<string, CParamDef> BuiltInParameters
        {
            get;
        }
        Dictionary<string, CSharedParamDef> FamilySharedParameters
        {
            get;
        }
        string GenericNestedTemplateName
        {
            get;
        }
        string GenericRadialArrayTemplateName
        {
            get;
        }

        /// <summary>
        /// U1 marshals the bool as a single byte rather than the default four-byte Win32 BOOL
        /// across an interop boundary; isValid does the same.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool loadParametersToProperties();

        [return: MarshalAs(UnmanagedType.U1)]
        bool isValid();
    };


};
