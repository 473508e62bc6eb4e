// Stand-in for Revit's API: the host program and the tests make applications and documents through the
// stand-in's internal members, as Revit itself does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RevitHost")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
