/*
 * Plain holder for a parameter's name, group, type and scope; IsInstance defaults to true.
 */
using System;

namespace BelviLix.Plugins.Revit
{
  public class RevitParameter
  {

    public string Name {
      get; set;
    }
    public string Group {
      get; set;
    }
    public string Type {
      get; set;
    }

    public bool IsInstance {
      get; set;
    } = true;

  }
}
