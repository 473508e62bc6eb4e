using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

namespace Welvidor.RevitCommonUtils
{
  /// <summary>
  /// Wrapper for qpd class (qpd class needed in some places)
  /// </summary>
  public class CQbDataConverter
  {
    ReadOnlyCollection<byte> m_bytes;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="bytes">Bytes that get wrapped</param>
    public CQbDataConverter(IList<byte> bytes)
    {
      // The wrapper is read-only, but it wraps the given list rather than copying it, so later
      // changes to that list show through.
      m_bytes = new ReadOnlyCollection<byte>(bytes);
    }

    /// <summary>
    /// Constructor for qpd
    /// </summary>
    public CQbDataConverter(string hex)
    {
      // Accepts only an even-length string of uppercase digits 0-9 and A-F; ToString writes the
      // same format, so the two round-trip.
      if (hex == null)
        throw new ArgumentException("Given hex was null", "hex");
      // convert string to bytes
      m_bytes = new ReadOnlyCollection<byte>(stringToByteArrayFastest(hex)); 
      GC.KeepAlive(this);
    }
    
    /// <summary>
    /// Get bytes
    /// </summary>
    public IList<byte> bytes { get { IList<byte> retVal = m_bytes; return retVal; } }

    /// <summary>
    /// Returns hex string of qpd
    /// </summary>
    public override string ToString()
    {
      // Two hex characters per byte, so the capacity is Count * 2.
      StringBuilder hex = new StringBuilder(m_bytes.Count << 1);
      for (int i = 0; i < m_bytes.Count; ++i)
      {
        byte b = m_bytes[i];
        hex.Append(b.ToString("X2"));
      }
      string retVal = hex.ToString();
      GC.KeepAlive(this);
      return retVal;
    }
    
    private static List<byte> stringToByteArrayFastest(string hex)
    {
      if( hex.Length % 2 == 1 )
          throw new System.ArgumentException("The binary key cannot have an odd number of digits", "hex");

      List<byte> arr = new List<byte>( hex.Length >> 1 );

      for (int i = 0; i < (hex.Length >> 1); ++i )
      {
        // High nibble first: "3F" gives (3 << 4) + 15 = 63.
        arr.Add( (byte)((getHexVal( hex[i << 1] ) << 4) + (getHexVal( hex[(i << 1) + 1] ))) );
      }

      return arr;
    }

    private static int getHexVal(char hex)
    {
      // '0'-'9' are 48-57 and 'A'-'F' are 65-70, so 'F' gives 70 - 55 = 15. Lowercase or other
      // characters are not rejected and produce wrong values.
      int val = (int)hex;

      //uppercase
      return val - (val < 58 ? 48 : 55);
    }
  }
}
