/*
 * Base class for template creators that keep a Revit document and a content folder path.
 * Subclasses override create to build something, and Dispose follows the standard disposable
 * pattern with a virtual Dispose(bool).
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public class CFamilyTemplateCreator : IDisposable
	{
		protected Document m_document;

		protected string m_mrvContentFolder;

		public CFamilyTemplateCreator(Document documentIn, string mrvContentFolder)
		{
			m_document = documentIn;
			m_mrvContentFolder = mrvContentFolder;
		}

		private void releaseResources()
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool create()
		{
			// Subclasses override this method. The base version builds nothing and returns false.
			return false;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				releaseResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			// Keeps this object reachable until Dispose(true) has returned.
			GC.KeepAlive(this);
		}
	}
}
