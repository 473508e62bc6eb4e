/*
 * Times named steps of a family-building process with a Stopwatch and builds a plain-text report
 * of the timed slots. A caller opens a slot with startTimeLog, giving the family size, model and
 * operation, and counts processed items by raising nItemsPerTimeSlot. endTimeLog closes the slot,
 * records the elapsed time and appends a report block when items were counted. The stopwatch is
 * not reset between slots, so elapsed time accumulates unless resetTimeLog is called; pause and
 * resume stop and restart it without resetting. Instances compare by their last recorded
 * milliseconds, so sorting puts the slowest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
	//#####################################################################
	//	CWatcher
	//###################################################################
	public class CWatcher : IComparable, IDisposable
	{
		#region Data members

		string m_familyTypeName;

		string m_modelName;

		string m_currentOperation;

		/// <summary>
		/// Items counted in the current slot; it is added to nItemsPerFamily and zeroed when the
		/// next slot starts.
		/// </summary>
		int m_nItemsPerTimeSlot;

		/// <summary>
		/// Running total of items from earlier slots. The slot still open, or just ended, is not
		/// included until the next startTimeLog.
		/// </summary>
		int m_nItemsPerFamily;

		TimeSpan m_elapsedTime;

		/// <summary>
		/// Whole milliseconds at the last endTimeLog, used by CompareTo; elapsedTime holds the same
		/// reading at full precision.
		/// </summary>
		long m_elapsedMilliseconds;

		string m_name;

		/// <summary>
		/// Report lines: six per slot that counted items, each block ending with an empty line.
		/// </summary>
		List<string> m_result;

		Stopwatch m_stopWatch;
		#endregion


		#region Constructors

		//******************************************************************
		public CWatcher(string name)
		{
			m_name = name;
			m_stopWatch = new Stopwatch();
			m_result = new List<string>();
			nItemsPerFamily = 0;
			nItemsPerTimeSlot = 0;
		}
		#endregion


		#region Non-Public Methods

		void releaseManagedResources()
		{
			// dispose managed resources here
			if (m_stopWatch.IsRunning == true)
			{
				m_stopWatch.Stop();
			}

			GC.KeepAlive(this);
		}
		#endregion


		#region Public Virtual Methods

		//******************************************************************
		public virtual int CompareTo(object obj)
		{
			// Orders by elapsedMilliseconds descending, so sorting puts longer timings first. For
			// example, a watcher at 500 ms compared with one at 200 ms returns -1. Anything that
			// is not a CWatcher, including null, also returns -1.
			int r_;

			CWatcher watch = null;
			watch = obj as CWatcher;

			if (watch == null)
			{
				r_ = -1;
			}
			else if (elapsedMilliseconds > watch.elapsedMilliseconds)
			{
				GC.KeepAlive(this);
				r_ = -1;
			}
			else if (elapsedMilliseconds < watch.elapsedMilliseconds)
			{
				GC.KeepAlive(this);
				r_ = 1;
			}
			else
			{
				r_ = 0;
			}
	
			return r_;
		}
		#endregion


		#region Public Methods

		//******************************************************************
		public bool startTimeLog(
 			string familyTypeNameIn,
 			string modelNameIn,
			string currentOperationIn
		)
		{
			// Always returns true. The stopwatch starts without a reset, so its reading continues
			// from previous slots; call resetTimeLog first to get a per-slot time.
			bool r_ = true;

			familyTypeName = familyTypeNameIn;
			modelName = modelNameIn;
			currentOperation = currentOperationIn;
			// Folds the finished slot's count into the family total before zeroing it for the new
			// slot.
			nItemsPerFamily += nItemsPerTimeSlot;
			nItemsPerTimeSlot = 0;
			m_stopWatch.Start();
			GC.KeepAlive(this);
			return r_;
		}

		//******************************************************************
		public bool endTimeLog()
		{
			//*************************************************************
			bool r_ = false;

			// Stopping before reading makes Elapsed and ElapsedMilliseconds agree with each other.
			m_stopWatch.Stop();
			TimeSpan ts = m_stopWatch.Elapsed;
			elapsedTime = ts;
			elapsedMilliseconds = m_stopWatch.ElapsedMilliseconds;
			// Format and display the TimeSpan value.
			string elapsedText = string.Format("{0:00}:{1:00}:{2:00}.{3:0000}",
				ts.Hours, ts.Minutes, ts.Seconds,
				ts.Milliseconds);
			// A slot with no counted items still updates elapsedTime and elapsedMilliseconds but
			// adds no lines to the report.
			if (nItemsPerTimeSlot > 0)
			{
				string number = null;
				m_result.Add("Family Size: " + familyTypeName);
				m_result.Add("Model: " + modelName);
				m_result.Add("Operation: " + currentOperation);
				// The text is built from the Hours, Minutes, Seconds and Milliseconds components,
				// with milliseconds padded to four digits. For example, 1 h 2 min 3 s 45 ms shows
				// as 01:02:03.0045, and whole days are not shown.
				m_result.Add("Time used [hh:mm:ss.ms]: " + elapsedText);
				number = nItemsPerTimeSlot.ToString();
				m_result.Add("Number Of Items Processed: " + number);
				// Empty line added
				m_result.Add("");
			}

			GC.KeepAlive(this);
			r_ = true;
			return r_;
		}

		//******************************************************************
		public bool stopTimeLog()
		{
			bool r_ = true;

			// Stops without recording anything: elapsedTime, elapsedMilliseconds and the report
			// keep the values from the last endTimeLog.
			m_stopWatch.Stop();

			GC.KeepAlive(this);
			return r_;
		}

		//******************************************************************
		public bool resetTimeLog()
		{
			bool r_ = true;

			// Zeroes and stops the stopwatch, but leaves the recorded elapsed values and the
			// report lines as they are.
			m_stopWatch.Reset();

			GC.KeepAlive(this);
			return r_;
		}

		//******************************************************************
		public bool pauseTimeLog()
		{
			bool r_ = true;

			// Same effect as stopTimeLog; the accumulated time is kept, so resumeTimeLog continues
			// from it.
			m_stopWatch.Stop();

			GC.KeepAlive(this);

			return r_;
		}

		public bool resumeTimeLog()
		{
			bool r_ = true;

			// Starting an already running stopwatch has no effect, so a resume without a pause
			// changes nothing.
			m_stopWatch.Start();

			GC.KeepAlive(this);
			return r_;
		}
		#endregion


		#region Properties

		//#########################################################
		public List<string> result
		{
			get
			{
				// Returns the live list, so callers see later slots appended and can clear it.
				List<string> r_ = m_result;
				return r_;
			}
		}

		public string familyTypeName
		{
			get
			{
				string r_ = m_familyTypeName;
				return r_;
			}

			set
			{
				m_familyTypeName = value;
			}
		}

		public string modelName
		{
			get
			{
				string r_ = m_modelName;
				return r_;
			}

			set
			{
				m_modelName = value;
			}
		}

		public string currentOperation
		{
			get
			{
				string r_ = m_currentOperation;
				return r_;
			}

			set
			{
				m_currentOperation = value;
			}
		}

		public int nItemsPerTimeSlot
		{
			get
			{
				int r_ = m_nItemsPerTimeSlot;
				return r_;
			}

			set
			{
				m_nItemsPerTimeSlot = value;
			}
		}
	
		public int nItemsPerFamily
		{
			get
			{
				int r_ = m_nItemsPerFamily;
				return r_;
			}

			set
			{
				m_nItemsPerFamily = value;
			}
		}

		public TimeSpan elapsedTime
		{
			get
			{
				TimeSpan r_ = m_elapsedTime;
				return r_;
			}

			set
			{
				m_elapsedTime = value;
			}
		}

		public long elapsedMilliseconds
		{
			get
			{
				long r_ = m_elapsedMilliseconds;
				return r_;
			}

			set
			{
				m_elapsedMilliseconds = value;
			}
		}

		//#########################################################
		public static string notApplicable
		{
			get
			{
				string r_ = "N/A";
				return r_;
			}
		}

		//#########################################################
		public static string addDimensionsToReferencePlanes
		{
			get
			{
				string r_ = "Add Dimensions to Reference Planes";
				return r_;
			}
		}

		//#########################################################
		public static string addFamilyType
		{
			get
			{
				string r_ = "Add Family Type";
				return r_;
			}
		}

		//#########################################################
		public static string addFirstFamilyType
		{
			get
			{
				string r_ = "Add First Family Type";
				return r_;
			}
		}

		//#########################################################
		public static string addParameters
		{
			get
			{
				string r_ = "Add Parameters";
				return r_;
			}
		}
	
		//#########################################################
		public static string addParameterFormulas
		{
			get
			{
				string r_ = "Add Parameter Formulas";
				return r_;
			}
		}

		//#########################################################
		public static string addReferencePlanes
		{
			get
			{
				string r_ = "Add Reference Planes";
				return r_;
			}
		}

		//#########################################################
		public static string createFamily
		{
			get
			{
				string r_ = "Create Family";
				return r_;
			}
		}

		//#########################################################
		public static string createLevelBasedFamily
		{
			get
			{
				string r_ = "Create Level Based Family";
				return r_;
			}
		}


		//#########################################################
		public static string createFaceBasedFamily
		{
			get
			{
				string r_ = "Create Face Based Family";
				return r_;
			}
		}


		//#########################################################
		public static string createLinearArrays
		{
			get
			{
				string r_ = "Create Linear Arrays";
				return r_;
			}
		}

		//#########################################################
		public static string createNestedFamilyInstances
		{
			get
			{
				string r_ = "Create Nested Family Instances";
				return r_;
			}
		}

		//#########################################################
		public static string createRadialArrays
		{
			get
			{
				string r_ = "Create Radial Arrays";
				return r_;
			}
		}
	
		//#########################################################
		public static string createSolids
		{
			get
			{
				string r_ = "Create Solids";
				return r_;
			}
		}

		//#########################################################
		public static string createSolid
		{
			get
			{
				string r_ = "Create Solid";
				return r_;
			}
		}

		//#########################################################
		public static string loadFamily
		{
			get
			{
				string r_ = "Load Nested Family";
				return r_;
			}
		}

		//#########################################################
		public static string mainFamilyGeometryCreation
		{
			get
			{
				string r_ = "Main Family, Geometry Creation";
				return r_;
			}
		}

		//#########################################################
		public static string setFamilyTypeParameters
		{
			get
			{
				string r_ = "Set Family Type Parameters";
				return r_;
			}
		}

		//#########################################################
		public static string setParamsFromQmdRfa
		{
			get
			{
				string r_ = "Set Family Type Parameters from QMD to RFA";
				return r_;
			}
		}
		#endregion
		#region Members of IDisposable

		/// <summary>
		/// With true, stops the stopwatch if it is running and leaves the recorded times and report
		/// lines intact; with false, it does nothing.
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
