/*
 * Creates Revit assembly instances from element ids and picks names that avoid clashing with
 * existing assemblies. Create uses two transactions, one to build the assembly and one to set its
 * type name. A rename failure therefore leaves the already committed assembly in place.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Revit
{
    public static class RevitAssembly
    {
        /// <summary>
        /// A failure in either transaction is rolled back and rethrown as an Exception carrying
        /// only a fixed message. The rename step is skipped if no assembly instance came back.
        /// </summary>
        public static void Create(UIDocument revitUiDoc,
            List<ElementId> elementIds,
            ElementId namingCategoryId,
            string name)
        {
            AssemblyInstance assemblyInstance = null;
            using (var transaction = new Transaction(revitUiDoc.Document))
            {
                try
                {
                    transaction.Start("Create Revit assembly");
                    assemblyInstance = AssemblyInstance.Create(revitUiDoc.Document, elementIds, namingCategoryId);
                    transaction.Commit();

                }
                catch (Exception)
                {
                    transaction.RollBack();
                    throw new Exception("Revit assembly creation failed.");
                } 
            }

            if (assemblyInstance is null)
            {
                return;
            }

            using (var transaction = new Transaction(revitUiDoc.Document))
            {
                try
                {
                    transaction.Start("Rename Revit assembly");
                    assemblyInstance.AssemblyTypeName = name;
                    transaction.Commit();
                }
                catch
                {
                    transaction.RollBack();
                    throw new Exception("Revit assembly rename failed.");
                }
            }
             
        }

        /// <summary>
        /// An empty name yields a fresh GUID string. If an assembly already uses the name, suffixes
        /// _2, _3 and onward are tried in order and the first unused one is returned. Example: with
        /// Duct and Duct_2 present, Duct gives Duct_3. If every suffix up to _9998 is taken, the
        /// loop ends with i at 9999 and Duct_9999 is returned.
        /// </summary>
        public static string GetUniqueName(UIDocument revitUiDoc, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Guid.NewGuid().ToString();
            }

            var collector = new FilteredElementCollector(revitUiDoc.Document);
            var allElements = collector
                .OfCategory(BuiltInCategory.OST_Assemblies)
                .ToElements();

            foreach (var element in allElements)
            {
                if (element is not AssemblyInstance ai) continue;

                if (ai.Name != name)
                    continue;

                int i = 2;
                for (; i < 9999; i++)
                {
                    var exists = allElements
                        .Where(e => e is AssemblyInstance)
                        .Cast<AssemblyInstance>()
                        .Any(el => el.Name == $"{name}_{i}");

                    if (!exists)
                    {
                        break;
                    }
                }

                return $"{name}_{i}";
            }

            return name;
        }
    }
}
