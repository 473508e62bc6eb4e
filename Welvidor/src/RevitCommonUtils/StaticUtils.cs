/*
 * Stateless helpers: culture-independent number parsing and formatting, and file, temp-path and
 * registry operations that show failures in a message box and return false or null. They also
 * cover version and embedded-image lookup, name clean-up, a point-to-plane distance, and Revit
 * family, material and journal helpers. Only deleteAllFilesInDirectory, the Element traceError
 * overload and loadFamilyFromDisk call other helpers here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using System.Xml.Serialization;
using System.Diagnostics;
using Microsoft.Win32;
using Autodesk.Revit.DB.Mechanical;
using vc.cppcli.attributes.bt;
using Welvidor;
using Autodesk.Revit.DB.Structure;
using System.Linq;
using MessageBox = System.Windows.Forms.MessageBox;


namespace Welvidor.RevitCommonUtils
{
	public class StaticUtils
	{
		public static bool StringToDouble( string systemString, ref double value )
		{
			string text;
			value = 0.0;
			// Turning commas into dots lets "1,5" and "1.5" both parse as 1.5 under the invariant
			// culture, but "1,234.5" becomes "1.234.5", which fails, leaving value at 0.
			text = systemString.Replace( ",", "." );
			try
			{
				value = System.Convert.ToDouble( text, CultureInfo.InvariantCulture );
			}
			catch ( FormatException )
			{
				return false;
			}
			catch ( OverflowException )
			{
				return false;
			}
			return true;
		}

		public static double StringToDouble( string systemString )
		{
			string text;
			double valueRetval = 0.0;
			text = systemString.Replace( ",", "." );
			try
			{
				valueRetval = System.Convert.ToDouble( text, CultureInfo.InvariantCulture );
			}
			catch ( FormatException )
			{
                // Failure returns -1, so a caller can't tell it apart from a parsed "-1".
                return -1;
			}
			catch ( OverflowException )
			{
                return -1;
			}
			return valueRetval;
		}

		public static string DoubleToString( double doubleValue )
		{
			// The invariant culture always writes a dot, so 1.5 gives "1.5", which StringToDouble
			// reads back.
			string result = System.Convert.ToString( doubleValue, CultureInfo.InvariantCulture );
			return result;
		}

		public static string getTempPath()
		{
			string result = null;
			try
			{
				result = Path.GetTempPath();
			}
			catch ( Exception e )
			{
				MessageBox.Show( e.Message, "File handling error" );
				return null;
			}
			return result;
		}

		public static string getTempFileName()
		{
			string result = null;
			try
			{
				// GetTempFileName creates an empty file to reserve a unique name; deleting it
				// leaves just the path for the caller to create.
				result = Path.GetTempFileName();

				File.Delete( result );
			}
			catch ( Exception e )
			{
				MessageBox.Show( e.Message, "File handling error" );
				return null;
			}
			return result;
		}

		public static bool deleteDiskFile( string filePath )
		{
			try
			{
				File.Delete( filePath );
			}
			catch ( Exception e )
			{
				MessageBox.Show( e.Message, "File handling error" );
				return false;
			}
			return true;
		}

		public static bool deleteAllFilesInDirectory( string folderPath )
		{
			if ( string.IsNullOrEmpty( folderPath ) || !Directory.Exists( folderPath ) )
			{
				return false;
			}

			bool success = true;
			foreach ( string filePath in Directory.GetFiles( folderPath ) )
			{
				// Because && short-circuits, the first failed delete stops further deleteDiskFile
				// calls, so the remaining files stay and only one message box appears.
				// Subdirectories are not touched.
				success = success && deleteDiskFile( filePath );
			}
			return success;
		}

		public static bool readStringFromRegistry( string keyName, string valueName, ref string value )
		{
			string retVal = null;
			try
			{
				retVal = null;
				// A missing key or value yields null and returns false without a message. A
				// non-string value throws on the cast and is reported by the catch. value is
				// assigned only on success.
				retVal = (string)Registry.GetValue( keyName, valueName, null );
				if ( retVal != null )
				{
					value = retVal;
				}
				else
				{
					return false;
				}
			}
			catch ( Exception e )
			{
				MessageBox.Show( e.Message, "Windows registry handling error" );
				return false;
			}
			return true;
		}

		public static bool writeStringToRegistry( string keyName, string valueName, string value )
		{
			try
			{
				Registry.SetValue( keyName, valueName, value );
			}
			catch ( Exception e )
			{
				MessageBox.Show( e.Message, "Windows registry handling error" );
				return false;
			}
			return true;
		}

		public static string getPluginVersion( object caller )
		{
			string revitPluginVersion = "";
			try
			{
				revitPluginVersion = FileVersionInfo.GetVersionInfo( caller.GetType().Assembly.Location ).FileVersion;
				revitPluginVersion = revitPluginVersion.Remove( revitPluginVersion.LastIndexOf( "." ) );
			}
			catch ( FileNotFoundException ) { }
			catch ( ArgumentOutOfRangeException ) { }
			catch ( ArgumentNullException ) { }

			return revitPluginVersion;
		}

		public static ImageSource GetEmbeddedImage( Assembly assembly, String imageName )
		{
			Stream stream = assembly.GetManifestResourceStream( imageName );
			// A name containing ".bmp" in any case is decoded through a GDI Bitmap and converted
			// to a WPF source; every other resource is decoded as PNG, and its first frame is
			// returned.
			if ( imageName.ToLower().Contains( ".bmp" ) )
			{
				Bitmap bitmap = new Bitmap( stream );
				return Imaging.CreateBitmapSourceFromHBitmap( bitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions() );
			}

			PngBitmapDecoder decoder = new PngBitmapDecoder( stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default );
			return decoder.Frames[0];
		}

		public static string increaseNumberEndOfStr( string stringWithNumber )
		{
			if ( Regex.Match( stringWithNumber, @"\d+$" ).Success )
			{
				Match m = Regex.Match( stringWithNumber, @"\d+$" );
				int i = 0;
				// "Duct9" becomes "Duct10" and "A007" becomes "A8", since leading zeros are lost.
				// A digit run too long for int fails TryParse, leaves i at 0 and ends as 1.
				int.TryParse( m.Value, out i );

				i++;
				string result = stringWithNumber.Substring( 0, m.Index );
				result += i;

				return result;
			}
			else
			{
				return stringWithNumber;
			}
		}

		/// <summary>
		/// Compute the distance between point and plane.
		/// </summary>
		public static double distanceTo( XYZ point, Plane plane )
		{
			double u = plane.Normal.X;
			double v = plane.Normal.Y;
			double w = plane.Normal.Z;

			double d = -( u * plane.Origin.X + v * plane.Origin.Y + w * plane.Origin.Z );

			// The result is a signed distance, positive on the side the normal points to. Dividing
			// by the normal's length lets non-unit normals work. For origin (0,0,5), normal
			// (0,0,1) and point (1,2,8): d is -5 and the result is 3.
			double result = ( u * point.X + v * point.Y + w * point.Z + d ) / System.Math.Sqrt( u * u + v * v + w * w );

			return result;
		}

		/// <summary>
		/// Qmd parameter names must not start with a number
		/// http://forums.autodesk.com/t5/Autodesk-Revit-MEP/Parameter-numbering-for-QMD/td-p/4588949
		/// </summary>
		public static bool isValidQmdParameterName( string paramStr )
		{
			if ( string.IsNullOrEmpty( paramStr ) || string.IsNullOrWhiteSpace( paramStr ) )
			{
				return false;
			}
			int tmp;
			// Only the first character is tested: "1abc" is rejected and "abc1" is accepted.
			if ( int.TryParse( paramStr.Substring( 0, 1 ), out tmp ) )
			{
				return false;
			}
			return true;
		}

		public static unsafe bool getFunctionType(Int32 functionId, Boolean* isCooling, Boolean* isHeating)
		{
			// Both flags are always written and true is always returned. Any id outside the two
			// groups sets both flags false. The pointers must address writable Booleans.
			switch ( functionId )
			{
				case 12:
				case 13:
				case 22:
				case 23:
					*isHeating = true;
					*isCooling = false;
					return true;
				case 14:
				case 15:
				case 24:
				case 25:
					*isHeating = false;
					*isCooling = true;
					return true;
				default:
					*isHeating = false;
					*isCooling = false;
					return true;
			}
		}

		public static CConnectorInfoArray familyConnectorData( Family family )
		{
			CFamilySettings settings = new CFamilySettings( family );
			// With no stored XML the method returns null without deserializing.
			string xml = settings.GetValue( CFamilySettingNames.QpdConnectorInfo );

			CConnectorInfoArray connectorInfo = null;
			if ( !string.IsNullOrEmpty( xml ) )
			{
				connectorInfo = CXmlSerializeUtils.DeserializeObject<CConnectorInfoArray>( xml, null );
			}
			return connectorInfo;
		}

		public static Material findSolidMaterial( Document doc, Solid solid )
		{
			if ( solid == null )
			{
				return null;
			}

			// Each step (style, category, material) can be missing, and any gap returns null.
			GraphicsStyle style = doc.GetElement( solid.GraphicsStyleId ) as GraphicsStyle;
			if ( style == null )
			{
				return null;
			}

			Category category = style.GraphicsStyleCategory;
			if ( category == null )
			{
				return null;
			}
			return category.Material;
		}

		/// <summary>
		/// Writes the error to the Revit journal.
		/// </summary>
		public static void traceError( Autodesk.Revit.ApplicationServices.Application app, string message )
		{
			app.WriteJournalComment( "Error: " + message, true );
		}

		/// <summary>
		/// Writes the error, with the element's id, to the journal of the element's application.
		/// </summary>
		public static void traceError( Element element, string message )
		{
			traceError( element.Document.Application, message + " (element " + element.Id + ")" );
		}

		/// <summary>
		/// Removes the characters Revit does not allow in names: \ : { } [ ] | ; &lt; &gt; ? ` ~
		/// </summary>
		public static void RemoveIllegalRevitCharacters( ref string name )
		{
			name = Regex.Replace( name, @"[\\:{}\[\]|;<>?`~]", "" );
		}

		/// <summary>
		/// Removes the characters Windows does not allow in file names: control characters and " &lt; &gt; | : * ? \ /
		/// </summary>
		public static void RemoveIllegalRfaCharacters( ref string name )
		{
			name = Regex.Replace( name, @"[\x00-\x1f""<>|:*?\\/]", "" );
		}

		/// <summary>
		/// Loads the family file in the caller's transaction. Returns the loaded family, or the family
		/// of the file's name and the category when it is loaded already; null, traced, on failure.
		/// </summary>
		public static Family loadFamilyFromDisk( Document doc, BuiltInCategory category, string path )
		{
			Family family = null;
			try
			{
				// LoadFamily returns false when a family of that name is already in the document,
				// so the fallback finds the existing one by file name and category id. The caller
				// must hold an open transaction.
				if ( doc.LoadFamily( path, out family ) && family != null )
				{
					return family;
				}
				string name = Path.GetFileNameWithoutExtension( path );
				family = new FilteredElementCollector( doc ).OfClass( typeof( Family ) ).Cast<Family>()
					.FirstOrDefault( f => f.Name == name && f.FamilyCategory != null && f.FamilyCategory.Id.Value == (long)category );
			}
			catch ( Exception e )
			{
				traceError( doc.Application, "StaticUtils::loadFamilyFromDisk: " + path + ": " + e.Message );
				return null;
			}
			if ( family == null )
			{
				traceError( doc.Application, "StaticUtils::loadFamilyFromDisk: " + path + " was not loaded" );
			}
			return family;
		}
	}
}
