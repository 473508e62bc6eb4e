/*
 * Stores a PFVSource on a Revit element in the element-settings schema, as two comma-joined lists
 * of structural and MEP entries. Reading splits both stored strings on commas. Writing joins the
 * lists back and also writes fixed version and collection-type values. Assigning null clears all
 * four keys.
 */
using System;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Revit.ProvisionForVoid
{
    public class PFVElementSourceSettings : ElementSettings
    {
        public PFVElementSourceSettings(Element elem)
            : base(elem, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings))
        {
        }

        public PFVSource Source { get => ReadSource(); set => WriteSource(value); }

        protected PFVSource ReadSource()
        {
            String val1 = GetValue("PFV_Source_StrElems");
            String val2 = GetValue("PFV_Source_MepElems");
            // RemoveEmptyEntries turns an empty stored string into an empty array rather than one
            // empty entry, and it drops blanks left by doubled commas, so "a,,b" reads back as two
            // entries.
            var arr1 = val1.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var arr2 = val2.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var src = new PFVSource(arr1, arr2);
            return src;
        }
        protected void WriteSource(PFVSource o)
        {
            if (o != null)
            {
                String strElems = string.Join(",", o.StrElems); 
                String mepElems = string.Join(",", o.MepElems);

                SetValue("PFV_Source_Version", "1");
                SetValue("PFV_Source_CollType", "2");
                SetValue("PFV_Source_StrElems", strElems);
                SetValue("PFV_Source_MepElems", mepElems);
            }
            else
            {
                ClearValue("PFV_Source_Version");
                ClearValue("PFV_Source_CollType");
                ClearValue("PFV_Source_StrElems");
                ClearValue("PFV_Source_MepElems");
            }
        }
    }
}
