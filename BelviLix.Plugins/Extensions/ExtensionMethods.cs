using System;
using System.Drawing;
using BelviLix.Plugins.QPD;
using System.Windows.Media;
using BelviLix.Plugins.Application.Converters;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>The part class name of a class id, e.g. 0x444541 ("AED") = "dExtractType".</summary>
        public static string ToClassName(this uint classId)
        {
            return QpdUtils.partClassCIDToName(classId.ToClassCid());
        }

        /// <summary>The version as text of its fields joined with the separator; type 0 = all four fields, 1 = three, 2 = two.</summary>
        public static string ToStringType(this Version version, string separator, int type)
        {
            int[] fields = { version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0) };
            return string.Join(separator, fields, 0, Math.Max(1, 4 - type));
        }

        /// <summary>True when the two values differ by the tolerance at most.</summary>
        public static bool IsApproximatelyEqualTo(this double value, double other, double tolerance)
        {
            return Math.Abs(value - other) <= tolerance;
        }

        /// <summary>A bitmap (e.g. a resource image) as an image source of the UI.</summary>
        public static ImageSource ToImageSource(this Bitmap bitmap)
        {
            return BitmapToImageSource.Convert(bitmap);
        }
    }
}
