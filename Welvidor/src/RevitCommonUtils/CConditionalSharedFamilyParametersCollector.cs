/*
 * Builds a list of shared parameter GUIDs when the object is constructed. The constructor looks up
 * the SuspensionLength definition in the CParamDefs instance for the given application and stores
 * that definition's guid. Guids then hands the same list to callers.
 */
using Autodesk.Revit.ApplicationServices;
using System;
using System.Collections.Generic;

namespace Welvidor.RevitCommonUtils
{
	public class CConditionalSharedFamilyParametersCollector : IDisposable
	{
		private List<Guid> m_guids;

		public CConditionalSharedFamilyParametersCollector(Application application)
		{
			CParamDefs paramDefs = null;
			CSharedParamDef csharedParamDef = null;
			this.m_guids = new List<Guid>();
			paramDefs = CParamDefs.instance(application);
			csharedParamDef = paramDefs.definition(CSharedParamId.SuspensionLength);
			Guid item = csharedParamDef.guid;
			this.m_guids.Add(item);
			GC.KeepAlive(this);
		}

		private void releaseResources()
		{
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, so a caller that adds or removes entries
		/// changes what every later caller sees.
		/// </summary>
		public List<Guid> Guids
		{
			get
			{
				List<Guid> result = this.m_guids;
				return result;
			}
		}

		protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.releaseResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
