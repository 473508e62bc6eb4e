namespace Welvidor.SymbolUtils
{
    /// <summary>
    /// Alignment of a symbol text as the symbol model gives it. Values chosen here: the first thirteen
    /// follow CGmModel.taFlags, to which TextNoteCreationData casts them (so taLeftBottom is 6, the
    /// native value); the symbol formats' own flag families follow in ranges of their own.
    /// </summary>
    public enum textAlignmentFlag
    {
        taLeftBottom = 6,

        left_top = 16,
        left_cen = 17,
        left_bottom = 18,
        middle_top = 19,
        middle_cen = 20,
        middle_bottom = 21,
        right_top = 22,
        right_cen = 23,
        right_bottom = 24,
        auto_top = 25,
        auto_cen = 26,
        auto_bottom = 27,
        middle = 28,

        ALLIGN_BOTTOM_LEFT = 32,
        ALLIGN_BOTTOM_CENTER = 33,
        ALLIGN_BOTTOM_RIGHT = 34,
        ALLIGN_BOTTOM_LEFT_XYZ = 35,
        ALLIGN_BOTTOM_CENTER_XYZ = 36,
        ALLIGN_BOTTOM_RIGHT_XYZ = 37,
        ALLIGN_CENTER_LEFT = 38,
        ALLIGN_CENTER_CENTER = 39,
        ALLIGN_CENTER_RIGHT = 40,
        ALLIGN_TOP_LEFT_XYZ = 41,
        ALLIGN_TOP_CENTER_XYZ = 42,
        ALLIGN_TOP_RIGHT_XYZ = 43,
        ALLIGN_CENTER_CENTERQ = 44,

        fTextAlignFlagLeft = 48,
        fTextAlignFlagHCenter = 49,
        fTextAlignFlagRight = 50,
        fTextAlignFlagCenter = 51,
        fTextAlignFlagBL = 52,
        fTextAlignFlagBC = 53,
        fTextAlignFlagBR = 54,
        fTextAlignFlagML = 55,
        fTextAlignFlagMC = 56,
        fTextAlignFlagMR = 57,
        fTextAlignFlagTL = 58,
        fTextAlignFlagTC = 59,
        fTextAlignFlagTR = 60
    }

    /// <summary>
    /// What a symbol text or label shows: plain text, a value with a unit, a length, a direction, or the
    /// text note and label kinds of the label families. Values chosen here.
    /// </summary>
    public enum DataType
    {
        STRING = 1,
        UNIT = 2,
        UNIT_LENGTH = 3,
        DTText = 4,
        DTDirection = 5,
        DataType_Text = 6,
        DataType_Length = 7,
        DataType_TextNote = 8
    }
}
