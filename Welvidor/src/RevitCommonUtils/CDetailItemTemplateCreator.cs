/*
 * Adds a sheet view and an unmanaged symbol-model pointer to the family template creator, and
 * sends both dispose paths through their own cleanup call before the base disposal.
 */
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public partial class CDetailItemTemplateCreator : CFamilyTemplateCreator
	{
		protected View m_sheetView;

		protected unsafe CMcSymbolModel* m_mcsModel;

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// The finally block makes base.Dispose run even when the cleanup call throws.
				try
				{
					iof();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					iog();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
	}
}
