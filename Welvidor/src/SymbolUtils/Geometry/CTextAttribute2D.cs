/*
 * Maps short attribute codes to Revit family parameters and builds text attributes into annotation
 * label families. The static mapping methods resolve each code to a shared parameter id, a
 * built-in parameter or a user text parameter. An instance collects CTextAttribute records through
 * newTextAttribute, converting positions and heights from millimetres to feet. editSmartLabels
 * turns the records into positioned, sized text elements inside a generic annotation family, each
 * with an "IsVisible" Yes/No parameter. The two update methods open label families for editing,
 * run editSmartLabels, wire those visibility parameters up and load the families back into the
 * project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.SymbolUtils.Utility;
using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils.Creation;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI;
using Welvidor.RevitAPI.Unit.ForgeSupport;



namespace Welvidor.SymbolUtils.Geometry
{
  /// <summary>
  /// Holds the text attributes gathered for one symbol; the static members work on Revit documents
  /// and do not use that list.
  /// </summary>
  public class CTextAttribute2D
  {
    /// <summary>
    /// Filled only by the newTextAttribute overloads and exposed by textAttributeList; each entry
    /// holds its origin and text size in feet.
    /// </summary>
    private List<CTextAttribute> m_textAttributeList;
    private List<String> m_knwonAttributeNames;

    /// <summary>
    /// Resolves an attribute code to a family parameter and returns it, or null when the code is
    /// unsupported, the definition or binding is missing, or a clash is found. Built-in codes (PD,
    /// LS, BC) and USER_ATTRIBUTE_ names resolve to an existing parameter, and the other codes
    /// resolve to a shared parameter id. What is returned then depends on symbolType: StaticGenaric
    /// gets a "Symbol_" mirror parameter, and other types get the shared parameter added through
    /// CParameterManager.
    /// </summary>
    public static FamilyParameter createAssosiateFamilyParameter(Document document, string name, BuiltInCategory category, int partClassId, symbolTemplateType symbolType)
    {
      CSharedParamId sharedParamId = CSharedParamId.Undefined;
      FamilyParameter resFamilyParameter = null;
      try
      {
        // Only the LS and BC branches and the shared-binding path below change this flag; every
        // other code keeps false.
        bool isInstance = false;

        // Each code selects one source: a CSharedParamId, or a parameter already in the family. An
        // unknown code leaves sharedParamId Undefined and resFamilyParameter null.
        if (name.Equals("SC"))
        {
          sharedParamId = CSharedParamId.SystemCode;
        }
        else if (name.Equals("PC"))
        {
          sharedParamId = CSharedParamId.UserCode;
        }
        else if (name.Equals("PP"))
        {
          sharedParamId = CSharedParamId.ProductCode;
        }
        else if (name.Equals("PD"))
        {
          resFamilyParameter =
            document.FamilyManager.get_Parameter(BuiltInParameter.SYMBOL_ASM_PRODUCT_DESC_PARAM);
          // dialog shows name as "Product Description"
        }
        else if (name.Equals("P1"))
        {
          sharedParamId = CSharedParamId.Pv_1;
        }
        else if (name.Equals("P2"))
        {
          sharedParamId = CSharedParamId.Pv_2;
        }
        else if (name.Equals("P3"))
        {
          sharedParamId = CSharedParamId.Pv_3;
        }
        else if (name.Equals("P4"))
        {
          sharedParamId = CSharedParamId.Pv_4;
        }
        else if (name.Equals("P5"))
        {
          sharedParamId = CSharedParamId.Pv_5;
        }
        else if (name.Equals("IC"))
        {
          sharedParamId = CSharedParamId.installationcode;
        }
        else if (name.Equals("IP"))
        {
          sharedParamId = CSharedParamId.IPClass;
        }
        else if (name.Equals("EX"))
        {
          sharedParamId = CSharedParamId.EXEClass;
        }
        else if (name.Equals("R1"))
        {
          sharedParamId = CSharedParamId.RI_1;
        }
        else if (name.Equals("X2"))
        {
          sharedParamId = CSharedParamId.RI_2;
        }
        else if (name.Equals("X3"))
        {
          sharedParamId = CSharedParamId.RI_3;
        }
        else if (name.Equals("X4"))
        {
          sharedParamId = CSharedParamId.RI_4;
        }
        else if (name.Equals("R2"))
        {
          sharedParamId = CSharedParamId.RI_format;
        }
        else if (name.Equals("R3"))
        {
          sharedParamId = CSharedParamId.RI_group;
        }
        else if (name.Equals("GN"))
        {
          sharedParamId = CSharedParamId.Circuit_number;
        }
        else if (name.Equals("DL"))
        {
          sharedParamId = CSharedParamId.length;
        }
        else if (name.Equals("DW"))
        {
          sharedParamId = CSharedParamId.width;
        }
        else if (name.Equals("DH"))
        {
          sharedParamId = CSharedParamId.height;
        }
        else if (name.Equals("DI"))
        {
          sharedParamId = CSharedParamId.Object_ID;
        }
        else if (name.Equals("O1"))
        {
          sharedParamId = CSharedParamId.ov1;
        }
        else if (name.Equals("O2"))
        {
          sharedParamId = CSharedParamId.ov2;
        }
        else if (name.Equals("O3"))
        {
          sharedParamId = CSharedParamId.ov3;
        }
        else if (name.Equals("O4"))
        {
          sharedParamId = CSharedParamId.ov4;
        }
        else if (name.Equals("NC"))
        {
          sharedParamId = CSharedParamId.NationalCode;
        }
        else if (name.Equals("LS"))
        {
          resFamilyParameter = document.FamilyManager.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);
          // LS takes its instance flag from the existing type parameter itself.
          isInstance = resFamilyParameter.IsInstance;
        }
        else if (name.Equals("BC"))
        {
          resFamilyParameter = document.FamilyManager.get_Parameter(BuiltInParameter.ELEM_CATEGORY_PARAM_MT);

          // For part class 508 the category parameter is treated as an instance parameter; for any
          // other class it keeps the parameter's own flag.
          if (508 == partClassId)
          {
            isInstance = true;
          }
          else
          {
            isInstance = resFamilyParameter.IsInstance;
          }
        }
        else if(name.Contains("USER_ATTRIBUTE_") && !name.Contains("Visibility"))
        {
          // Names containing "USER_ATTRIBUTE_" but not "Visibility" are looked up by their full
          // name. If absent, they are added as instance Text parameters in Identity Data. For
          // example "USER_ATTRIBUTE_Room" is found or created, and "USER_ATTRIBUTE_Visibility1"
          // resolves to nothing.
          resFamilyParameter = document.FamilyManager.get_Parameter(name);
          if(resFamilyParameter == null)
          {
            resFamilyParameter = ForgeCalls.FamilyManager_AddParameter(document.FamilyManager, name, FBuiltInParameterGroup.GetId("PG_IDENTITY_DATA"), FParameterType.GetId("Text"), true);
          }
        }


        // In a static generic symbol the source is not returned itself. A mirror named "Symbol_"
        // plus the code, for example "Symbol_PD", is reused or created with the source's group,
        // data type and instance flag.
        if(symbolType == symbolTemplateType.StaticGenaric)
        {
          ForgeTypeId group = null;
          ForgeTypeId type = null;

          // A built-in or user parameter resolved above supplies the group and data type directly.
          if(resFamilyParameter != null)
          {
            group = ForgeCalls.Definition_ParameterGroup(resFamilyParameter.Definition);
            type = ForgeCalls.Definition_ParameterType(resFamilyParameter.Definition);
          }
          else if(((int)sharedParamId) <= 0)
          {
            // Reached when the code matched neither a family parameter nor a shared id, for
            // example any unknown code.
            StaticUtils.traceError(document.Application, "CTextAttribute2D::createAssosiateFamilyParameter, exception: " + "Attribute not support");
            return null;
          }


          string newParamName = "Symbol_" + name;
          // From here resFamilyParameter refers to the mirror parameter, not to the source
          // resolved above.
          resFamilyParameter = document.FamilyManager.get_Parameter(newParamName);

          // For shared ids, the group and data type come from the shared definition, and the
          // instance flag comes from its binding for this category and part class.
          if(((int)sharedParamId) > 0)
          {
            // Shared definitions are only applied inside family documents; a project document gets
            // a trace and null.
            if(!document.IsFamilyDocument)
            {
              StaticUtils.traceError(document.Application, "CTextAttribute2D::createAssosiateFamilyParameter, exception: " + "Allowed only for family documents");
              return null;
            }

            CParamDefs paramDefs = CParamDefs.instance(document.Application);
            CSharedParamDef paramDef = paramDefs.definition(sharedParamId);
            if(paramDef == null)
            {
              StaticUtils.traceError(document.Application, "CTextAttribute2D::createAssosiateFamilyParameter, exception: " + "Parameter definition not found");
              return null;
            }
            else
            {
              // No binding for this category and part class means the attribute is not supported
              // there, and null is returned without a trace.
              CParameterBinding paramBinding = paramDef.parameterBinding(category, partClassId);
              if(paramBinding == null)
              {
                return null;
              }
              else
              {

                // Points the application-wide shared parameter file setting at the default path
                // held by CParamDefs; the previous value is read into tmpSLFile first.
                string tmpSLFile = document.Application.SharedParametersFilename;
                document.Application.SharedParametersFilename = CParamDefs.instance(document.Application).defaultSharedParamFilePath;

                group = paramDef.group;
                isInstance = paramBinding.isInstance;
                type = ForgeCalls.Definition_ParameterType(paramDef.externalDefinition);

              }
            }
          }

          // An existing mirror is returned only if its group, instance flag and data type all
          // match the derived ones. Otherwise resFamilyParameter becomes null, a trace is written
          // and null falls through to the final return.
          if(resFamilyParameter != null)
          {
            if((ForgeCalls.Definition_ParameterGroup(resFamilyParameter.Definition) == group) &&
                (resFamilyParameter.IsInstance == isInstance) &&
                (ForgeCalls.Definition_ParameterType(resFamilyParameter.Definition) == type))
            {
              return resFamilyParameter;
            }
            else
            {
              resFamilyParameter = null;

              StaticUtils.traceError(document.Application, "CTextAttribute2D::createAssosiateFamilyParameter, exception: " + "Parameter found with defrent definition");
            }
          }
          else
          {
            // No mirror yet, so one is added with the derived definition.
            resFamilyParameter = ForgeCalls.FamilyManager_AddParameter(document.FamilyManager, newParamName, group, type, isInstance);
          }
        }
        else if((symbolType != symbolTemplateType.Annotation) || ((resFamilyParameter == null)))
        {
          // Non-annotation symbols always reach this block; annotation symbols reach it only when
          // no family parameter was resolved. Only shared ids add a parameter here, so a built-in
          // or user parameter is returned unchanged.
          using(Welvidor.RevitCommonUtils.CParameterManager parameterManager = new Welvidor.RevitCommonUtils.CParameterManager(document))
          {
            if(((int)sharedParamId) > 0)
            {
              // Adds the shared parameter bound for this category and part class, replacing
              // whatever resFamilyParameter held.
              resFamilyParameter = parameterManager.addSharedFamilyParameter(sharedParamId, category, partClassId);
            }
          }
        }

      }
      catch(Exception e)
      {
        // Any exception is traced, and whatever resFamilyParameter held at that moment is
        // returned, possibly null.
        StaticUtils.traceError(document.Application, "CTextAttribute2D::createAssosiateFamilyParameter, exception: " + e.Message);
      }
      return resFamilyParameter;
    }

    /// <summary>
    /// Gives the CSharedParamId for a code as an int, using the same code table as
    /// createAssosiateFamilyParameter minus PD, LS, BC and user attributes. "P3" yields (int)Pv_3,
    /// while "PD" or an unknown code yields (int)Undefined. Both tables must change together.
    /// </summary>
    public static int getAssosiateSharedParameter(string name)
    {
      CSharedParamId sharedParamId = CSharedParamId.Undefined;
      // A null name throws here at the first Equals call.
      if (name.Equals("SC"))
      {
          sharedParamId = CSharedParamId.SystemCode;
      }
      else if (name.Equals("PC"))
          {
              sharedParamId = CSharedParamId.UserCode;
          }
          else if (name.Equals("PP"))
          {
              sharedParamId = CSharedParamId.ProductCode;
          }
          else if (name.Equals("P1"))
          {
              sharedParamId = CSharedParamId.Pv_1;
          }
          else if (name.Equals("P2"))
          {
              sharedParamId = CSharedParamId.Pv_2;
          }
          else if (name.Equals("P3"))
          {
              sharedParamId = CSharedParamId.Pv_3;
          }
          else if (name.Equals("P4"))
          {
              sharedParamId = CSharedParamId.Pv_4;
          }
          else if (name.Equals("P5"))
          {
              sharedParamId = CSharedParamId.Pv_5;
          }
          else if (name.Equals("IC"))
          {
              sharedParamId = CSharedParamId.installationcode;
          }
          else if (name.Equals("IP"))
          {
              sharedParamId = CSharedParamId.IPClass;
          }
          else if (name.Equals("EX"))
          {
              sharedParamId = CSharedParamId.EXEClass;
          }
          else if (name.Equals("R1"))
          {
              sharedParamId = CSharedParamId.RI_1;
          }
          else if (name.Equals("X2"))
          {
              sharedParamId = CSharedParamId.RI_2;
          }
          else if (name.Equals("X3"))
          {
              sharedParamId = CSharedParamId.RI_3;
          }
          else if (name.Equals("X4"))
          {
              sharedParamId = CSharedParamId.RI_4;
          }
          else if (name.Equals("R2"))
          {
              sharedParamId = CSharedParamId.RI_format;
          }
          else if (name.Equals("R3"))
          {
              sharedParamId = CSharedParamId.RI_group;
          }
          else if (name.Equals("GN"))
          {
              sharedParamId = CSharedParamId.Circuit_number;
          }
          else if (name.Equals("DL"))
          {
              sharedParamId = CSharedParamId.length;
          }
          else if (name.Equals("DW"))
          {
              sharedParamId = CSharedParamId.width;
          }
          else if (name.Equals("DH"))
          {
              sharedParamId = CSharedParamId.height;
          }
          else if (name.Equals("DI"))
          {
              sharedParamId = CSharedParamId.Object_ID;
          }
          else if (name.Equals("O1"))
          {
              sharedParamId = CSharedParamId.ov1;
          }
          else if (name.Equals("O2"))
          {
              sharedParamId = CSharedParamId.ov2;
          }
          else if (name.Equals("O3"))
          {
              sharedParamId = CSharedParamId.ov3;
          }
          else if (name.Equals("O4"))
          {
              sharedParamId = CSharedParamId.ov4;
          }
          else if (name.Equals("NC"))
          {
              sharedParamId = CSharedParamId.NationalCode;
          }
      return (int)sharedParamId;
    }


    /// <summary>
    /// Covers only the three codes whose source is a built-in parameter, which are the ones
    /// getAssosiateSharedParameter maps to Undefined. Any other code, for example "SC", returns -1.
    /// </summary>
    public static int getAssosiateBuiltInParameter(string name)
    {
      // -1 cast to the enum serves as the "no built-in parameter" result.
      BuiltInParameter builtInParam = (BuiltInParameter)(-1);

      if (name.Equals("PD"))
      {
          builtInParam =
              BuiltInParameter.SYMBOL_ASM_PRODUCT_DESC_PARAM;
      }
      else if (name.Equals("LS"))
      {
          builtInParam =
                BuiltInParameter.ELEM_TYPE_PARAM;
      }
      else if (name.Equals("BC"))
      {
          builtInParam = BuiltInParameter.ELEM_CATEGORY_PARAM_MT;
      }
      return (int)builtInParam;
    }

    /// <summary>
    /// Starts with an empty attribute list; attributes are added only through newTextAttribute.
    /// </summary>
    internal CTextAttribute2D()
    {
      m_textAttributeList = new List<CTextAttribute>();
    }

    /// <summary>
    /// Returns the live list, so callers that add or remove entries change this object's
    /// attributes.
    /// </summary>
    internal List<CTextAttribute> textAttributeList
    {
      get { return m_textAttributeList; }
    }

    /**
     * \return true if CTextAttribute is created, otherwise false.
     */
    internal bool newTextAttribute(string text, string tag, double height, XYZ position, XYZ directionX, XYZ directionY, textAlignmentFlag textAlignFlag, DataType dType, string fontFamily, double widthFactor)
    {
        // Uses the Text parameter group and a type (non-instance) parameter as defaults, and
        // forwards everything else to the full overload.
        bool result = newTextAttribute(text, tag, height, position, directionX, directionY, textAlignFlag, dType, FBuiltInParameterGroup.GetId("PG_TEXT"), false, fontFamily, widthFactor);
        GC.KeepAlive(this);
        return result;
    }

      /// <summary>
      /// Returns false and adds nothing if text, tag, position or either direction is null.
      /// Otherwise the single alignment flag is split into vertical and horizontal TextAlignFlags.
      /// Position and height are converted from millimetres to feet, the direction vectors are
      /// stored as given, and the attribute is appended.
      /// </summary>
      internal bool newTextAttribute(string text, string tag, double height, XYZ position, XYZ directionX, XYZ directionY, textAlignmentFlag textAlignFlag, DataType dType, ForgeTypeId group, bool isInstance, string fontFamily, double widthFactor)
    {
      if((text != null) && (tag != null) && (position != null) && (directionX != null) && (directionY != null))
      {
        CUnit unit = new CUnit();

        CTextAttribute attribute;
        // Both offsets stay 0 in every branch, so the position is only unit-converted.
        double addYPos = 0.0;
        double addXPos = 0.0;

        int strLen = text.Length;

        TextAlignFlags vAlignment = 0;
        TextAlignFlags hAlignment = 0;


        // Vertical flag by row: all BOTTOM_* and BOTTOM_*_XYZ flags give MIDDLE, the CENTER_*
        // flags and CENTERQ give BOTTOM, TOP_*_XYZ gives TOP, and anything else gives BOTTOM.
        switch(textAlignFlag)
        {
          case textAlignmentFlag.ALLIGN_BOTTOM_LEFT:
          case textAlignmentFlag.ALLIGN_BOTTOM_CENTER:
          case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT:
            vAlignment = TextAlignFlags.TEF_ALIGN_MIDDLE;
            break;
          case textAlignmentFlag.ALLIGN_BOTTOM_LEFT_XYZ:
          case textAlignmentFlag.ALLIGN_BOTTOM_CENTER_XYZ:
          case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT_XYZ:
            vAlignment = TextAlignFlags.TEF_ALIGN_MIDDLE;
            break;
          case textAlignmentFlag.ALLIGN_CENTER_LEFT:
          case textAlignmentFlag.ALLIGN_CENTER_CENTER:
          case textAlignmentFlag.ALLIGN_CENTER_RIGHT:
            vAlignment = TextAlignFlags.TEF_ALIGN_BOTTOM;
            break;
          case textAlignmentFlag.ALLIGN_TOP_LEFT_XYZ:
          case textAlignmentFlag.ALLIGN_TOP_CENTER_XYZ:
          case textAlignmentFlag.ALLIGN_TOP_RIGHT_XYZ:
            vAlignment = TextAlignFlags.TEF_ALIGN_TOP;
            break;
          case textAlignmentFlag.ALLIGN_CENTER_CENTERQ:
            vAlignment = TextAlignFlags.TEF_ALIGN_BOTTOM;
            break;
          default:
            vAlignment = TextAlignFlags.TEF_ALIGN_BOTTOM;
            break;
        }


        // Horizontal flag by column: *_LEFT gives LEFT, *_CENTER and CENTERQ give CENTER, *_RIGHT
        // gives RIGHT, and unknown flags give CENTER. For example ALLIGN_TOP_RIGHT_XYZ becomes
        // RIGHT with TOP.
        switch(textAlignFlag)
        {
          case textAlignmentFlag.ALLIGN_BOTTOM_LEFT:
          case textAlignmentFlag.ALLIGN_BOTTOM_LEFT_XYZ:
          case textAlignmentFlag.ALLIGN_CENTER_LEFT:
          case textAlignmentFlag.ALLIGN_TOP_LEFT_XYZ:
            hAlignment = TextAlignFlags.TEF_ALIGN_LEFT;
            break;
          case textAlignmentFlag.ALLIGN_BOTTOM_CENTER:
          case textAlignmentFlag.ALLIGN_BOTTOM_CENTER_XYZ:
          case textAlignmentFlag.ALLIGN_CENTER_CENTER:
          case textAlignmentFlag.ALLIGN_TOP_CENTER_XYZ:
            hAlignment = TextAlignFlags.TEF_ALIGN_CENTER;
            break;
          case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT:
          case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT_XYZ:
          case textAlignmentFlag.ALLIGN_CENTER_RIGHT:
          case textAlignmentFlag.ALLIGN_TOP_RIGHT_XYZ:
            hAlignment = TextAlignFlags.TEF_ALIGN_RIGHT;
            break;
          case textAlignmentFlag.ALLIGN_CENTER_CENTERQ:
            hAlignment = TextAlignFlags.TEF_ALIGN_CENTER;
            break;
          default:
            hAlignment = TextAlignFlags.TEF_ALIGN_CENTER;
            addXPos = 0;
            break;
        }
        // With 304.8 mm to a foot, a position of (10, 20, 0) mm and a height of 2.5 mm become an
        // origin of about (0.0328, 0.0656, 0) ft and a text size of about 0.0082 ft.
        attribute = new CTextAttribute(CUnit.mmTofeetXYZ(new XYZ(position.X + addXPos, position.Y + addYPos, position.Z)), directionX, directionY, CUnit.mmTofeet(height), hAlignment, vAlignment, text, tag, dType, textAlignFlag, group, isInstance);

          if (attribute != null)
          {
              // Font and width factor are set after construction; editSmartLabels later writes
              // them to TEXT_FONT and TEXT_WIDTH_SCALE.
              attribute.fontFamily = fontFamily;
              attribute.widthFactor = widthFactor;
              this.m_textAttributeList.Add(attribute);
              GC.KeepAlive(this);
              return true;
          }
          else
          {
              return false;
          }
      }
      return false;
    }

      /// <summary>
      /// Shorter variant with a fixed alignment: centred horizontally, bottom vertically, with flag
      /// ALLIGN_BOTTOM_CENTER. It uses the constructor without group and instance arguments, and
      /// does not set font or width factor.
      /// </summary>
      internal bool newTextAttribute(string text, string tag, double height, XYZ position, XYZ directionX, XYZ directionY, DataType dType)
      {
          if ((text != null) && (tag != null) && (position != null) && (directionX != null) && (directionY != null))
          {
              CUnit unit = new CUnit();

              CTextAttribute attribute;

              // The origin is raised by four fifths of the height before conversion. A 5 mm height
              // at Y = 20 mm gives Y = 24 mm, about 0.0787 ft.
              attribute = new CTextAttribute(CUnit.mmTofeetXYZ(new XYZ(position.X, position.Y + 4.0 * height / 5.0, position.Z)), directionX, directionY, CUnit.mmTofeet(height), TextAlignFlags.TEF_ALIGN_CENTER, TextAlignFlags.TEF_ALIGN_BOTTOM, text, tag, dType, textAlignmentFlag.ALLIGN_BOTTOM_CENTER);
              if (attribute != null)
              {
                  this.m_textAttributeList.Add(attribute);
                  GC.KeepAlive(this);
                  return true;
              }
              else
              {
                  return false;
              }
          }
          return false;
      }


      /// <summary>
      /// Builds one text element per attribute whose dataType matches the label, inside a generic
      /// annotation family, using its first TextElement as the template. Each element gets a Yes/No
      /// "IsVisible" plus tag type parameter tied to its visibility, a rotation to the attribute's
      /// base vector, a type named after its size, alignment and a move onto the up vector. Returns
      /// the visibility parameter names in processing order, one per matching attribute. The list
      /// is empty when the family is not a generic annotation or has nothing to process.
      /// </summary>
      internal static List<string> editSmartLabels(CLabelData lData, List<CTextAttribute> textAttributeList, ref Document labelFamilyDocument, Document twoDSymbolDocument)
    {
      CTextAttribute tmpAttribute;
      TextElementType textElementType = null;
      List<Element> list = null;
      ElementId textElementId = null;
      CTransaction transactionSecond = null;


      tmpAttribute = null;
      string paramName;

      FamilyParameter familyParamVisibility;

      List<string> retullt = new List<string>(); 
      // Any other family category returns an empty list without opening a transaction.
      if((long)ElemId.GetCategoryValue(labelFamilyDocument.OwnerFamily.FamilyCategory.Id) == (long)BuiltInCategory.OST_GenericAnnotation)
      {
        // Only the first TextElement found is used; it is both the copy source and the last
        // element edited.
        list = CElementIter.findElements(labelFamilyDocument, typeof(TextElement));
        textElementId = null;
        if(list.Count > 0)
        {
          textElementId = list[0].Id;
        }

        short i = 0;
        // Counted first so the loop can tell the last matching attribute apart. With 3 matches, i
        // runs 0, 1, 2 and only i = 2 edits the template.
        int matchingCount = textAttributeList.Count(a => a.dataType == lData.dataType);

        if(textAttributeList.Count > 0 && textElementId != ElementId.InvalidElementId)
        {
          using(transactionSecond = new CTransaction(labelFamilyDocument , "copying text label"))
          {
            // All attributes are edited in one transaction that is committed after the loop.
            transactionSecond.start();
          foreach(CTextAttribute attr in textAttributeList)
          {
            tmpAttribute = attr;

              if (lData.dataType != tmpAttribute.dataType)
              {
                  continue;
              }

            ElementId textElemId = textElementId;
            double ang;
            Line axis;
            double oldTextSize;

            // Tag "P1" gives "IsVisibleP1". The name is recorded before any later step can fail,
            // so callers get one name per matching attribute.
            paramName = "IsVisible" + tmpAttribute.tag;
            retullt.Add(paramName);
            familyParamVisibility = labelFamilyDocument.FamilyManager.get_Parameter(paramName);
            if(familyParamVisibility == null)
            {
                // Created as a type Yes/No parameter in the Visibility group. Attributes sharing a
                // tag reuse the same parameter.
                familyParamVisibility = ForgeCalls.FamilyManager_AddParameter(labelFamilyDocument.FamilyManager, paramName, FBuiltInParameterGroup.GetId("PG_VISIBILITY"), FParameterType.GetId("YesNo"), false);
            }
            // Every matching attribute but the last works on a fresh copy of the template text, and
            // the last one reuses the template itself. Skipped attributes are not counted.
            if(i < matchingCount - 1)
            {
              var elemIdList = new List<ElementId>();

              // A copy at zero offset lands on the template; if no id comes back, textElemId stays
              // the template's id.
              elemIdList.AddRange(ElementTransformUtils.CopyElement(labelFamilyDocument, textElementId, XYZ.Zero));
              
              if (elemIdList.Count > 0)
              {
                  textElemId = elemIdList[0];
              }
            }
            else
            {
              textElemId = textElementId;
            }
            TextElement textElement;

            textElement = (TextElement)labelFamilyDocument.GetElement(textElemId);
            // Ties the element's visibility to the Yes/No parameter so switching it off hides this
            // text.
            if (familyParamVisibility != null && textElement != null)
            {
                Parameter familyParamText = textElement.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM);
                labelFamilyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(familyParamText, familyParamVisibility);
              }

            // AngleOnPlaneTo returns the counter-clockwise angle about Z in [0, 2π), so a base
            // vector pointing below the X axis rotates clockwise from it.
            ang = XYZ.BasisX.AngleOnPlaneTo(tmpAttribute.baseVec, XYZ.BasisZ);
            
            try
            {
              // Rotates about the Z axis through the origin; a base vector of (0, 1, 0) gives π/2.
              axis = Line.CreateUnbound(XYZ.Zero, XYZ.BasisZ);
              ElementTransformUtils.RotateElement(labelFamilyDocument, textElemId, axis, ang);

              // textSize is in feet, so 0.0082 ft times 304.8 rounds to 2.5 mm and the type is
              // named "standard - 2.5 mm".
              oldTextSize = Math.Round(tmpAttribute.textSize * 304.8, 1);
              // The first processed attribute renames the template's own type. Later ones reuse a
              // type of the same name or duplicate the current type, so equal sizes share one
              // type.
              if(textElementType == null)
              {
                textElementType = textElement.Symbol;
                textElementType.Name = "standard - " + oldTextSize + " mm";
              }
              else
              {
                string typeName = "standard - " + oldTextSize + " mm";
                List<ElementType> elementTypes = ElementIter.ElementTypes(labelFamilyDocument, typeof(TextElementType), typeName);

                if (elementTypes.Count > 0)
                {
                    textElementType = (TextElementType)elementTypes[0];
                }
                else
                {
                    textElementType = (TextElementType)textElement.Symbol.Duplicate(typeName);
                }
              }

              // Size, background, font and width factor are written to the type and so apply to
              // every element of that size.
              textElementType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(tmpAttribute.textSize);
              textElementType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(1);
                if ((long)ElemId.GetCategoryValue(twoDSymbolDocument.OwnerFamily.FamilyCategory.Id) != (long)BuiltInCategory.OST_DetailComponents && (long)ElemId.GetCategoryValue(twoDSymbolDocument.OwnerFamily.FamilyCategory.Id) != (long)BuiltInCategory.OST_GenericModel)
                {
                    textElementType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(tmpAttribute.fontFamily);
                    textElementType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(tmpAttribute.widthFactor);
                }
                else
                {
                    textElementType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(tmpAttribute.fontFamily);
                    textElementType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(tmpAttribute.widthFactor);
                }
              // The element then takes the sized type and its own alignment, border on and note
              // lines off.
              textElement.ChangeTypeId(textElementType.Id);
              textElement.get_Parameter(BuiltInParameter.TEXT_ALIGN_HORZ).Set((int)tmpAttribute.hAlign);
              textElement.get_Parameter(BuiltInParameter.TEXT_ALIGN_VERT).Set((int)tmpAttribute.vAlign);
              textElement.get_Parameter(BuiltInParameter.TEXT_SHOW_BORDER).Set(1);
              textElement.get_Parameter(BuiltInParameter.TEXT_SHOW_NOTE_LINES).Set(0);

              // Regenerates so textElement.Coord reflects the rotation and type change before the
              // move is computed.
              labelFamilyDocument.Regenerate();

              //Move vector 
              XYZ move = tmpAttribute.upVec.Multiply(getYMoveFactor(tmpAttribute.textSize, tmpAttribute.textAlignFlag));

              // The target point is the up vector scaled by getYMoveFactor, which is ±textSize/3
              // or 0. Only when the origin lies within ShortCurveTolerance of zero is the offset
              // from CSupport.calculateOriginBySubtract added.
              if(tmpAttribute.origin.Subtract(XYZ.Zero).GetLength() < labelFamilyDocument.Application.ShortCurveTolerance)
              {
                move = move.Add(CSupport.calculateOriginBySubtract(tmpAttribute.origin, labelFamilyDocument.Application));
              }


              // Moving by target minus current Coord puts Coord on the target. A Coord of (0.01,
              // 0, 0) and a target of (0, -0.0027, 0) give a move of (-0.01, -0.0027, 0).
              XYZ vec = move.Subtract(textElement.Coord);

              ElementTransformUtils.MoveElement(labelFamilyDocument, textElement.Id, vec);
            }
            catch(Exception e)
            {
              // A failure affects only this attribute; its name stays in the result and the loop
              // continues.
              StaticUtils.traceError(labelFamilyDocument.Application, "CTextAttribute2D::editSmartLabels, exception: " + e.Message);
            }
            // Counts every processed matching attribute, failed ones included, so the copy rule
            // stays aligned with matchingCount.
            ++i;
          }
          transactionSecond.commit();
          }
        }
      }
      return retullt;
      }

      /// <summary>
      /// For each label instance in the project: open its family, open the first nested family
      /// instance's family and run editSmartLabels there, then load it back into the label family.
      /// The label family gets matching instance Yes/No parameters linked to the nested symbol's
      /// ones, and is then loaded back into the project. Keep-text-readable is set on every family
      /// touched. Always returns true; failures are written to the journal and the open family is
      /// closed unsaved.
      /// </summary>
      internal static bool updateSmartLabelSymbol(CLabelData lData, List<CTextAttribute> textAttributeList, Document document, bool isKeepTextReadable)
    {
      Document labelFamilyDocument;
      CTransaction transaction;

      FamilyParameter familyParamText;

      string paramName;

      Family family;

      List<string> list = null;

      foreach(ElementId labelElemId in lData.labelElemIds)
      {
        // Visibility names are collected per label, so one label's names never reach another.
        list = new List<string>();
        {

          FamilyInstance instance1 = document.GetElement(labelElemId) as FamilyInstance;

          if(instance1 != null)
          {
              // The flag is set both on the family in the project and on the family inside each
              // opened edit document.
              CCreate2D.setKeepTextReadable(instance1.Symbol.Family, isKeepTextReadable ? 1 : 0);

              labelFamilyDocument = document.EditFamily(instance1.Symbol.Family);
              if(labelFamilyDocument == null)
              {
                // A label whose family cannot be opened is skipped.
                continue;
              }
              CCreate2D.setKeepTextReadable(labelFamilyDocument.OwnerFamily, isKeepTextReadable ? 1 : 0);

            try
              {
                // Only the first family instance inside the label family is treated as the nested
                // symbol.
                List<Element> elements = CElementIter.findElements(labelFamilyDocument, typeof(FamilyInstance));

                if(elements.Count > 0)
                {
                  FamilyInstance instance = elements[0] as FamilyInstance;

                  Family family1 = null;
                  FamilySymbol fSymbol = null;

                  if(instance != null)
                  {
                    CCreate2D.setKeepTextReadable(instance.Symbol.Family, isKeepTextReadable ? 1 : 0);

                    Document labelFamilyDocument1 = labelFamilyDocument.EditFamily(instance.Symbol.Family);
                    if(labelFamilyDocument1 == null)
                    {
                      // The nested family could not be opened, so the loop moves on to the next
                      // label.
                      continue;
                    }

                    CCreate2D.setKeepTextReadable(labelFamilyDocument1.OwnerFamily, isKeepTextReadable ? 1 : 0);

                    try
                    {
                      // editSmartLabels receives the project document as twoDSymbolDocument, and
                      // that document's owner family category decides the font branch.
                      list = editSmartLabels(lData, textAttributeList, ref labelFamilyDocument1, document);

                      // Loads the edited nested family back into the label family; fSymbol ends as
                      // the last non-null symbol enumerated.
                      family1 = CSupport.loadFamily(ref labelFamilyDocument1, labelFamilyDocument);
                      foreach(FamilySymbol tmpFSymbol in FamilyExtension.Symbols(family1))
                      {
                        if(tmpFSymbol != null)
                        {
                          fSymbol = tmpFSymbol;
                        }
                      }
                    }
                    catch (Exception)
                    {
                      document.Application.WriteJournalComment("Occures Unhadled Exception in symbol converstion  in Text Attribute ", false);
                      if(labelFamilyDocument1 != null)
                      {
                        // The nested document is closed without saving, so its edits are
                        // discarded.
                        labelFamilyDocument1.Close(false);
                      }
                      labelFamilyDocument1 = null; 
                    }
                  }

                  transaction = new CTransaction(labelFamilyDocument , "Family Document 03");
                  using(transaction)
                  {
                    transaction.start();
                    family1.Name = family1.Name;

                    // editSmartLabels made these as type parameters, so LookupParameter finds them
                    // on the nested symbol. Each is linked to a same-named instance parameter in
                    // the label family, for example "IsVisibleP1" to "IsVisibleP1".
                    foreach(String str1 in list)
                    {
                      paramName = str1;
                      familyParamText = labelFamilyDocument.FamilyManager.get_Parameter(paramName);
                      if(familyParamText == null)
                      {
                          familyParamText = ForgeCalls.FamilyManager_AddParameter(labelFamilyDocument.FamilyManager, paramName, FBuiltInParameterGroup.GetId("PG_VISIBILITY"), FParameterType.GetId("YesNo"), true);
                      }

                      Parameter tmpParam = fSymbol.LookupParameter(paramName);

                      labelFamilyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(tmpParam, familyParamText);
                      // 0 is No, so every attribute text starts hidden for the label family's
                      // current type until a user switches it on.
                      labelFamilyDocument.FamilyManager.Set(familyParamText, 0);
                    }
                    transaction.commit();
                  }
                }

                // Loads the edited label family back into the project so placed labels pick up the
                // changes.
                family = CSupport.loadFamily(ref labelFamilyDocument , document);

                CTransaction t2 = new CTransaction(document, "Family Document 03");
                using(t2)
                {
                  t2.start();
                  family.Name = family.Name;
                  t2.commit();
                }
              }
              catch (Exception)
              {
                document.Application.WriteJournalComment("Occures Unhadled Exception in symbol converstion  in Text Attribute ", false);
                if(labelFamilyDocument != null)
                {
                  // Any failure for this label discards its edits by closing the label family
                  // unsaved; the loop continues.
                  labelFamilyDocument.Close(false);
                }
                labelFamilyDocument = null; 
              }
            }
          }
        }
      // The result does not report failures; those appear only in the journal.
      return true;
      }

        /// <summary>
        /// Variant for labels without a nested symbol: editSmartLabels runs directly on each
        /// label's family. Each visibility parameter becomes an instance parameter set to No, and
        /// the family is loaded back into the project. Keep-text-readable is not touched here.
        /// </summary>
        internal static bool updateNonRotatableSmartLabelSymbol(CLabelData lData, List<CTextAttribute> textAttributeList, Document document)
        {
            Document labelFamilyDocument;
            CTransaction transMakeEmptyParameters, transGroup;

            FamilyParameter familyParamText;

            string paramName;

            Family family;

            List<string> list = null;

            foreach (ElementId labelElemId in lData.labelElemIds)
            {
                list = new List<string>();


                FamilyInstance instance1 = document.GetElement(labelElemId) as FamilyInstance;

                if (instance1 != null)
                {
                    labelFamilyDocument = document.EditFamily(instance1.Symbol.Family);
                    try
                    {
                        list = CTextAttribute2D.editSmartLabels(lData, textAttributeList, ref labelFamilyDocument, document);
                        using (transMakeEmptyParameters = new CTransaction(labelFamilyDocument, "Family Document 03"))
                        {
                            transMakeEmptyParameters.start();
                            foreach (String str1 in list)
                            {
                                paramName = str1;
                                familyParamText = labelFamilyDocument.FamilyManager.get_Parameter(paramName);
                                if (familyParamText != null)
                                {
                                    // Making the parameter an instance parameter lets each placed
                                    // label toggle its own attribute texts; 0 starts them hidden.
                                    labelFamilyDocument.FamilyManager.MakeInstance(familyParamText);
                                labelFamilyDocument.FamilyManager.Set(familyParamText, 0);
                                }
                            }
                            transMakeEmptyParameters.commit();

                            // Loading runs after the commit, while still inside the using block of
                            // the first transaction.
                            family = CSupport.loadFamily(ref labelFamilyDocument, document);

                            using (transGroup = new CTransaction(document, "Family Document 03"))
                            {

                                transGroup.start();
                                family.Name = family.Name;
                                transGroup.commit();
                            }
                        }

                    }
                    catch (Exception )
                    {
                        document.Application.WriteJournalComment("Occures Unhadled Exception in symbol converstion in Text Attribute", false);
                        if (labelFamilyDocument != null)
                        {
                            labelFamilyDocument.Close(false);
                        }
                        labelFamilyDocument = null;
                    }
                }
            }
            return true;
        }




      /// <summary>
      /// Writes where text of the given height extends below and above its insertion point for each
      /// alignment, through caller-supplied pointers that must point at writable doubles. For h =
      /// 3: BOTTOM_LEFT gives 0 and 3, BOTTOM_CENTER and the CENTER flags give 1.5 and 1.5,
      /// TOP_*_XYZ gives 3 and 0, and unknown flags give 0 and 3.
      /// </summary>
      internal static unsafe void getYMoveFactor(double textHeight, textAlignmentFlag textAlignFlag, double* minFacY, double* maxFacY)
    {
      switch(textAlignFlag)
      {
        case textAlignmentFlag.ALLIGN_BOTTOM_LEFT:
        case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT:
        case textAlignmentFlag.ALLIGN_BOTTOM_LEFT_XYZ:
        case textAlignmentFlag.ALLIGN_BOTTOM_CENTER_XYZ:
        case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT_XYZ:
        {
          *minFacY = (double)(0);
          *maxFacY = (double)(1*textHeight);
          break;
        }
        case textAlignmentFlag.ALLIGN_BOTTOM_CENTER:
        case textAlignmentFlag.ALLIGN_CENTER_LEFT:
        case textAlignmentFlag.ALLIGN_CENTER_CENTER:
        case textAlignmentFlag.ALLIGN_CENTER_RIGHT:
        case textAlignmentFlag.ALLIGN_CENTER_CENTERQ:
        {
          *minFacY = (double)(0.5*textHeight);
          *maxFacY = (double)(0.5*textHeight);
          break;
        }
        case textAlignmentFlag.ALLIGN_TOP_LEFT_XYZ:
        case textAlignmentFlag.ALLIGN_TOP_CENTER_XYZ:
        case textAlignmentFlag.ALLIGN_TOP_RIGHT_XYZ:
        {
          *minFacY = (double)(1*textHeight);
          *maxFacY = (double)(0);
          break;
        }

        default:
        {
          *minFacY = (double)(0);
          *maxFacY = (double)(1*textHeight);
          break;
        }
      }
    }

      /// <summary>
      /// Returns the shift along the up vector that editSmartLabels applies when placing text. The
      /// plain BOTTOM flags give -textSize/3, TOP_*_XYZ gives +textSize/3, and every other flag,
      /// including BOTTOM_*_XYZ and CENTER, gives 0. For example 0.0082 ft with BOTTOM_LEFT gives
      /// about -0.0027 ft.
      /// </summary>
      internal static double getYMoveFactor(double textSize, textAlignmentFlag textAlignFlag)
      {
          double tmpDouble = 0;

          switch (textAlignFlag)
          {
              case textAlignmentFlag.ALLIGN_BOTTOM_LEFT:
              case textAlignmentFlag.ALLIGN_BOTTOM_CENTER:
              case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT:
                  {
                      tmpDouble = (double)-1 * textSize/3;
                      break;
                  }
              case textAlignmentFlag.ALLIGN_TOP_LEFT_XYZ:
              case textAlignmentFlag.ALLIGN_TOP_CENTER_XYZ:
              case textAlignmentFlag.ALLIGN_TOP_RIGHT_XYZ:
                  {
                      tmpDouble = (double)textSize / 3;
                      break;
                  }

              default:
                  {
                      break;
                  }

          }
          return tmpDouble;
      }


      /// <summary>
      /// X counterpart of the pointer-based Y method: LEFT flags give 0 and h, CENTER flags h/2
      /// each, RIGHT flags h and 0. For example h = 4 with CENTER_RIGHT gives 4 and 0. There is no
      /// default branch, so for any other flag the pointed-to values are left as they were.
      /// </summary>
      internal static unsafe void getXMoveFactor(double textHeight, textAlignmentFlag textAlignFlag, double* minFacX, double* maxFacX)
    {
      switch(textAlignFlag)
      {
        case textAlignmentFlag.ALLIGN_BOTTOM_LEFT:
        case textAlignmentFlag.ALLIGN_BOTTOM_LEFT_XYZ:
        case textAlignmentFlag.ALLIGN_CENTER_LEFT:
        case textAlignmentFlag.ALLIGN_TOP_LEFT_XYZ:
        {
          *minFacX = (double)(0);
          *maxFacX = (double)(textHeight);
          break;
        }
        case textAlignmentFlag.ALLIGN_BOTTOM_CENTER:
        case textAlignmentFlag.ALLIGN_BOTTOM_CENTER_XYZ:
        case textAlignmentFlag.ALLIGN_CENTER_CENTER:
        case textAlignmentFlag.ALLIGN_TOP_CENTER_XYZ:
        case textAlignmentFlag.ALLIGN_CENTER_CENTERQ:
        {
          *minFacX = (double)(0.5*textHeight);
          *maxFacX = (double)(0.5*textHeight);
          break;
        }
        case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT:
        case textAlignmentFlag.ALLIGN_BOTTOM_RIGHT_XYZ:
        case textAlignmentFlag.ALLIGN_CENTER_RIGHT:
        case textAlignmentFlag.ALLIGN_TOP_RIGHT_XYZ:
        {
          *minFacX = (double)(1*textHeight);
          *maxFacX = (double)(0);
          break;
        }
      }
    }
  }
}
