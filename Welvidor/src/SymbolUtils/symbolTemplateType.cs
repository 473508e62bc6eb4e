namespace Welvidor.SymbolUtils
{
    /// <summary>
    /// The kind of 2D symbol family CSymbolParser builds, and so the template it starts from. Values chosen
    /// here; 0 is no kind.
    /// </summary>
    public enum symbolTemplateType
    {
        StaticGenaric = 1,
        AirArrow = 2,
        Annotation = 3,
        CircuitSymbol = 4,
        DetailSymbol = 5
    }
}
