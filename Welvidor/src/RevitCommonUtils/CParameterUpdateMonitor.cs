/*
 * Records Revit parameter updates while monitoring is switched on, through one shared monitor
 * object. Callers get it with instance() and call start to clear earlier items and enable
 * recording. They then pass each update to checkAndAddItem as a CParameterMonitorItem, read items,
 * and call stop to disable recording and clear. By default only updates whose status is not
 * Success are kept, and the options given to start are only stored and exposed.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
	public class CParameterUpdateOptions
	{
		#region Data members

		bool m_checkAllowVaryBetweenGroups;

		#endregion


		#region Constructors

		public CParameterUpdateOptions()
		{
			checkAllowVaryBetweenGroups = false;
		}

		#endregion


		#region Non-Public Methods
		#endregion


		#region Public Virtual Methods
		#endregion


		#region Public Abstract Methods
		#endregion


		#region Public Methods
		#endregion


		#region Properties

		public bool checkAllowVaryBetweenGroups
		{
			get
			{
				bool r_ = m_checkAllowVaryBetweenGroups;
				return (bool)r_;
			}

			set
			{
				m_checkAllowVaryBetweenGroups = value;
			}
		}
		#endregion
	}

	public class CParameterMonitorItem
	{
		#region Data members

		Document m_document;

		Parameter m_parameter;

		ParameterUpdateStatus m_status;

		string m_description;

		#endregion


		#region Constructors

		/// <summary>
		/// The parameter must be non-null and belong to an element, since the document is taken
		/// from parameter.Element.
		/// </summary>
		public CParameterMonitorItem(Parameter parameter, ParameterUpdateStatus status, string description)
		{
			this.parameter = parameter;
			document = parameter.Element.Document;
			this.status = status;
			this.description = description;
		}

		#endregion


		#region Non-Public Methods
		#endregion


		#region Public Virtual Methods
		#endregion


		#region Public Abstract Methods
		#endregion


		#region Public Methods
		#endregion


		#region Properties

		public Document document
		{
			get
			{
				Document r_ = m_document;
				return r_;
			}

			set
			{
				m_document = value;
			}
		}

		public Parameter parameter
		{
			get
			{
				Parameter r_ = m_parameter;
				return r_;
			}

			set
			{
				m_parameter = value;
			}
		}

		public ParameterUpdateStatus status
		{
			get
			{
				ParameterUpdateStatus r_ = m_status;
				return r_;
			}

			set
			{
				m_status = value;
			}
		}

		public string description
		{
			get
			{
				string r_ = m_description;
				return r_;
			}

			set
			{
				m_description = value;
			}
		}
		#endregion
	}

	public class CParameterUpdateMonitor
	{
		#region Static member data

		/// <summary>
		/// Created on the first instance() call and never replaced afterwards; start and stop reuse
		/// this same object.
		/// </summary>
		static CParameterUpdateMonitor sm_instance;
		#endregion


		#region Data members

		CParameterUpdateOptions m_options;

		bool m_isEnabled;

		bool m_monitorOnlyErrors;

		List<CParameterMonitorItem> m_items;
		#endregion


		#region Constructors

		/// <summary>
		/// The private default sealed constructor
		/// </summary>
		private CParameterUpdateMonitor()
		{
			m_isEnabled = false;
			m_monitorOnlyErrors = true;
			m_items = new List<CParameterMonitorItem>();
		}
		#endregion


		#region Non-Public Methods
		#endregion


		#region Public Virtual Methods
		#endregion


		#region Public Abstract Methods
		#endregion


		#region Public Methods

		public static CParameterUpdateMonitor instance()
		{
			if (sm_instance == null)
			{
				sm_instance = new CParameterUpdateMonitor();
			}

			CParameterUpdateMonitor r_ = sm_instance;
			return r_;
		}

		public void start(CParameterUpdateOptions options)
		{
			reset();
			m_options = options;
			m_isEnabled = true;
		}

		/// <summary>
		/// Same as start(options), but with default options, where checkAllowVaryBetweenGroups is
		/// false.
		/// </summary>
		public void start()
		{
			reset();
			m_options = new CParameterUpdateOptions();
			m_isEnabled = true;
		}

		/// <summary>
		/// Disables recording and then clears, so items collected since start are discarded.
		/// monitorOnlyErrors keeps its value for the next start.
		/// </summary>
		public void stop()
		{
			m_isEnabled = false;
			reset();
		}

		public void reset()
		{
			m_items.Clear();
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Returns true only when the item was stored, and nothing is stored while disabled. With
		/// monitorOnlyErrors set, items with status Success are skipped. For example, after start,
		/// an item with any other status is added and returns true. A Success item returns false
		/// unless monitorOnlyErrors was set to false.
		/// </summary>
		public bool checkAndAddItem(CParameterMonitorItem item)
		{
			const bool c_onlyErrors = true;
			bool r_ = false;

			if (m_isEnabled == true)
			{
				if ((m_monitorOnlyErrors == c_onlyErrors) &&
					 (item.status == ParameterUpdateStatus.Success)
					)
				{
					// Not adding this because it was OK and should be ignored
				}
				else
				{
					// Adding this item because it failed or all items are monitored
					m_items.Add(item);
					r_ = true;
				}
			}

			return (bool)r_;
		}
		#endregion


		#region Properties

		#region Get

		public bool isEnabled
		{
			get
			{
				bool r_ = m_isEnabled;
				return (bool)r_;
			}
		}

		#endregion


		#region Get/Set

		public bool monitorOnlyErrors
		{
			get
			{
				bool r_ = m_monitorOnlyErrors;
				return (bool)r_;
			}

			set
			{
				m_monitorOnlyErrors = value;
			}
		}

		#endregion


		#region Get

		/// <summary>
		/// Null until start is first called; afterwards it is the object given to start(options)
		/// itself.
		/// </summary>
		public CParameterUpdateOptions options
		{
			get
			{
				CParameterUpdateOptions r_ = m_options;
				return r_;
			}
		}

		/// <summary>
		/// Returns the live list, so caller changes affect the monitor, and the next start, stop or
		/// reset clears it.
		/// </summary>
		public List<CParameterMonitorItem> items
		{
			get
			{
				List<CParameterMonitorItem> r_ = m_items;
				return r_;
			}
		}
		#endregion
		#endregion
	}
}
