/*
 * Stores and reads a family's provision-for-void classification and version as text values on a
 * Revit element, through the settings schema that `CSchemaFactory` returns. The classification is
 * a bit-flag enum with three independent groups: shape, orientation and recess. The static
 * predicates test one group each by masking. `FamilyTypeToStr` and `FamilyTypeFromStr` convert
 * between the enum and a `|`-joined keyword string such as "round|vertical|recess". The
 * `FamilyType` property routes every get and set through them.
 */
using System;
using System.Collections.Generic;
using Welvidor.RevitAPI.ExtStorage;
using Welvidor.RevitCommonUtils;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit.ProvisionForVoid
{
    public class PFVFamilySettings : ElementSettings
    {
        /// <summary>
        /// Bits 0–1 hold the shape, bits 2–3 the orientation and bit 4 the recess flag. Named
        /// combinations OR one flag from each group. For example, `RoundVerticalRecess` = 1 | 8 |
        /// 16 = 25, and `RectHorizontal` = 2 | 4 = 6.
        /// </summary>
        [Flags]
        public enum FamilyTypes
        {
            Unknown = 0,
            /// <summary>
            /// `MaskShape` covers both shape bits. A value with both bits set (3) passes neither
            /// `IsRound` nor `IsRectangular`, because each predicate needs the masked result to
            /// equal exactly one flag. The same applies to orientation when both 4 and 8 are set.
            /// </summary>
            MaskShape = 3,
            FlagRound = 1,
            FlagRect = 2,
            MaskOrientation = 12,
            FlagHorizontal = 4,
            FlagVertical = 8,
            MaskRecess = 16,
            FlagRecess = MaskRecess,
            RoundHorizontal = FlagRound | FlagHorizontal,
            RoundVertical = FlagRound | FlagVertical,
            RoundHorizontalRecess = FlagRound | FlagHorizontal | FlagRecess,
            RoundVerticalRecess = FlagRound | FlagVertical | FlagRecess,

            RectHorizontal = FlagRect | FlagHorizontal,
            RectVertical = FlagRect | FlagVertical,
            RectHorizontalRecess = FlagRect | FlagHorizontal | FlagRecess,
            RectVerticalRecess = FlagRect | FlagVertical | FlagRecess
        }

        /// <summary>
        /// Binds the settings to the given element using the element-settings schema from the
        /// factory. The keyed values below are read and written through the base class's `GetValue`
        /// and `SetValue`.
        /// </summary>
        public PFVFamilySettings(Element family) : base(family, CSchemaFactory.GetSchema(CSchemaFactory.SchemaId_ElementSettings))
        {
        }

        public string FamilyVersion
        {
            get => GetValue("PFVFamilyVersion");
            set => SetValue("PFVFamilyVersion", value);
        }

        public FamilyTypes FamilyType
        {
            // The stored value is text, not a number. A missing or empty value reads back as
            // `Unknown`, and writing `Unknown` stores an empty string.
            get => FamilyTypeFromStr(GetValue("PFVFamilyType"));
            set => SetValue("PFVFamilyType", FamilyTypeToStr(value));
        }

        public static bool IsRound(FamilyTypes familyType) => (familyType & FamilyTypes.MaskShape) == FamilyTypes.FlagRound;
        public static bool IsRectangular(FamilyTypes familyType) => (familyType & FamilyTypes.MaskShape) == FamilyTypes.FlagRect;
        public static bool IsHorizontal(FamilyTypes familyType) => (familyType & FamilyTypes.MaskOrientation) == FamilyTypes.FlagHorizontal;
        public static bool IsVertical(FamilyTypes familyType) => (familyType & FamilyTypes.MaskOrientation) == FamilyTypes.FlagVertical;
        public static bool IsRecess(FamilyTypes familyType) => (familyType & FamilyTypes.MaskRecess) == FamilyTypes.MaskRecess;

        /// <summary>
        /// Emits at most one shape keyword, then at most one orientation keyword, then "recess".
        /// For example, 25 becomes "round|vertical|recess" and 6 becomes "rect|horizontal".
        /// </summary>
        protected string FamilyTypeToStr(FamilyTypes familyType)
        {
            var values = new List<string>();
            if (IsRound(familyType))
            {
                values.Add("round");
            }
            else if (IsRectangular(familyType))
            {
                values.Add("rect");
            }
            if (IsHorizontal(familyType))
            {
                values.Add("horizontal");
            }
            else if (IsVertical(familyType))
            {
                values.Add("vertical");
            }
            if (IsRecess(familyType))
            {
                values.Add("recess");
            }
            return string.Join("|", values);
        }

        protected FamilyTypes FamilyTypeFromStr(string familyTypeStr)
        {
            if (string.IsNullOrEmpty(familyTypeStr))
                return FamilyTypes.Unknown;

            // Empty segments are dropped and duplicates collapse in the set. Unrecognised keywords
            // are ignored. When both shape or both orientation keywords appear, "round" and
            // "horizontal" win because they are tested first. For example, "rect|round||vertical"
            // parses to `RoundVertical` (9).
            var tmpArr = familyTypeStr.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            var values = new HashSet<string>();
            foreach (var value in tmpArr)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    values.Add(value);
                }
            }

            var familyType = FamilyTypes.Unknown;
            if (values.Contains("round"))
            {
                familyType |= FamilyTypes.FlagRound;
            }
            else if (values.Contains("rect"))
            {
                familyType |= FamilyTypes.FlagRect;
            }
            if (values.Contains("horizontal"))
            {
                familyType |= FamilyTypes.FlagHorizontal;
            }
            else if (values.Contains("vertical"))
            {
                familyType |= FamilyTypes.FlagVertical;
            }
            if (values.Contains("recess"))
            {
                familyType |= FamilyTypes.MaskRecess;
            }
            return familyType;
        }
    }
}
