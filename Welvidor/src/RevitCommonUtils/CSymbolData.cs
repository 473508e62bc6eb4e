/*
 * Holds a pointer to a native symbol database; Dispose() runs DisposeNative and then suppresses
 * finalization.
 */
using System;
using System.Windows.Forms;

using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public partial class CSymbolData : IDisposable
	{
        protected unsafe CMcSymbolDb* symbolServer;
		
		protected virtual void Dispose(bool disposing)
		{
			// When disposing is false nothing runs, so native cleanup happens only through an
			// explicit Dispose() call.
			if (disposing)
				DisposeNative();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
            GC.KeepAlive(this);
		}
	}
}
