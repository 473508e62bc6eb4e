namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// How CRevFamilyConnector makes its connector: fixed on a reference plane (cmStatic) or on a holder
    /// that moves with the family's parameters (cmMoving). Values chosen here.
    /// </summary>
    public enum CConnectorCreationMethod
    {
        cmStatic = 1,
        cmMoving = 2
    }

    /// <summary>
    /// The MEP discipline of a family connector: the kind of connector element it is made as. Values chosen
    /// here; the code names mdPipe and mdElectrical, mdDuct is the third kind of connector the families have.
    /// </summary>
    public enum CMepDiscipline
    {
        mdUndefined = 0,
        mdDuct = 1,
        mdPipe = 2,
        mdElectrical = 3
    }
}
