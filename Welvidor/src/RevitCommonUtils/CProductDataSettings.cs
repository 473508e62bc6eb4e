/*
 * Holds the settings describing one product variant: identifiers, symbol and family file names, an
 * optional in-memory source stream and the variant's size. GetProductDimensions fills Height and
 * Width by parsing VariantID, so VariantID has to be set first. Dispose only drops the stream
 * reference held here.
 */
using System;
using System.IO;

namespace Welvidor.RevitCommonUtils
{
	//#####################################################################
	// CProductDataSettings
	//###################################################################
	public class CProductDataSettings : IDisposable
	{
		#region Data members

		/// <summary>
		/// Optional source stream; it starts null and is set back to null on Dispose.
		/// </summary>
		MemoryStream m_sourceQb;

		string m_productID;

		string m_variantID;

		short m_width;

		short m_height;

		short m_sizingMode;

		string m_productCode;

		string m_rfaName;

		string m_dictionary;

		string m_symbolPath;

		string m_symbolId;

		string m_additionalSymbolId;

		string m_parametricSymbolRfaPath;
		#endregion


		#region Constructors

		/// <summary>
		/// Most string settings start empty rather than null. RfaName is not set here and stays
		/// null, and Width, Height and SizingMode start at zero.
		/// </summary>
		public CProductDataSettings()
		{
			SourceQb = null;
			ProductID = "";
			VariantID = "";
			ProductCode = "";
			Dictionary = "";
			SymbolPath = "";
			SymbolId = "";
			AdditionalSymbolId = "";
			ParametricSymbolRfaPath = "";
		}
		#endregion


		#region Non-Public Methods

		/// <summary>
		/// Only clears the reference, so this object no longer holds the stream.
		/// </summary>
		void releaseManagedResources()
		{
			// dispose managed resources here
			if (SourceQb != null)
			{
				SourceQb = null;
			}
		}
		#endregion


		#region Public Virtual Methods
		#endregion


		#region Public Abstract Methods
		#endregion


		#region Public Methods

		//******************************************************************
		public void GetProductDimensions()
		{
			// Splits VariantID on semicolons, reading the second field as Height and the third as
			// Width; the first field and any later ones are ignored. For example, "A;120;80" sets
			// Height 120 and Width 80. A blank VariantID leaves both values unchanged, and with
			// only two fields Width keeps its value.
			int i_;
			string[] groups = null;
			if (!string.IsNullOrWhiteSpace(VariantID))
			{
				groups = VariantID.Split(';');
				for (i_ = 0;i_ < groups.Length; ++i_)
				{
					int h_;
					int w_;
					if (1 == i_)
					{
						// A field that does not parse leaves h_ at zero, so Height becomes 0
						// instead of keeping its old value; the same holds for Width below.
						int.TryParse(groups[i_], out h_);
						Height = (short) h_;
					}
					else if (2 == i_)
					{
						int.TryParse(groups[i_], out w_);
						Width = (short) w_;
					}
				}
			}
		}
		#endregion


		#region Properties

		public MemoryStream SourceQb
		{
			get
			{
				MemoryStream r_ = m_sourceQb;
				return r_;
			}

			set
			{
				m_sourceQb = value;
			}
		}

		public string ProductID
		{
			get
			{
				string r_ = m_productID;
				return r_;
			}

			set
			{
				m_productID = value;
			}
		}

		public string VariantID
		{
			get
			{
				string r_ = m_variantID;
				return r_;
			}

			set
			{
				m_variantID = value;
			}
		}

		public short Width
		{
			get
			{
				short r_ = m_width;
				return r_;
			}

			set
			{
				m_width = value;
			}
		}

		public short Height
		{
			get
			{
				short r_ = m_height;
				return r_;
			}

			set
			{
				m_height = value;
			}
		}

		public short SizingMode
		{
			get
			{
				short r_ = m_sizingMode;
				return r_;
			}

			set
			{
				m_sizingMode = value;
			}
		}

		public string ProductCode
		{
			get
			{
				string r_ = m_productCode;
				return r_;
			}

			set
			{
				m_productCode = value;
			}
		}

		public string RfaName
		{
			get
			{
				string r_ = m_rfaName;
				return r_;
			}

			set
			{
				m_rfaName = value;
			}
		}

		public string Dictionary
		{
			get
			{
				string r_ = m_dictionary;
				return r_;
			}

			set
			{
				m_dictionary = value;
			}
		}

		public string SymbolPath
		{
			get
			{
				string r_ = m_symbolPath;
				return r_;
			}

			set
			{
				m_symbolPath = value;
			}
		}

		public string SymbolId
		{
			get
			{
				string r_ = m_symbolId;
				return r_;
			}

			set
			{
				m_symbolId = value;
			}
		}

		public string AdditionalSymbolId
		{
			get
			{
				string r_ = m_additionalSymbolId;
				return r_;
			}

			set
			{
				m_additionalSymbolId = value;
			}
		}

		public string ParametricSymbolRfaPath
		{
			get
			{
				string r_ = m_parametricSymbolRfaPath;
				return r_;
			}

			set
			{
				m_parametricSymbolRfaPath = value;
			}
		}
		#endregion
		#region Members of IDisposable


		/// <summary>
		/// With true, the stream reference is cleared; with false, nothing is released.
		/// </summary>
		protected virtual void Dispose(bool cleanDisposalNeeded)
		{
			//*************************************************************
			if (cleanDisposalNeeded == true)
			{
				// Clean disposal, first part
				releaseManagedResources();
			}
		}

		public void Dispose()
		{
			//*************************************************************
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}


		#endregion
	}
}
