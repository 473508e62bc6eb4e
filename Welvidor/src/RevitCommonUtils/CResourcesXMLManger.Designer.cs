#define CODE_ANALYSIS

namespace Welvidor.RevitCommonUtils {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CResourcesXMLManger
	{
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public CResourcesXMLManger()
		{
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
		{
            get
			{
                System.Resources.ResourceManager ret = null;

                if (object.ReferenceEquals(resourceMan, null))
				{
                    System.Reflection.Assembly asm_ = System.Reflection.Assembly.GetExecutingAssembly();
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("RevitCommonUtils.COnDemandTemplateResource", asm_);
                    resourceMan = temp;
                }

                ret = resourceMan;
                return ret;
            }
        }

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
		{
            get
			{
                System.Globalization.CultureInfo ret = null;

                ret = resourceCulture;
                return ret;
            }

            set
			{
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up the templates XML resource.
        /// </summary>
        public static global::System.IO.StringReader TemplateXML
		{
            get
			{
                global::System.IO.StringReader ret = null;

                object x_ = null;
                ret = null;

                x_ = CResourcesXMLManger.ResourceManager.GetObject("TemplatesXML", resourceCulture);
                ret = new System.IO.StringReader((string)x_);

                global::System.IO.StringReader r_ = ret;
                return r_;
            }
		}

        /// <summary>
        ///   Looks up the parameter definitions XML resource.
        /// </summary>
        public static global::System.IO.TextReader ParameterDefinitionsXML
		{
            get
			{
                global::System.IO.StringReader ret = null;

                object x_ = null;
                ret = null;

                x_ = CResourcesXMLManger.ResourceManager.GetObject("ParameterDefinitions", resourceCulture);
                ret = new System.IO.StringReader((string)x_);

                global::System.IO.TextReader r_ = ret;
                return r_;
            }
		}
	}
}
