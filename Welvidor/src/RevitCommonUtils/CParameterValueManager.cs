/*
 * Caches Revit `ParameterValueProvider` objects so parameter values can be read from many elements
 * without resolving the parameter each time. It is a lazily created singleton holding a dictionary
 * from a string key to `ParameterValueProviderData`. Each public `tryGetValue` overload builds a
 * key from the document's hash code and the parameter id. For name and `CParamId` ids, the key
 * also includes a family id taken from the element. On a cache miss, the overload resolves the
 * parameter through `CElementParameters`, stores a new provider if the parameter exists, and
 * delegates to the provider-based `tryGetValue`. That method reads the value typed by the
 * provider's storage type. `reset` empties the cache.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
  /// <summary>
  /// Singleton for getting parameters
  /// </summary>
  public class CParameterValueManager
  {
    /// <summary>
    /// Provider dictionary
    /// </summary>
    Dictionary<string, ParameterValueProviderData> m_valueProviders;
    /// <summary>
    /// Singleton instance
    /// </summary>
    static CParameterValueManager sm_instance;
    /// <summary>
    /// Accessor for singleton instance
    /// </summary>
    public static CParameterValueManager instance
    {
      // The lazy creation has no locking, so two threads racing here could each create an
      // instance.
      get
      {
        if (sm_instance == null)
          sm_instance = new CParameterValueManager();
        return sm_instance;
      }
    }
    
    /// <summary>
    /// Keys contain `Document.GetHashCode()`, which is per document object. Clearing the cache
    /// drops providers that belong to closed or reloaded documents.
    /// </summary>
    public void reset()
    {
      m_valueProviders.Clear();
      GC.KeepAlive(this);
    }
    
    /// <summary>
    /// Returns false and leaves `value` untouched when `valueProvider` is null, or when `T` does
    /// not map to the provider's storage type. When the element does not support the storage type,
    /// it sets `value` to 0, "", 0.0 or `InvalidElementId` and returns false. The boxed casts
    /// `(T)(object)temp` succeed only when `T` is exactly the matching type, such as `int` for
    /// Integer storage.
    /// </summary>
    public bool tryGetValue<T>( ParameterValueProviderData valueProvider, Element element, ref T value )
    {
      bool retVal = true;

      if( valueProvider == null )
        retVal = false;
      else
      {
        ParameterValueProvider provider = valueProvider.parameterValueProvider;
        if( valueProvider.storageType != CParamDefs.ValueTypeToStorageType( typeof(T) ) )
          return false;

        if( valueProvider.storageType == StorageType.Integer )
        {
#pragma warning disable 219
          int temp;
          bool flag = provider.IsIntegerValueSupported( element );
          if( flag == true )
            temp = provider.GetIntegerValue( element );
          else
          {
            value = (T)((object)(0));
            return false;
          }
#pragma warning restore 219
          value = (T)((object)(temp));
        }
        else if( valueProvider.storageType == StorageType.String )
        {
          string temp;
          // `GetStringValue` is reached through a `FilterableValueProvider` cast of the provider.
          if( provider.IsStringValueSupported( element ) == true )
            temp = ((FilterableValueProvider)provider).GetStringValue( element );
          else
          {
            value = (T)((object)(string.Empty));
            return false;
          }
          value = (T)((object)(temp));
        }
        else if( valueProvider.storageType == StorageType.Double )
        {
          double temp;
          if( provider.IsDoubleValueSupported( element ) )
          {
            temp = provider.GetDoubleValue( element );
          }
          else
          {
            value = (T)((object)(0d));
            return false;
          }
          value = (T)((object)(temp));
        }
        else if( valueProvider.storageType == StorageType.ElementId )
        {
          ElementId temp;
          if( provider.IsElementIdValueSupported( element ) )
          {
            temp = provider.GetElementIdValue( element );
          }
          else
          {
            value = (T)((object)(ElementId.InvalidElementId));
            return false;
          }
          value = (T)((object)(temp));
        }
        else
        {
          // Storage types other than the four handled ones, such as None, give false with `value`
          // unchanged.
          retVal = false;
        }
      }
      return retVal;
    }
    
    /// <summary>
    /// Keyed by document and GUID only, so the same GUID shares one provider across all elements of
    /// a document. The cached provider is built from the first element's parameter.
    /// </summary>
    public bool tryGetValue<T>( CElementParameters elemParameters, Element element, Guid paramId, ref T value )
    {
      string paramKey = null;
      ParameterValueProviderData valueProvider = null;
      bool retVal;

      if( m_valueProviders != null )
      {
        paramKey = getParamKey( elemParameters.document, paramId );
        // If `addNewValueProvider` finds no parameter, it caches nothing and returns null. Each
        // later call for that key repeats the lookup and returns false.
        if( !m_valueProviders.TryGetValue( paramKey, out valueProvider ) )
          valueProvider = addNewValueProvider( paramKey, elemParameters.parameter(paramId) );
        if( valueProvider != null )
        {
          retVal = tryGetValue( valueProvider, element, ref value );
        }
        else
          retVal = false;
      }
      else
        retVal = false;
      return retVal;
    }

    
    /// <summary>
    /// String ids are keyed per family. For example, document hash 123, family id 456 and name
    /// "Width" give "123-456-Width". A same-named parameter in another family therefore gets its
    /// own provider.
    /// </summary>
    public bool tryGetValue<T>( CElementParameters elemParameters, Element element, string paramId, ref T value )
    {
      string paramKey = null;
      ParameterValueProviderData valueProvider = null;
      bool retVal;

      if( m_valueProviders != null )
      {
        paramKey = getParamKey( elemParameters.document, element, paramId );
        if( !m_valueProviders.TryGetValue( paramKey, out valueProvider ) )
          valueProvider = addNewValueProvider( paramKey, elemParameters.parameter(paramId) );
        if( valueProvider != null )
        {
          retVal = tryGetValue( valueProvider, element, ref value );
        }
        else
          retVal = false;
      }
      else
        retVal = false;
      return retVal;
    }
    
    public bool tryGetValue<T>( CElementParameters elemParameters, Element element, CParamId paramId, ref T value )
    {
      string paramKey = null;
      ParameterValueProviderData valueProvider = null;
      bool retVal;

      if( m_valueProviders != null )
      {
        paramKey = getParamKey( elemParameters.document, element, paramId );
        if( !m_valueProviders.TryGetValue( paramKey, out valueProvider ) )
          valueProvider = addNewValueProvider( paramKey, elemParameters.parameter(paramId) );
        if( valueProvider != null )
        {
          retVal = tryGetValue( valueProvider, element, ref value );
        }
        else
          retVal = false;
      }
      else
        retVal = false;
      return retVal;
    }

    /// <summary>
    /// Shared-parameter ids are keyed per document, with the enum converted to its numeric value.
    /// </summary>
    public bool tryGetValue<T>( CElementParameters elemParameters, Element element, CSharedParamId paramId, ref T value )
    {
      string paramKey = null;
      ParameterValueProviderData valueProvider = null;
      bool retVal;

      if( m_valueProviders != null )
      {
        paramKey = getParamKey( elemParameters.document, paramId );
        if( !m_valueProviders.TryGetValue( paramKey, out valueProvider ) )
          valueProvider = addNewValueProvider( paramKey, elemParameters.parameter( paramId ) );
        if( valueProvider != null )
        {
          retVal = tryGetValue( valueProvider, element, ref value );
        }
        else
          retVal = false;
      }
      else
        retVal = false;
      return retVal;
    }

    /// <summary>
    /// Built-in parameters are keyed per document by the enum's numeric value, so one provider
    /// serves every element in that document.
    /// </summary>
    public bool tryGetValue<T>( CElementParameters elemParameters, Element element, BuiltInParameter paramId, ref T value )
    {
      string paramKey = null;
      ParameterValueProviderData valueProvider = null;
      bool retVal;

      if( m_valueProviders != null )
      {
        paramKey = getParamKey( elemParameters.document, paramId );
        if( !m_valueProviders.TryGetValue( paramKey, out valueProvider ) )
          valueProvider = addNewValueProvider( paramKey, elemParameters.parameter( paramId ) );
        if( valueProvider != null )
        {
          retVal = tryGetValue( valueProvider, element, ref value );
        }
        else
          retVal = false;
      }
      else
        retVal = false;
      return retVal;
    }
    
    private CParameterValueManager()
    {
      m_valueProviders = new Dictionary<string, ParameterValueProviderData>();
    }

    private string getParamKey( Document doc, Guid paramId )
    {
      string paramKey = doc.GetHashCode() + "-" + paramId.ToString();
      GC.KeepAlive(this);
      return paramKey;
    }
    
    private string getParamKey( Document doc, Element element, string paramId )
    {
      string familyKey = null;
      familyKey = getUniqueFamilyId( element );
      string paramKey = doc.GetHashCode() + "-" + familyKey + "-" + paramId;
      GC.KeepAlive( this );
      return paramKey;
    }

    private string getParamKey( Document doc, Element element, CParamId paramId )
    {
      string familyKey = null;
      familyKey = getUniqueFamilyId( element );
      // The `CParamId` enum value is written as a number, not its name.
      string paramKey = doc.GetHashCode() + "-" + familyKey +"-" + System.Convert.ToInt64( paramId );
      GC.KeepAlive( this );
      return paramKey;
    }

    private string getParamKey( Document doc, CSharedParamId paramId )
    {
      string paramKey = doc.GetHashCode() + "-" + System.Convert.ToInt64( paramId );
      GC.KeepAlive( this );
      return paramKey;
    }

    private string getParamKey( Document doc, BuiltInParameter paramId )
    {
      string paramKey = doc.GetHashCode() + "-" + System.Convert.ToInt64( paramId );
      GC.KeepAlive( this );
      return paramKey;
    }
    
    /// <summary>
    /// Picks the family id to use in the key. A `FamilySymbol` uses its family's id. A
    /// `CQpdElementIfc` uses `IfcId32` and a `CQpdElementNative` uses its `ElementId`. A
    /// `FamilyInstance` uses its symbol's family id. Any other element uses its own id, so those
    /// elements are keyed per element. The type checks run in this order and the first match wins.
    /// </summary>
    private string getUniqueFamilyId(Element element)
    {
      ElementId familyId = null;
      MagiQpd.CQpdElementIfc qpdElemIfc = null;
      MagiQpd.CQpdElementNative qpdElemNat = null;
      FamilyInstance famInstance = null;
      FamilySymbol famSymbol = null;

      familyId = null;
      famSymbol = element as FamilySymbol;
      if(famSymbol!=null)
        familyId = famSymbol.Family.Id;
      else
      {
        qpdElemIfc = element as MagiQpd.CQpdElementIfc;
        if( qpdElemIfc != null )
          familyId = new ElementId( (long)qpdElemIfc.IfcId32 );
        else
        {
          qpdElemNat = element as MagiQpd.CQpdElementNative;
          if( qpdElemNat != null )
            familyId = new ElementId( qpdElemNat.ElementId );
          else
          {
            famInstance = element as FamilyInstance;
            if( famInstance != null )
              familyId = famInstance.Symbol.Family.Id;
            else
            {
              familyId = element.Id;
            }
          }
        }
      }
      if( familyId == null )
      {
        GC.KeepAlive( this );
        return "";
      }
      string retVal = familyId.ToString();
      GC.KeepAlive( this );
      return retVal;
    }
    
    /// <summary>
    /// Caches a provider only when the `CParameter` wraps a real Revit parameter. Its storage type
    /// and internal definition are recorded so the typed read can check `T` against them.
    /// </summary>
    private ParameterValueProviderData addNewValueProvider(string key, CParameter p)
    {
      Parameter par = null;
      ParameterValueProviderData retVal = null;
      ElementId parId = null;
      StorageType storageType = StorageType.None;
      InternalDefinition intdef = null;

      par = null;
      retVal = null;

      parId = null;
      storageType = StorageType.None;
      intdef = null;

      if (p!=null)
      {
        par = p.parameter;
        if (par != null)
        {
          parId = par.Id;
          storageType = par.StorageType;
          intdef = par.Definition as InternalDefinition;
        }
      }

      retVal = null;

      if (parId != null)
      {
        retVal = new ParameterValueProviderData(storageType, new ParameterValueProvider(parId), intdef);
        // `Dictionary.Add` throws on a duplicate key. Callers reach this only after a
        // `TryGetValue` miss for the same key.
        m_valueProviders.Add(key, retVal);
      }
      GC.KeepAlive(this);
      return retVal;
    }
  }
}
#pragma warning restore 1591
