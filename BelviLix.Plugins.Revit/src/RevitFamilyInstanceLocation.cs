/*
 * Holds where a family instance sits and how it is oriented, as Revit XYZ values.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelviLix.Plugins.Revit;

public class RevitFamilyInstanceLocation
{
    public RevitFamilyInstanceLocation(XYZ location,
        XYZ facingOrientation,
        XYZ handOrientation)
    {
        Location = location;
        FacingOrientation = facingOrientation;
        HandOrientation = handOrientation;
        // The normal is hand × facing; for example, hand (1,0,0) and facing (0,1,0) give (0,0,1).
        // The other constructor takes the normal as given instead.
        Normal = HandOrientation.CrossProduct(FacingOrientation);
    }

    public RevitFamilyInstanceLocation(XYZ location,
        XYZ facingOrientation,
        XYZ handOrientation,
        XYZ normal)
    {
        Location = location;
        FacingOrientation = facingOrientation;
        HandOrientation = handOrientation;
        Normal = normal;
    }

    public XYZ Location { get; set; }
    public XYZ FacingOrientation { get; set; }
    public XYZ HandOrientation { get; set; }
    public XYZ Normal { get; set; }
}
