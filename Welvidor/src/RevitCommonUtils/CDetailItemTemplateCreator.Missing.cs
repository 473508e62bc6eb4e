using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public partial class CDetailItemTemplateCreator
	{
		/// <summary>
		/// A creator of a detail item family template in documentIn from the 2D symbol model (which stays the
		/// caller's), with the templates under mrvContentFolder.
		/// </summary>
		public unsafe CDetailItemTemplateCreator(Document documentIn, string mrvContentFolder, CMcSymbolModel* mcsModel) : base(documentIn, mrvContentFolder)
		{
			m_mcsModel = mcsModel;
		}

		/// <summary>
		/// The explicit Dispose: drops the sheet view, then what iog releases.
		/// </summary>
		private void iof()
		{
			m_sheetView = null;
			iog();
		}

		/// <summary>
		/// The finalizer path: the symbol model is the caller's, so only the reference is dropped.
		/// </summary>
		private unsafe void iog()
		{
			m_mcsModel = null;
		}
	}
}
