/*
 * Wraps one Revit Element and gives one place to find, test, read, write, copy and reset its
 * parameters. Parameters can be named by Guid, name, BuiltInParameter, the project's CParamId and
 * CSharedParamId enums, a ParameterId or a parameter element id. Most lookups go through a
 * CParameterManager built from the element's document, and the resulting CParameter wrappers do
 * the actual reading and writing. Several lookups also fall back from an instance to its type
 * element. Static overloads create a short-lived wrapper in a using block, so callers can work on
 * an element without keeping an instance.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using Welvidor.RevitAPI.Parameter;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils
{
	public partial class CElementParameters : IDisposable
	{
		/// <summary>
		/// Document that owns m_element; set from the element in the constructor and exposed
		/// through the document property.
		/// </summary>
		private Document m_document;

		/// <summary>
		/// The element every instance-level lookup reads from and writes to, unless a method is
		/// given another element explicitly.
		/// </summary>
		private Element m_element;

		/// <summary>
		/// Parameter lookup helper bound to the document at construction; the parameter(...)
		/// overloads pass m_element to it.
		/// </summary>
		private CParameterManager m_manager;

		/// <summary>
		/// Public read/write access to the owning document. Assigning a new document does not
		/// rebuild m_manager, which keeps the document it was built with.
		/// </summary>
		public Document document
		{
			get
			{
				Document documentRef = m_document;
				return documentRef;
			}
			set
			{
				m_document = value;
			}
		}

		/// <summary>
		/// Binds the wrapper to an element and builds its CParameterManager. A null element throws
		/// NullReferenceException at element.Document, before any field but m_element is set.
		/// </summary>
		public CElementParameters(Element element)
		{
			m_element = element;
			document = element.Document;
			// Must follow the document assignment, because the manager is built from the document
			// just read from the element.
			m_manager = new CParameterManager(document);
		}

		private void cleanup()
		{
		}

		/// <summary>
		/// Returns a wrapper around the element's type (its GetTypeId target) or null when no type
		/// element is found, so callers must null-check before use.
		/// </summary>
		public static CElementParameters typeParameters(Element element)
		{
			Element element1 = null;
			// For an element with no type the id does not resolve to an element, which produces
			// the null branch below.
			element1 = element.Document.GetElement(element.GetTypeId());
			CElementParameters cElementParameter;
			if (element1 != null)
			{
				cElementParameter = new CElementParameters(element1);
			}
			else
			{
				cElementParameter = null;
			}
			return cElementParameter;
		}

		/// <summary>
		/// Resolves an IParameter reference against the right level of an element. Instance
		/// references are looked up on the instance, type references on its type; the string
		/// identifier is handed to getParameter(ref, string), so it may be a number, Guid or name.
		/// </summary>
		public static CParameter parameter(IParameter paramRef, Element element)
		{
			bool flag = true;
			Element element1;
			CParameter cParameter;
			Parameter parameter;
			Element element2 = null;
			element1 = null;
			parameter = null;
			CElementParameters cElementParameter = null;
			CElementParameters cElementParameter1 = null;
			cElementParameter = null;
			element2 = null;
			element1 = null;
			// Splits the input into an instance (element2) and a type (element1). A type element
			// passed in leaves element2 null, so instance parameters cannot be found through it.
			if (element.IsInstance())
			{
				element2 = element;
				element1 = element.Document.GetElement(element.GetTypeId());
			}
			else
			{
				element1 = element;
			}
			parameter = null;
			// (true & flag) is always true here, so this just tests IsInstance. Example: a type
			// element with IsInstance true has no element2, the else-if is false too, and the
			// method returns null.
			if (paramRef.IsInstance == (true & flag) && element2 != null)
			{
				cElementParameter = new CElementParameters(element2);
				cElementParameter.getParameter(ref parameter, paramRef.IdentifierString);
				if (parameter == null)
				{
					cParameter = null;
					return cParameter;
				}
			}
			else if (!paramRef.IsInstance && element1 != null)
			{
				// Type-level reference: look up on the type element, which is the element itself
				// when a type was passed in.
				cElementParameter1 = new CElementParameters(element1);
				cElementParameter1.getParameter(ref parameter, paramRef.IdentifierString);
				if (parameter == null)
				{
					cParameter = null;
					return cParameter;
				}
			}
			else
			{
				// Reached when the requested level has no element, e.g. an instance with no
				// resolvable type asked for a type parameter.
				cParameter = null;
				return cParameter;
			}
			// Wraps only a found Revit parameter; every miss above has already returned null.
			cParameter = new CParameter(parameter);
			return cParameter;
		}

		/// <summary>
		/// Picks the lookup key: a non-empty Guid wins even when a name is also given, otherwise
		/// the name is used; with neither, the result is null.
		/// </summary>
		public CParameter parameter(Guid paramGuid, string paramName)
		{
			CParameter cParameter;
			if (!paramGuid.Equals(Guid.Empty))
			{
				// GC.KeepAlive(this) keeps this wrapper reachable until this point in the call;
				// the same call follows most delegations in this class.
				GC.KeepAlive(this);
				cParameter = parameter(paramGuid);
			}
			else if (paramName != null)
			{
				cParameter = parameter(paramName);
			}
			else
			{
				cParameter = null;
			}
			return cParameter;
		}

		/// <summary>
		/// Looks up a Guid parameter on an arbitrary element rather than m_element; getParameter
		/// uses it to fall back to the type element.
		/// </summary>
		public CParameter parameter(Guid paramGuid, Element elem)
		{
			CParameter cParameter = m_manager.parameter(paramGuid, elem);
			GC.KeepAlive(this);
			CParameter cParameter1 = cParameter;
			return cParameter1;
		}

		/// <summary>
		/// Guid lookup on the wrapped element through the manager; the result may be null or wrap a
		/// null parameter, which callers below both check.
		/// </summary>
		public CParameter parameter(Guid paramGuid)
		{
			CParameter cParameter = m_manager.parameter(paramGuid, m_element);
			GC.KeepAlive(this);
			CParameter cParameter1 = cParameter;
			return cParameter1;
		}

		/// <summary>
		/// Name lookup on the wrapped element through the manager.
		/// </summary>
		public CParameter parameter(string paramName)
		{
			CParameter cParameter = m_manager.parameter(paramName, m_element);
			GC.KeepAlive(this);
			CParameter cParameter1 = cParameter;
			return cParameter1;
		}

		/// <summary>
		/// Lookup by a CParamDef definition object on the wrapped element.
		/// </summary>
		public CParameter parameter(CParamDef def)
		{
			CParameter cParameter = m_manager.parameter(def, m_element);
			GC.KeepAlive(this);
			CParameter cParameter1 = cParameter;
			return cParameter1;
		}

		/// <summary>
		/// Lookup of a Revit built-in parameter on the wrapped element.
		/// </summary>
		public CParameter parameter(BuiltInParameter paramId)
		{
			CParameter cParameter = m_manager.parameter(paramId, m_element);
			GC.KeepAlive(this);
			CParameter cParameter1 = cParameter;
			return cParameter1;
		}

		/// <summary>
		/// Shared-parameter lookup; returns the CSharedParameter wrapper rather than the plain
		/// CParameter.
		/// </summary>
		public CSharedParameter parameter(CSharedParamId paramId)
		{
			CSharedParameter sharedParameter = m_manager.parameter(paramId, m_element);
			GC.KeepAlive(this);
			CSharedParameter sharedParameter1 = sharedParameter;
			return sharedParameter1;
		}

		/// <summary>
		/// Lookup by the project's CParamId enum on the wrapped element.
		/// </summary>
		public CParameter parameter(CParamId paramId)
		{
			CParameter cParameter = m_manager.parameter(paramId, m_element);
			GC.KeepAlive(this);
			CParameter cParameter1 = cParameter;
			return cParameter1;
		}

		/// <summary>
		/// Resolves a ParameterId on the wrapped element into a raw Revit Parameter through the
		/// three-argument getParameter overload, writing it to param.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool getParameter(ref Parameter param, ParameterId paramId)
		{
			bool flag;
			bool flag1 = getParameter(ref param, paramId, m_element);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		/// <summary>
		/// Resolves a string identifier whose form selects the lookup. An integer is classified by
		/// range, a Guid string is a shared parameter, and anything else is a parameter name. Each
		/// path tries the element first and then its type element. Returns true when param ends up
		/// non-null.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool getParameter(ref Parameter param, string paramId)
		{
			Element element = null;
			Guid guid = new Guid();
			int num;
			CParameter cParameter;
			CParameter cParameter1;
			CSharedParamDef item = null;
			CParamDef cParamDef1 = null;
			num = 0;
			// Resolved once up front so every branch below can fall back to the type; it stays
			// null when the element has no type.
			element = document.GetElement(m_element.GetTypeId());
			// Integers are tested first, so a numeric string never reaches the Guid or name paths.
			// Example: "2500" takes the shared-parameter branch, "1500" the CParamId branch, and
			// "-5" or "3000" are cast to BuiltInParameter.
			if (int.TryParse(paramId, out num))
			{
				if (num < 2000 || num >= 3000)
				{
					// 1000 to 1999: map to a CParamId definition and look the parameter up by that
					// definition's name.
					if (num >= 1000 && num < 2000)
					{
						// A number with no definition leaves cParamDef1 null, and param is then
						// not assigned by this branch.
						cParamDef1 = CParamDefs.instance(document.Application).definition((CParamId)num);
						if (cParamDef1 != null)
						{
							// Name lookup on the instance first; the type is searched only when
							// the instance has no parameter of that name.
							param = m_element.LookupParameter(cParamDef1.name);
							if (param == null && element != null)
							{
								param = element.LookupParameter(cParamDef1.name);
							}
						}
					}
					else
					{
						// All other integers, including negatives, are cast straight to
						// BuiltInParameter and read with get_Parameter, again instance before
						// type.
						param = m_element.get_Parameter((BuiltInParameter)num);
						if (param == null && element != null)
						{
							param = element.get_Parameter((BuiltInParameter)num);
						}
					}
				}
				else
				{
					// 2000 to 2999: map to a CSharedParamId definition and look the parameter up
					// by its Guid.
					item = CParamDefs.instance(document.Application).definition((CSharedParamId)num);
					if (item != null)
					{
						Guid guid1 = item.guid;
						cParameter1 = parameter(guid1, m_element);
						// The wrapper may exist but hold no Revit parameter, so both cases trigger
						// the retry on the type element.
						if ((cParameter1 == null || cParameter1.parameter == null) && element != null)
						{
							Guid guid2 = item.guid;
							cParameter1 = parameter(guid2, element);
						}
						if (cParameter1 != null)
						{
							param = cParameter1.parameter;
						}
					}
				}
			}
			else if (!Guid.TryParse(paramId, out guid))
			{
				// Neither integer nor Guid: treat the whole string as a parameter name.
				param = m_element.LookupParameter(paramId);
				if (param == null && element != null)
				{
					param = element.LookupParameter(paramId);
				}
			}
			else
			{
				// A parsable Guid string is looked up as a shared parameter on the instance, then
				// on the type.
				cParameter = parameter(guid, m_element);
				if ((cParameter == null || cParameter.parameter == null) && element != null)
				{
					cParameter = parameter(guid, element);
				}
				if (cParameter != null)
				{
					param = cParameter.parameter;
				}
			}
			GC.KeepAlive(this);
			// Success is judged only by param being non-null after the chosen branch.
			return param != null;
		}

		/// <summary>
		/// Like getParameter but accepts a parameter only if it currently has a value; the type
		/// element is tried when the instance's parameter is missing or empty. On failure param is
		/// set to null.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool getParameterWithValue(ref Parameter param, ParameterId paramId)
		{
			Element element = null;
			bool flag;
			ElementId elementId = null;
			// The HasValue test means an instance parameter that exists but is empty still moves
			// the search on to the type.
			if (getParameter(ref param, paramId, m_element) && param != null && param.HasValue)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				element = null;
				// The type id is checked with ElemId.IsNullOrInvalid before GetElement, so
				// elements without a type skip straight to the failure branch.
				elementId = m_element.GetTypeId();
				if (!ElemId.IsNullOrInvalid(elementId))
				{
					element = document.GetElement(elementId);
				}
				// Short-circuit order matters: the type lookup runs only when a type element
				// exists, and the value check only when a parameter was found.
				if (element == null || !getParameter(ref param, paramId, element) || param == null || !param.HasValue)
				{
					param = null;
					flag = false;
				}
				else
				{
					GC.KeepAlive(this);
					flag = true;
				}
			}
			return flag;
		}

		/// <summary>
		/// String form of the id lookup. Null or empty text throws ArgumentException; text that
		/// does not parse as a long returns false; otherwise the long overload decides.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool getParameterById(ref Parameter param, string elemId, [MarshalAs(UnmanagedType.U1)] bool checkType)
		{
			param = null;
			// param was cleared first, so even the throw leaves the caller's reference null.
			if (string.IsNullOrEmpty(elemId))
			{
				string exception = "elemId is null or empty";
				throw new ArgumentException(exception);
			}
			bool flag;
			long num = (long)0;
			if (!long.TryParse(elemId, out num))
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				flag = getParameterById(ref param, num, checkType);
			}
			return flag;
		}

		/// <summary>
		/// Finds a parameter from a numeric element id. Ids at or below zero are read as
		/// BuiltInParameter values, and positive ids must name a ParameterElement whose definition
		/// is then read. With checkType true, a miss on the element is retried on its type element.
		/// Returns false and a null param on any miss.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool getParameterById(ref Parameter param, long elemId, [MarshalAs(UnmanagedType.U1)] bool checkType)
		{
			Element element = null;
			InternalDefinition intDef;
			BuiltInParameter builtInParameter;
			bool flag;
			ParameterElement parameterElement;
			Element element1;
			ElementId element2 = null;
			element1 = null;
			parameterElement = null;
			intDef = null;
			param = null;
			element = null;
			// Only with checkType is the type element resolved; when it stays null, the type
			// fallbacks below are skipped.
			if (checkType)
			{
				element2 = m_element.GetTypeId();
				if (!ElemId.IsNullOrInvalid(element2))
				{
					element = document.GetElement(element2);
				}
			}
			// Zero counts as a built-in candidate too, so 0 is looked up as a BuiltInParameter
			// value when the enum check accepts it.
			if (elemId <= (long)0)
			{
				builtInParameter = (BuiltInParameter)elemId;
				// The cast alone accepts any long, so membership is checked through
				// EnumValues<BuiltInParameter>.Contains before the lookup; a rejected value falls
				// through to the false result.
				if (EnumValues<BuiltInParameter>.Contains(builtInParameter))
				{
					param = m_element.get_Parameter(builtInParameter);
					if (param == null && element != null)
					{
						param = element.get_Parameter(builtInParameter);
					}
					if (param != null)
					{
						flag = true;
						return flag;
					}
				}
			}
			else
			{
				// Positive ids are resolved in the document; a missing element, a
				// non-ParameterElement or a null definition all end in false.
				element1 = document.GetElement(ElemId.Create(elemId));
				if (element1 != null)
				{
					parameterElement = element1 as ParameterElement;
					if (parameterElement != null)
					{
						// The InternalDefinition identifies the project or shared parameter, and
						// get_Parameter(Definition) finds it on the element.
						intDef = parameterElement.GetDefinition();
						if (intDef != null)
						{
							param = m_element.get_Parameter(intDef);
							if (param == null && element != null)
							{
								param = element.get_Parameter(intDef);
							}
							if (param != null)
							{
								GC.KeepAlive(this);
								flag = true;
								return flag;
							}
						}
					}
				}
			}
			// Common failure exit for every branch that did not return early; param has already
			// been reset to null.
			GC.KeepAlive(this);
			flag = false;
			return flag;
		}

		/// <summary>
		/// ElementId form: null or invalid ids throw ArgumentException, and valid ones are
		/// converted to their numeric value with ElemId.GetValue.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool getParameterById(ref Parameter param, ElementId elemId, [MarshalAs(UnmanagedType.U1)] bool checkType)
		{
			param = null;
			if (ElemId.IsNullOrInvalid(elemId))
			{
				string exception = "elemId is null or invalid";
				throw new ArgumentException(exception);
			}
			bool flag = getParameterById(ref param, ElemId.GetValue(elemId), checkType);
			GC.KeepAlive(this);
			bool flag1 = flag;
			return flag1;
		}

		/// <summary>
		/// Dispatches a ParameterId by its kind, checked in the order built-in, Guid, then name; an
		/// id of none of these kinds returns false. A null id throws ArgumentException.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool paramExists(ParameterId paramId)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = paramExists(paramId.Name);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = paramExists(guid);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = paramExists(paramId.BuiltIn);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// True only when a wrapper comes back and reports paramExists; the same shape repeats for
		/// the other key types below.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool paramExists(Guid paramGuid)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramGuid);
			bool flag;
			if (cParameter != null && cParameter.paramExists)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Existence check by parameter name through parameter(string).
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool paramExists(string paramName)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramName);
			bool flag;
			if (cParameter != null && cParameter.paramExists)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Existence check for a built-in parameter.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool paramExists(BuiltInParameter paramId)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramId);
			bool flag;
			if (cParameter != null && cParameter.paramExists)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Existence check for a shared parameter; setValueIfExists relies on it before writing.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool paramExists(CSharedParamId paramId)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramId);
			bool flag;
			if (cParameter != null && cParameter.paramExists)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Existence check by CParamId.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool paramExists(CParamId paramId)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramId);
			bool flag;
			if (cParameter != null && cParameter.paramExists)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Same dispatch as paramExists(ParameterId) but asks whether the parameter holds a value;
		/// unknown id kinds give false and null throws ArgumentException.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasValue(ParameterId paramId)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = hasValue(paramId.Name);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = hasValue(guid);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = hasValue(paramId.BuiltIn);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// True only when the parameter is found and its wrapper reports hasValue; a missing
		/// parameter and an empty one both give false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasValue(Guid paramGuid)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramGuid);
			bool flag;
			if (cParameter != null && cParameter.hasValue)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasValue(string paramName)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramName);
			bool flag;
			if (cParameter != null && cParameter.hasValue)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasValue(BuiltInParameter paramId)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramId);
			bool flag;
			if (cParameter != null && cParameter.hasValue)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasValue(CSharedParamId paramId)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramId);
			bool flag;
			if (cParameter != null && cParameter.hasValue)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool hasValue(CParamId paramId)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramId);
			bool flag;
			if (cParameter != null && cParameter.hasValue)
			{
				GC.KeepAlive(this);
				flag = true;
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		/// <summary>
		/// Reports a missing shared parameter as read-only (true), so a caller that skips writes on
		/// true also skips absent parameters.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isReadOnlyParam(CSharedParamId paramId)
		{
			CParameter cParameter = null;
			cParameter = parameter(paramId);
			bool flag;
			if (cParameter != null && cParameter.paramExists)
			{
				bool isReadOnly = cParameter.isReadOnly;
				GC.KeepAlive(this);
				flag = isReadOnly;
			}
			else
			{
				GC.KeepAlive(this);
				flag = true;
			}
			return flag;
		}

		/// <summary>
		/// Reads into a ParameterValue through the static overload, passing the wrapped element.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue(ParameterId paramId, ref ParameterValue paramValue)
		{
			bool flag;
			bool flag1 = tryGetValue(m_element, paramId, ref paramValue);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		/// <summary>
		/// Static convenience: builds a temporary wrapper for the element, reads through it, and
		/// disposes it when the using block ends, even if the read throws.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue(Element element, ParameterId paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue(paramId, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue(Element element, Guid paramGuid, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue(paramGuid, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue(Element element, string paramName, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue(paramName, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue(Element element, BuiltInParameter paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue(paramId, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue(Element element, CSharedParamId paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue(paramId, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue(Element element, CParamId paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue(paramId, ref value, unit);
			}
		}

		/// <summary>
		/// Reads a double converted to unit, after dispatching the ParameterId in the order
		/// built-in, Guid, name; any other kind returns false without touching value.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue(ParameterId paramId, ref double value, ForgeTypeId unit)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = tryGetValue(paramId.Name, ref value, unit);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = tryGetValue(guid, ref value, unit);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = tryGetValue(paramId.BuiltIn, ref value, unit);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Generic static read through a temporary wrapper; T is passed through unchanged to the
		/// instance overload.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue<T>(Element element, ParameterId paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue<T>(paramId, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue<T>(Element element, Guid paramGuid, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue<T>(paramGuid, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue<T>(Element element, string paramName, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue<T>(paramName, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue<T>(Element element, BuiltInParameter paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue<T>(paramId, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue<T>(Element element, CSharedParamId paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue<T>(paramId, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue<T>(Element element, CParamId paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue<T>(paramId, ref value);
			}
		}

		/// <summary>
		/// Generic read by ParameterId with the same built-in, Guid, name dispatch order and the
		/// same null check.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue<T>(ParameterId paramId, ref T value)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = tryGetValue<T>(paramId.Name, ref value);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = tryGetValue<T>(guid, ref value);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = tryGetValue<T>(paramId.BuiltIn, ref value);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Static entry point for the tryGetValue2 family, which reads through
		/// CParameterValueManager instead of the tryGetValue overloads.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2(Element element, ParameterId paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2(paramId, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2(Element element, Guid paramGuid, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2(paramGuid, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2(Element element, string paramName, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2(paramName, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2(Element element, BuiltInParameter paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2(paramId, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2(Element element, CSharedParamId paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2(paramId, ref value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2(Element element, CParamId paramId, ref double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2(paramId, ref value, unit);
			}
		}

		/// <summary>
		/// Dispatches a ParameterId to the tryGetValue2 overloads; unknown kinds return false and
		/// null throws ArgumentException.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2(ParameterId paramId, ref double value, ForgeTypeId unit)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = tryGetValue2(paramId.Name, ref value, unit);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = tryGetValue2(guid, ref value, unit);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = tryGetValue2(paramId.BuiltIn, ref value, unit);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Reads a double in Revit internal units through CParameterValueManager, passing this
		/// wrapper and the element, then converts it to the requested unit.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2(Guid paramGuid, ref double value, ForgeTypeId unit)
		{
			bool flag;
			bool flag1 = CParameterValueManager.instance.tryGetValue<double>(this, m_element, paramGuid, ref value);
			// The conversion runs after the manager call, whatever flag it returned;
			// UnitUtils.ConvertFromInternalUnits turns the internal value into unit.
			value = UnitUtils.ConvertFromInternalUnits(value, unit);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2(string paramName, ref double value, ForgeTypeId unit)
		{
			bool flag;
			bool flag1 = CParameterValueManager.instance.tryGetValue<double>(this, m_element, paramName, ref value);
			value = UnitUtils.ConvertFromInternalUnits(value, unit);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2(BuiltInParameter paramId, ref double value, ForgeTypeId unit)
		{
			bool flag;
			bool flag1 = CParameterValueManager.instance.tryGetValue<double>(this, m_element, paramId, ref value);
			value = UnitUtils.ConvertFromInternalUnits(value, unit);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2(CSharedParamId paramId, ref double value, ForgeTypeId unit)
		{
			bool flag;
			bool flag1 = CParameterValueManager.instance.tryGetValue<double>(this, m_element, paramId, ref value);
			value = UnitUtils.ConvertFromInternalUnits(value, unit);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2(CParamId paramId, ref double value, ForgeTypeId unit)
		{
			bool flag;
			bool flag1 = CParameterValueManager.instance.tryGetValue<double>(this, m_element, paramId, ref value);
			value = UnitUtils.ConvertFromInternalUnits(value, unit);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2<T>(Element element, ParameterId paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2<T>(paramId, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2<T>(Element element, Guid paramGuid, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2<T>(paramGuid, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2<T>(Element element, string paramName, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2<T>(paramName, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2<T>(Element element, BuiltInParameter paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2<T>(paramId, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2<T>(Element element, CSharedParamId paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2<T>(paramId, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool tryGetValue2<T>(Element element, CParamId paramId, ref T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.tryGetValue2<T>(paramId, ref value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2<T>(ParameterId paramId, ref T value)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = tryGetValue2<T>(paramId.Name, ref value);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = tryGetValue2<T>(guid, ref value);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = tryGetValue2<T>(paramId.BuiltIn, ref value);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Generic read with no unit conversion: the value arrives exactly as
		/// CParameterValueManager produces it for T.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2<T>(Guid paramGuid, ref T value)
		{
			bool flag = CParameterValueManager.instance.tryGetValue<T>(this, m_element, paramGuid, ref value);
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2<T>(string paramName, ref T value)
		{
			bool flag = CParameterValueManager.instance.tryGetValue<T>(this, m_element, paramName, ref value);
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2<T>(BuiltInParameter paramId, ref T value)
		{
			bool flag = CParameterValueManager.instance.tryGetValue<T>(this, m_element, paramId, ref value);
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2<T>(CSharedParamId paramId, ref T value)
		{
			bool flag = CParameterValueManager.instance.tryGetValue<T>(this, m_element, paramId, ref value);
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool tryGetValue2<T>(CParamId paramId, ref T value)
		{
			bool flag = CParameterValueManager.instance.tryGetValue<T>(this, m_element, paramId, ref value);
			return flag;
		}

		/// <summary>
		/// Writes a ParameterValue through the static overload, passing the wrapped element.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue(ParameterId paramId, ParameterValue paramValue)
		{
			bool flag;
			bool flag1 = setValue(m_element, paramId, paramValue);
			GC.KeepAlive(this);
			flag = flag1;
			return flag;
		}

		/// <summary>
		/// Static double write through a temporary wrapper; the value is given in unit and handed
		/// on with that unit.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue(Element element, ParameterId paramId, double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue(paramId, value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue(Element element, Guid paramGuid, double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue(paramGuid, value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue(Element element, string paramName, double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue(paramName, value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue(Element element, BuiltInParameter paramId, double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue(paramId, value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue(Element element, CSharedParamId paramId, double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue(paramId, value, unit);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue(Element element, CParamId paramId, double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue(paramId, value, unit);
			}
		}

		/// <summary>
		/// Dispatches a ParameterId write in the order built-in, Guid, name; unknown kinds return
		/// false, null throws ArgumentException.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue(ParameterId paramId, double value, ForgeTypeId unit)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = setValue(paramId.Name, value, unit);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = setValue(guid, value, unit);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = setValue(paramId.BuiltIn, value, unit);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Writes a double given in unit. A missing parameter returns false; a parameter found with
		/// non-double storage throws InvalidOperationException instead of returning false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue(Guid paramGuid, double value, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramGuid);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				// The storage check comes before the write, so no partial set is attempted on an
				// integer, string or id parameter.
				if (cParameter.storageType != StorageType.Double)
				{
					string exception = "Invalid storage type";
					throw new InvalidOperationException(exception);
				}
				// The result is whatever CParameter.set reports for this value and unit.
				bool flag1 = cParameter.set(value, unit);
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue(string paramName, double value, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramName);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				if (cParameter.storageType != StorageType.Double)
				{
					string exception = "Invalid storage type";
					throw new InvalidOperationException(exception);
				}
				bool flag1 = cParameter.set(value, unit);
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue(BuiltInParameter paramId, double value, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramId);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				if (cParameter.storageType != StorageType.Double)
				{
					string exception = "Invalid storage type";
					throw new InvalidOperationException(exception);
				}
				bool flag1 = cParameter.set(value, unit);
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		/// <summary>
		/// Shared-parameter write. Only a null wrapper is treated as missing here; the other
		/// setValue overloads also test the wrapper's parameter before the storage check.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue(CSharedParamId paramId, double value, ForgeTypeId unit)
		{
			CSharedParameter sharedParameter = null;
			bool flag;
			sharedParameter = parameter(paramId);
			// Returns without GC.KeepAlive on this path, unlike the sibling overloads.
			if (sharedParameter == null)
			{
				flag = false;
			}
			else
			{
				if (sharedParameter.storageType != StorageType.Double)
				{
					string exception = "Invalid storage type";
					throw new InvalidOperationException(exception);
				}
				bool flag1 = sharedParameter.set(value, unit);
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue(CParamId paramId, double value, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramId);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				if (cParameter.storageType != StorageType.Double)
				{
					string exception = "Invalid storage type";
					throw new InvalidOperationException(exception);
				}
				bool flag1 = cParameter.set(value, unit);
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		/// <summary>
		/// Generic static write through a temporary wrapper; no unit conversion is involved.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue<T>(Element element, ParameterId paramId, T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue<T>(paramId, value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue<T>(Element element, Guid paramGuid, T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue<T>(paramGuid, value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue<T>(Element element, string paramName, T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue<T>(paramName, value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue<T>(Element element, BuiltInParameter paramId, T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue<T>(paramId, value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue<T>(Element element, CSharedParamId paramId, T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue<T>(paramId, value);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValue<T>(Element element, CParamId paramId, T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.setValue<T>(paramId, value);
			}
		}

		/// <summary>
		/// Generic write by ParameterId with the shared dispatch order built-in, Guid, name;
		/// unknown kinds return false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValue<T>(ParameterId paramId, T value)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = setValue<T>(paramId.Name, value);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = setValue<T>(guid, value);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = setValue<T>(paramId.BuiltIn, value);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Writes only when the shared parameter exists on the element. Absence and a failed set
		/// both give false, so callers cannot tell them apart. A storage-type mismatch still throws
		/// from setValue.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValueIfExists(Element element, CSharedParamId paramId, double value, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				if (!cElementParameter.paramExists(paramId))
				{
					return false;
				}
				if (!cElementParameter.setValue(paramId, value, unit))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Instance form of the existence-guarded write; paramExists runs first, so setValue is
		/// never reached for a missing parameter.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValueIfExists(CSharedParamId paramId, double value, ForgeTypeId unit)
		{
			bool flag;
			if (!paramExists(paramId))
			{
				flag = false;
			}
			else if (!setValue(paramId, value, unit))
			{
				flag = false;
			}
			else
			{
				flag = true;
			}
			return flag;
		}

		/// <summary>
		/// Generic existence-guarded write through a temporary wrapper.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool setValueIfExists<T>(Element element, CSharedParamId paramId, T value)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				if (!cElementParameter.paramExists(paramId))
				{
					return false;
				}
				if (!cElementParameter.setValue<T>(paramId, value))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Generic existence-guarded write on the wrapped element.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setValueIfExists<T>(CSharedParamId paramId, T value)
		{
			bool flag;
			if (!paramExists(paramId))
			{
				flag = false;
			}
			else if (!setValue<T>(paramId, value))
			{
				flag = false;
			}
			else
			{
				flag = true;
			}
			return flag;
		}

		/// <summary>
		/// Copies a value from another element's parameter with the same id into this element's
		/// parameter, after the usual ParameterId dispatch and null check.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool copyValueFrom(ParameterId paramId, Element element)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = copyValueFrom(paramId.Name, element);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = copyValueFrom(guid, element);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = copyValueFrom(paramId.BuiltIn, element);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Looks up the target on this element and the source on the other element, and copies only
		/// when both wrappers exist. The actual copy is done by CParameter.copyValueFrom.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool copyValueFrom(Guid paramGuid, Element element)
		{
			CParameter cParameter;
			CParameter cParameter1 = null;
			cParameter = null;
			cParameter1 = parameter(paramGuid);
			bool flag;
			// The source wrapper comes from a temporary CElementParameters disposed at the end of
			// this block; the CParameter it returned is kept and used afterwards.
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				cParameter = cElementParameter.parameter(paramGuid);
			}
			// Checks only that both wrappers exist, not that they hold Revit parameters; that is
			// left to CParameter.copyValueFrom.
			if (cParameter1 == null || cParameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag2 = cParameter1.copyValueFrom(cParameter);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool copyValueFrom(string paramName, Element element)
		{
			CParameter cParameter;
			CParameter cParameter1 = null;
			cParameter = null;
			cParameter1 = parameter(paramName);
			bool flag;
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				cParameter = cElementParameter.parameter(paramName);
			}
			if (cParameter1 == null || cParameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag2 = cParameter1.copyValueFrom(cParameter);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool copyValueFrom(BuiltInParameter paramId, Element element)
		{
			CParameter cParameter;
			CParameter cParameter1 = null;
			cParameter = null;
			cParameter1 = parameter(paramId);
			bool flag;
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				cParameter = cElementParameter.parameter(paramId);
			}
			if (cParameter1 == null || cParameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag2 = cParameter1.copyValueFrom(cParameter);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Shared-parameter copy; uses CSharedParameter wrappers on both sides, so their
		/// copyValueFrom is called instead of the CParameter one.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool copyValueFrom(CSharedParamId paramId, Element element)
		{
			CSharedParameter sharedParameter;
			CSharedParameter sharedParameter1 = null;
			sharedParameter = null;
			sharedParameter1 = parameter(paramId);
			bool flag;
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				sharedParameter = cElementParameter.parameter(paramId);
			}
			if (sharedParameter1 == null || sharedParameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag2 = sharedParameter1.copyValueFrom(sharedParameter);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool copyValueFrom(CParamId paramId, Element element)
		{
			CParameter cParameter;
			CParameter cParameter1 = null;
			cParameter = null;
			cParameter1 = parameter(paramId);
			bool flag;
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				cParameter = cElementParameter.parameter(paramId);
			}
			if (cParameter1 == null || cParameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag2 = cParameter1.copyValueFrom(cParameter);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Resets a parameter after the usual ParameterId dispatch; unknown kinds return false and
		/// null throws ArgumentException.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool resetValue(ParameterId paramId)
		{
			if (paramId == null)
			{
				string exception = "paramId is null";
				throw new ArgumentException(exception);
			}
			bool flag;
			Guid guid;
			bool flag1;
			if (!paramId.IsBuiltIn)
			{
				if (!paramId.IsGuid)
				{
					if (!paramId.IsName)
					{
						GC.KeepAlive(this);
						flag = false;
					}
					else
					{
						flag1 = resetValue(paramId.Name);
						GC.KeepAlive(this);
						flag = flag1;
					}
				}
				else
				{
					guid = paramId.Guid;
					flag1 = resetValue(guid);
					GC.KeepAlive(this);
					flag = flag1;
				}
			}
			else
			{
				bool flag2 = resetValue(paramId.BuiltIn);
				GC.KeepAlive(this);
				flag = flag2;
			}
			return flag;
		}

		/// <summary>
		/// Finds the parameter and delegates to CParameter.resetValue; a missing parameter or empty
		/// wrapper returns false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool resetValue(Guid paramGuid)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramGuid);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag1 = cParameter.resetValue();
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool resetValue(string paramName)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramName);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag1 = cParameter.resetValue();
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool resetValue(BuiltInParameter paramId)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramId);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag1 = cParameter.resetValue();
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		/// <summary>
		/// Uses the shared-parameter lookup but handles the result as a plain CParameter before
		/// resetting.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool resetValue(CSharedParamId paramId)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramId);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag1 = cParameter.resetValue();
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool resetValue(CParamId paramId)
		{
			CParameter cParameter = null;
			bool flag;
			cParameter = parameter(paramId);
			if (cParameter == null || cParameter.parameter == null)
			{
				GC.KeepAlive(this);
				flag = false;
			}
			else
			{
				bool flag1 = cParameter.resetValue();
				GC.KeepAlive(this);
				flag = flag1;
			}
			return flag;
		}

		/// <summary>
		/// Private static double read through a temporary wrapper; unlike tryGetValue it throws
		/// when the parameter is missing or not a double.
		/// </summary>
		private static double getValue(Element element, Guid paramGuid, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue(paramGuid, unit);
			}
		}

		private static double getValue(Element element, string paramName, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue(paramName, unit);
			}
		}

		private static double getValue(Element element, BuiltInParameter paramId, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue(paramId, unit);
			}
		}

		private static double getValue(Element element, CSharedParamId paramId, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue(paramId, unit);
			}
		}

		private static double getValue(Element element, CParamId paramId, ForgeTypeId unit)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue(paramId, unit);
			}
		}

		/// <summary>
		/// Throwing read: a missing parameter raises InvalidOperationException naming the Guid,
		/// non-double storage raises "Invalid storage type", otherwise asDouble converts to unit.
		/// </summary>
		private double getValue(Guid paramGuid, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			double num;
			cParameter = parameter(paramGuid);
			if (cParameter == null || cParameter.parameter == null)
			{
				// The Guid is formatted with its default ToString, so the message carries the
				// hyphenated Guid text.
				string empty = string.Concat("Parameter not found: ", paramGuid.ToString());
				throw new InvalidOperationException(empty);
			}
			if (cParameter.storageType != StorageType.Double)
			{
				string exception = "Invalid storage type";
				throw new InvalidOperationException(exception);
			}
			double num1 = cParameter.asDouble(unit);
			GC.KeepAlive(this);
			num = num1;
			return num;
		}

		private double getValue(string paramName, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			double num;
			cParameter = parameter(paramName);
			if (cParameter == null || cParameter.parameter == null)
			{
				string empty = string.Concat("Parameter not found: ", paramName);
				throw new InvalidOperationException(empty);
			}
			if (cParameter.storageType != StorageType.Double)
			{
				string exception = "Invalid storage type";
				throw new InvalidOperationException(exception);
			}
			double num1 = cParameter.asDouble(unit);
			GC.KeepAlive(this);
			num = num1;
			return num;
		}

		/// <summary>
		/// Built-in read that throws on a miss or a non-double parameter, with the enum member name
		/// in the message.
		/// </summary>
		private double getValue(BuiltInParameter paramId, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			double num;
			cParameter = parameter(paramId);
			if (cParameter == null || cParameter.parameter == null)
			{
				// Enum.GetName returns null for a value with no member, and string.Concat treats
				// null as empty, so such a value yields just "Parameter not found:
				// BuiltInParameter.".
				string str = string.Concat("Parameter not found: BuiltInParameter.", Enum.GetName(typeof(BuiltInParameter), paramId));
				throw new InvalidOperationException(str);
			}
			if (cParameter.storageType != StorageType.Double)
			{
				string exception = "Invalid storage type";
				throw new InvalidOperationException(exception);
			}
			double num1 = cParameter.asDouble(unit);
			GC.KeepAlive(this);
			num = num1;
			return num;
		}

		/// <summary>
		/// Shared-parameter read; the missing-parameter message uses the CSharedParamId member
		/// name, empty for undefined values.
		/// </summary>
		private double getValue(CSharedParamId paramId, ForgeTypeId unit)
		{
			CSharedParameter item = null;
			double num;
			item = parameter(paramId);
			if (item == null || item.parameter == null)
			{
				string empty = string.Concat("Parameter not found: CSharedParamId.", Enum.GetName(typeof(CSharedParamId), paramId));
				throw new InvalidOperationException(empty);
			}
			if (item.storageType != StorageType.Double)
			{
				string exception = "Invalid storage type";
				throw new InvalidOperationException(exception);
			}
			double num1 = item.asDouble(unit);
			GC.KeepAlive(this);
			num = num1;
			return num;
		}

		/// <summary>
		/// CParamId read with the same throw rules; the message carries the CParamId member name.
		/// </summary>
		private double getValue(CParamId paramId, ForgeTypeId unit)
		{
			CParameter cParameter = null;
			double num;
			cParameter = parameter(paramId);
			if (cParameter == null || cParameter.parameter == null)
			{
				string str = string.Concat("Parameter not found: CParamId.", Enum.GetName(typeof(CParamId), paramId));
				throw new InvalidOperationException(str);
			}
			if (cParameter.storageType != StorageType.Double)
			{
				string exception = "Invalid storage type";
				throw new InvalidOperationException(exception);
			}
			double num1 = cParameter.asDouble(unit);
			GC.KeepAlive(this);
			num = num1;
			return num;
		}

		/// <summary>
		/// Private generic static read through a temporary wrapper, returning T from the instance
		/// getValue&lt;T&gt;.
		/// </summary>
		private static T getValue<T>(Element element, Guid paramGuid)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue<T>(paramGuid);
			}
		}

		private static T getValue<T>(Element element, string paramName)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue<T>(paramName);
			}
		}

		private static T getValue<T>(Element element, BuiltInParameter paramId)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue<T>(paramId);
			}
		}

		private static T getValue<T>(Element element, CSharedParamId paramId)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue<T>(paramId);
			}
		}

		private static T getValue<T>(Element element, CParamId paramId)
		{
			using (CElementParameters cElementParameter = new CElementParameters(element))
			{
				return cElementParameter.getValue<T>(paramId);
			}
		}

		/// <summary>
		/// Standard dispose pattern: managed cleanup runs only when called from Dispose, not with
		/// disposing false.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				cleanup();
			}
		}

		/// <summary>
		/// Public dispose used by the using blocks in the static helpers.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// SuppressFinalize tells the runtime not to run a finalizer for this object, since
			// disposal has already happened.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
