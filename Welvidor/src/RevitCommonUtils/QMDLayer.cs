/*
 * Creates a named subcategory under the family's own category and gives it a fixed line colour.
 * The drawing classes look subcategories up by name, so this must run before they use that name.
 */
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public class QMDLayer : QMDBase
	{
		/// <summary>
		/// This field hides the QMDBase field of the same name, and subCategory reads this one.
		/// </summary>
		private string m_subCategoryName;

		private string m_categoryName;

		public string subCategoryName
		{
			set
			{
				m_subCategoryName = value;
			}
		}

		public string categoryName
		{
			set
			{
				m_categoryName = value;
			}
		}

		public void subCategory(Autodesk.Revit.ApplicationServices.Application m_revitApp, Autodesk.Revit.DB.Document m_familyDocument)
		{
			Autodesk.Revit.Creation.FamilyItemFactory factory = null;
			Category familyCategory = null;
			Category newSubCategory = null;
			Color lineColor = null;
			Exception ex = null;
			try
			{
				factory = m_familyDocument.FamilyCreate;
				familyCategory = m_familyDocument.OwnerFamily.FamilyCategory;
				newSubCategory = m_familyDocument.Settings.Categories.NewSubcategory(familyCategory, m_subCategoryName);
				int red = 100;
				int green = 150;
				int blue = 200;
				// The components 100, 150 and 200 (red, green, blue) fit in a byte, so the casts
				// keep their values.
				lineColor = new Color((byte)red, (byte)green, (byte)blue);
				newSubCategory.LineColor = lineColor;
			}
			catch (Exception ex2)
			{
				ex = ex2;
				m_errCount++;
				geomErr = 1;
				m_errorInfo = m_errorInfo + "QMDLayer/Unexpected exceptions occur When Creating subCategory : " + ex.ToString() + "\r\n";
			}
			GC.KeepAlive((object)this);
		}
	}
}
