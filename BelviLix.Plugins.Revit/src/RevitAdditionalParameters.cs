/*
 * Sets extra parameter values on one type of a Revit family document from a list of key-value
 * items. It makes the type named by the symbol the current type, then points the Revit application
 * at the customer shared-parameter file for the duration of the call. Each visible item is then
 * either bound as a shared parameter by GUID or found or added as a plain parameter by item name,
 * and its value is written. The application's previous shared-parameter file is put back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Revit
{
  public static class RevitAdditionalParameters
  {
    public static void SetAdditionalParameters(Document familyDocument, Autodesk.Revit.ApplicationServices.Application revitApp, List<FamilyType> familyTypes, string symbolName, List<KeyValueItem> additionalProps)
    {
      // Stays null until the setting is read, so the finally block only restores a path that was
      // actually replaced.
      string original = null;
      try
      {
        string path = CustomerSpecificData.SharedParamFilename;
        string groupName = CustomerSpecificData.SharedParamGroupName;
        if (additionalProps == null || additionalProps.Count == 0 || string.IsNullOrEmpty(path) || familyTypes == null ||
            familyTypes.Count == 0) return;

        // Single throws if no type or several types match symbolName; the exception then
        // reaches the caller and no parameters are set.
        familyDocument.FamilyManager.CurrentType = familyTypes.Single(type => type.Name.Equals(symbolName));

        if (revitApp == null) throw new Exception("Revit application is not defined");
        original = revitApp.SharedParametersFilename;
        revitApp.SharedParametersFilename = path;

        // Reads whatever file the application currently points to, which is why the path must be
        // switched first.
        DefinitionFile sharedParameterFile = revitApp.OpenSharedParameterFile();

        foreach (KeyValueItem prop in additionalProps)
        {
          if (!prop.Visible) continue;

          if (prop.Shared)
          {
            // Let us check if this parameter is the required one.
            // If not construct and attach one.
            ExternalDefinition def =
              sharedParameterFile.GetParameterDefinition(prop.Guid, groupName);

            FamilyParameter param =
              familyDocument.FamilyManager.get_Parameter(new Guid(prop.Guid));
            if (param == null)
            {
              // With no existing parameter and no definition in the file, there is nothing to add,
              // so the item is skipped.
              if (def == null) continue;
              param = familyDocument.FamilyManager.AddParameter(def, def.GroupTypeId(), prop.InstanceParam);
            }

            if (param == null) continue;

            // def is null when the parameter already existed but the file lacks its GUID, so a
            // null data type is passed then.
            param.SetFamilyParameterValue(prop.Value, familyDocument, ParameterExtensions.GetParameterUnitType(prop.Unit, ((Definition) def)?.GetDataType()));
          }
          else
          {
            // Non-shared items default to Text unless the shared file holds a definition with the
            // same GUID, and an empty type skips the item.
            string type = "Text";
            ExternalDefinition textDefinition = sharedParameterFile.GetParameterDefinition(prop.Guid, groupName);
            if (textDefinition != null) type = RevitUtils.GetParameterType(textDefinition);
            if (string.IsNullOrEmpty(type)) continue;

            FamilyParameter param =
              familyDocument.FamilyManager.get_Parameter(prop.Item) ?? familyDocument.FamilyManager.AddPluginParameter(prop.Item, "INVALID", type, true);
            param?.SetFamilyParameterValue(prop.Value, familyDocument, null);
          }
        }
      }
      finally
      {
        if (original != null) revitApp.SharedParametersFilename = original; // Remember to restore old setting
      }
    }
  }
}
