/*
 * Stores and reads a fixed set of product fields in one extensible-storage entity on a Revit
 * element, on top of the base storage class. A single static schema is shared by every instance:
 * the `schema` property creates it lazily, either by looking up an existing schema by a fixed GUID
 * or by building one with seven fields. Each reader and writer first calls `loadElementData`, then
 * reads or writes `m_entity` by the storage name that `fieldName` maps each `ElementDataField` to.
 * The flags field is an int and the qpd field is a byte array shown as a hex string through
 * `CQbDataConverter`. Every other field is a plain string.
 */
#pragma warning disable 1591

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Welvidor.RevitCommonUtils
{
  public class CMagiElementData:CExtStorage
  {
    /// <summary>
    /// Static, so one schema is shared by all instances, and assigning through the `schema` setter
    /// changes it for every instance.
    /// </summary>
    static Schema sm_schema;

    public CMagiElementData(Element elem):base(elem)  //base handles most of the stuff, we override few functions for custom stuff
     {
     }
    
    /// <summary>
    /// The getter builds or looks up the schema on first use, so callers never get null back. If
    /// the build fails, `createSchema` throws instead.
    /// </summary>
    public override Schema schema
    {
      get
      {
        if(sm_schema == null)
          createSchema();
        return sm_schema;
      }
      set
      {
        sm_schema = value;
      }
    }
    
    public CQbDataConverter qbData
    {
      get
      {
        CQbDataConverter retVal = null;
        IList<byte> bytes = null;


        retVal = null;

        loadElementData();
        // The qpd field is stored as a byte array. It is wrapped in a `CQbDataConverter`, which
        // keeps the bytes in a read-only collection. Unlike `valueStr`, this getter does not check
        // `isEmpty` before reading.
        bytes = m_entity.ApiEntity.Get<IList<byte>>( fieldName( ElementDataField.MagiQpd ) );
        retVal = new CQbDataConverter( bytes );
        GC.KeepAlive( this );
        return retVal;
      }
    }

    /// <summary>
    /// Returns every field as text. Flags are formatted as a decimal int, so 12 becomes "12". Qpd
    /// bytes become uppercase hex, so bytes 0x0A and 0x1F become "0A1F". Other fields are returned
    /// as stored. When `isEmpty` is true, the result is an empty string for every field.
    /// </summary>
    public string valueStr(ElementDataField field)
    {
      string retVal;
      CQbDataConverter qpd = null;

      loadElementData();
      if (isEmpty)
        retVal = "";
      else
      {
        if (field == ElementDataField.MagiFlags)
        {
          int data = m_entity.ApiEntity.Get<int>(fieldName(field));
          string retValS = data.ToString();
          GC.KeepAlive(this);
          retVal = retValS;
        }
        else if (field == ElementDataField.MagiQpd)
        {
          qpd = qbData;
          string retValS;
          if (qpd != null)
            retValS = qpd.ToString();
          else
            retValS = "";
          GC.KeepAlive(this);
          retVal = retValS;
        }
        else
        {
          string data = m_entity.ApiEntity.Get<String>(fieldName(field));
          GC.KeepAlive(this);
          retVal = data;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Only the flags field can be read as an int. Asking for any other field throws
    /// `ArgumentException`, unless `isEmpty` is true; in that case 0 is returned before the field
    /// is checked.
    /// </summary>
    public int valueInt(ElementDataField field)
    {
      int retVal;

      loadElementData();
      if (isEmpty)
        retVal = 0;
      else
      {
        if (field != ElementDataField.MagiFlags)
          throw new ArgumentException("Field doesn't supported int return type.", "field");
        int data = m_entity.ApiEntity.Get<int>(fieldName(field));
        GC.KeepAlive(this);
        retVal = data;
      }
      return retVal;
    }

    /// <summary>
    /// When `isEmpty` is true, the write is silently skipped.
    /// </summary>
    public void setValue(ElementDataField field, int val)
    {
      loadElementData();
      if (!isEmpty)
      {
        if(field == ElementDataField.MagiFlags)
          m_entity.SetFieldValue(fieldName(field), val);
        else
          setValue(field, ((int)val).ToString());  //wrong type, let setValue figure out what to do
        GC.KeepAlive(this);
      }
    }
    
    /// <summary>
    /// Converts the text to each field's storage type. Qpd text is parsed as hex pairs, so "0A1F"
    /// is stored as bytes {10, 31}. Flags text goes through `int.Parse`, which throws on
    /// non-numeric input such as "abc".
    /// </summary>
    public void setValue(ElementDataField field, string val)
    {
      CQbDataConverter qpdConv = null;

      loadElementData();
      if (!isEmpty)
      {
        if (field == ElementDataField.MagiQpd)
        {
          qpdConv = new CQbDataConverter( val ); 
          m_entity.SetFieldValue(fieldName(field), qpdConv.bytes);
        }
        else if(field == ElementDataField.MagiFlags)
        {
          m_entity.SetFieldValue(fieldName(field), int.Parse( val ));
        }
        else
          m_entity.SetFieldValue(fieldName(field), val);
        GC.KeepAlive(this);
      }
    }

    /// <summary>
    /// Unlike `setValue`, this method writes even when `isEmpty` is true, and it writes the
    /// converter's bytes directly.
    /// </summary>
    public void setQbData(CQbDataConverter qbd)
    {
      loadElementData();
      m_entity.SetFieldValue( fieldName( ElementDataField.MagiQpd ), qbd.bytes );
      GC.KeepAlive(this);
    }
    
    protected override void createSchema()
    {
      FieldBuilder fb;

      if( sm_schema == null)
      {
        Guid schemaId = new Guid("4D6A1378-F081-4F5B-83AF-EF9D49BE0001");
        // An existing schema with this GUID is reused. A new one is built only when it is not
        // already present.
        sm_schema = Schema.Lookup(schemaId);
        if (sm_schema == null)
        {
          SchemaBuilder schemaBuilder = new SchemaBuilder(schemaId);
          string schemaName = "BelviLix_ProductData";
          string vendorID = "MAGI";
          string documentation = "Schema for BelviLix product data";
          schemaBuilder.SetSchemaName(schemaName);
          schemaBuilder.SetVendorId(vendorID);
          schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
          schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
          schemaBuilder.SetDocumentation(documentation);

          {
            // The names come from `fieldName`, so the stored field names must match what the
            // readers and writers look up.
            fb = null;
            fb = schemaBuilder.AddSimpleField(fieldName(ElementDataField.MagiAdditionalSymbolId), typeof(string));
            fb.SetDocumentation("Reference to air flow symbol etc.");

            fb = schemaBuilder.AddSimpleField(fieldName(ElementDataField.MagiFlags), typeof(int));
            fb.SetDocumentation("Flags for different purposes in BelviLix");

            fb = schemaBuilder.AddSimpleField(fieldName(ElementDataField.MagiProductFamilyId), typeof(string));
            fb.SetDocumentation("Product family ID");

            fb = schemaBuilder.AddArrayField(fieldName(ElementDataField.MagiQpd), typeof(byte));
            fb.SetDocumentation("Qpd data");

            fb = schemaBuilder.AddSimpleField(fieldName(ElementDataField.Magi2DSymbolFile), typeof(string));
            fb.SetDocumentation("2D symbol file reference");

            fb = schemaBuilder.AddSimpleField(fieldName(ElementDataField.MagiSymbolId), typeof(string));
            fb.SetDocumentation("2d Symbol ID");

            fb = schemaBuilder.AddSimpleField(fieldName(ElementDataField.MagiXML), typeof(string));
            fb.SetDocumentation("XML data for AHUs");
          }

          // A failed `Finish` is turned into an `InvalidOperationException`, so `sm_schema` is
          // left null and the next access tries again.
          try
          {
            sm_schema = schemaBuilder.Finish();
          }
          catch (Exception)
          {
            sm_schema = null;
          }
          if( sm_schema == null)
            throw new System.InvalidOperationException("Schema could not be created.");
        }
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// These strings are the stored field names. Changing one would make data already saved under
    /// the old name unreadable through this class. An enum value without a case throws
    /// `ArgumentException`.
    /// </summary>
    private static string fieldName(ElementDataField field)
    {
      string retVal;
      switch (field)
      {
        case ElementDataField.MagiAdditionalSymbolId:
          retVal = "additionalSymbolId";
          break;

        case ElementDataField.MagiFlags:
          retVal = "flags";
          break;

        case ElementDataField.MagiProductFamilyId:
          retVal = "ProductFamilyId";
          break;

        case ElementDataField.MagiQpd:
          retVal = "qpd";
          break;

        case ElementDataField.Magi2DSymbolFile:
          retVal = "symbolFileName";
          break;

        case ElementDataField.MagiSymbolId:
          retVal = "symbolId";
          break;

        case ElementDataField.MagiXML:
          retVal = "XML";
          break;

        default:
          throw new ArgumentException("Unknown field identifier");
      }
      return retVal;
    }
  }
}
#pragma warning restore 1591
