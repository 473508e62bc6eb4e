/*
 * Defines the XmlSerializer object model for two XML shapes. The first is a project whose blocks
 * hold text, mtext, lights, devices and hoods. The second is a family-creation request giving a
 * class name, product id, QPD and DDQ file names, a template folder and model parameters. Every
 * scalar is kept as a string, so numbers, flags and coordinates must be parsed by whoever reads
 * them. Lights, devices and hoods extend XmlGeneralProps for shared placement and identity fields.
 * XmlHood can also build a name from its dimensions, and LevelComparer orders Revit levels by
 * elevation.
 */
using Autodesk.Revit;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows.Forms;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Welvidor.RevitCommonUtils;

namespace Welvidor.Braritec
{
    /// <summary>
    /// Multi-line text: the element body is the text and the layout values are attributes.
    /// </summary>
    public class XmlMtext
    {
        /// <summary>
        /// The element's inner text maps here, so &lt;mtext width="10"&gt;Hi&lt;/mtext&gt; gives
        /// mtext "Hi" and Width "10".
        /// </summary>
        [XmlText]
        public string mtext { get; set; }

        [XmlAttribute("flowdirection")]
        public string Flowdirection { get; set; }

        [XmlAttribute("attachment")]
        public string Attachment { get; set; }

        [XmlAttribute("width")]
        public string Width { get; set; }

        [XmlAttribute("rotation")]
        public string Rotation { get; set; }


        [XmlAttribute("textheight")]
        public string Textheight { get; set; }

        [XmlAttribute("normal")]
        public string Normal { get; set; }

        [XmlAttribute("direction")]
        public string Direction { get; set; }

        [XmlAttribute("position")]
        public string Position { get; set; }
    }

    /// <summary>
    /// Single-line text, read the same way: body as text, placement and alignment as attributes.
    /// </summary>
    public class XmlText
    {
        [XmlText]
        public string text { get; set; }

        [XmlAttribute("rotation")]
        public string Rotation { get; set; }

        [XmlAttribute("position")]
        public string Position { get; set; }

        [XmlAttribute("height")]
        public string Height { get; set; }

        [XmlAttribute("alignment")]
        public string Alignment { get; set; }

        [XmlAttribute("alignmentpoint")]
        public string Alignmentpoint { get; set; }

    }

    /// <summary>
    /// Normal, direction, position and id are read as attributes, while the class, family, product
    /// and parameter fields are child elements. A value written in the other form is not picked up
    /// and stays null.
    /// </summary>
    [Serializable]
    public class XmlGeneralProps
    {
        [XmlAttribute("normal")]
        public string Normal { get; set; }

        [XmlAttribute("direction")]
        public string Direction { get; set; }

        [XmlAttribute("position")]
        public string Position { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("ddq_class_id")]
        public string DdqClassId { get; set; }

        [XmlElement("ddq_class_name")]
        public string DdqClassName { get; set; }

        [XmlElement("family_id")]
        public string FamilyId { get; set; }

        [XmlElement("product_id")]
        public string ProductId { get; set; }

        [XmlElement("qmdparams")]
        public string QmdParams { get; set; }
    }

    /// <summary>
    /// The type is read from an attribute named exactly IHoodeType, while both ids are child
    /// elements.
    /// </summary>
    public class XmlLight : XmlGeneralProps
    {
        [XmlAttribute("IHoodeType")]
        public string IHoodeType { get; set; }

        [XmlElement("ILightID")]
        public string ILightID { get; set; }

        [XmlElement("IInstallationID")]
        public string IInstallationID { get; set; }
    }

    /// <summary>
    /// The type attribute here is matched as IHoodType. XML names are case and spelling sensitive,
    /// so this differs from the IHoodeType read by lights and hoods.
    /// </summary>
    [Serializable]
    [XmlType("device", Namespace = "")]
    public class XmlDevice : XmlGeneralProps
    {
        [XmlAttribute("IHoodType")]
        public string IHoodType { get; set; }

        [XmlElement("size_index")]
        public string SizeIndex { get; set; }

        [XmlElement("installation_mode")]
        public string InstallationMode { get; set; }

        [XmlElement("rotation_angle")]
        public string RotationAngle { get; set; }

        [XmlElement("airflow_ls")]
        public string AirFlowLs { get; set; }

        [XmlElement("collar_length_mm")]
        public string CollarLengthMm { get; set; }

        [XmlElement("info")]
        public string Info { get; set; }

        [XmlElement("IDeviceID")]
        public string IDeviceID { get; set; }

        [XmlElement("IAirFlow_ls")]
        public string IAirFlowLs { get; set; }

        [XmlElement("IAirFlow_m3h")]
        public string IAirFlowM3h { get; set; }
    }

    /// <summary>
    /// All dimensions, visibility flags and heights are attributes; only info is a child element.
    /// </summary>
    public class XmlHood: XmlGeneralProps
    {
        [XmlAttribute("IHoodeType")]
        public string IHoodeType { get; set; }

        [XmlAttribute("WidthEast_mm")]
        public string WidthEastMm { get; set; }

        [XmlAttribute("LengthEast_mm")]
        public string LengthEastMm { get; set; }

        [XmlAttribute("StartingEast_mm")]
        public string StartingEastMm { get; set; }

        [XmlAttribute("VisibleCoverBoardEast")]
        public string VisibleCoverBoardEast { get; set; }

        [XmlAttribute("VisibleEast")]
        public string VisibleEast { get; set; }

        [XmlAttribute("WidthWest_mm")]
        public string WidthWestMm { get; set; }

        [XmlAttribute("StartingWest_mm")]
        public string StartingWestMm { get; set; }

        [XmlAttribute("VisibleCoverBoardWest")]
        public string VisibleCoverBoardWest { get; set; }

        [XmlAttribute("VisibleWest")]
        public string VisibleWest { get; set; }

        [XmlAttribute("WidthSouth_mm")]
        public string WidthSouthMm { get; set; }

        /// <summary>
        /// The attribute string, not the property name, decides the XML mapping.
        /// </summary>
        [XmlAttribute("LengthSouth_mm")]
        public string LengtSouthMm { get; set; }

        [XmlAttribute("StartingSouth_mm")]
        public string StartingSouthMm { get; set; }

        [XmlAttribute("VisibleCoverBoardSouth")]
        public string VisibleCoverBoardSouth { get; set; }

        [XmlAttribute("VisibleSouth")]
        public string VisibleSouth { get; set; }

        [XmlAttribute("WidthNorth_mm")]
        public string WidthNorthMm { get; set; }

        [XmlAttribute("LengthNorth_mm")]
        public string LengtNorthMm { get; set; }

        [XmlAttribute("StartingNorth_mm")]
        public string StartingNorthMm { get; set; }

        [XmlAttribute("VisibleCoverBoardNorth")]
        public string VisibleCoverBoardNorth { get; set; }

        [XmlAttribute("VisibleNorth")]
        public string VisibleNorth { get; set; }

        [XmlAttribute("Indentation")]
        public string Indentation { get; set; }

        [XmlAttribute("VisibleLogo")]
        public string VisibleLogo { get; set; }

        [XmlAttribute("IHoodID")]
        public string IHoodId { get; set; }

        [XmlAttribute("IHeightCoverBoard_mm")]
        public string IHeightCoverBoardMm { get; set; }

        [XmlAttribute("HoodHeightOfBottom_mm")]
        public string HoodHeightOfBottomMm { get; set; }

        [XmlAttribute("HoodHeightOfTop_mm")]
        public string HoodHeightOfTopMm { get; set; }

        [XmlAttribute("HoodIHeight_mm")]
        public string HoodIHeightMm { get; set; }

        [XmlAttribute("HoodWidth_mm")]
        public string HoodWidthMm { get; set; }

        [XmlAttribute("HoodLength_mm")]
        public string HoodLengthMm { get; set; }

        [XmlElement("info")]
        public string Info { get; set; }

        /// <summary>
        /// Joins 29 values. The first four are separated by underscores and the rest run together
        /// with no separator, and a null property adds nothing. ProductId "P1", length "1200",
        /// width "800" and inner height "400" give "P1_1200_800_400_" followed by every east, west,
        /// south and north value, then the indentation, logo, id and height values.
        /// </summary>
        public string GetHoodName()
        {
            string str = string.Format("{0}_{1}_{2}_{3}_{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}{16}{17}{18}{19}{20}{21}{22}{23}{24}{25}{26}{27}{28}", 
                ProductId, HoodLengthMm, HoodWidthMm, HoodIHeightMm, WidthEastMm,
                LengthEastMm, StartingEastMm, VisibleCoverBoardEast, VisibleEast, WidthWestMm, StartingWestMm,
                VisibleCoverBoardWest, VisibleWest, WidthSouthMm, LengtSouthMm, StartingSouthMm,
                VisibleCoverBoardSouth, VisibleSouth, WidthNorthMm, LengtNorthMm, StartingNorthMm,
                VisibleCoverBoardNorth, VisibleNorth, Indentation, VisibleLogo, IHoodId, IHeightCoverBoardMm,
                HoodHeightOfBottomMm, HoodHeightOfTopMm);

            GC.KeepAlive(this);
            return str;
        }
    }


    /// <summary>
    /// Because [XmlElement] is on each list, repeated &lt;text&gt;, &lt;light&gt;, &lt;device&gt;
    /// and &lt;hood&gt; elements are read directly as children of &lt;block&gt;, in any number and
    /// with no wrapper element.
    /// </summary>
    [Serializable]
    public class XmlBlock
    {
        [XmlElement("mtext")]
        public XmlMtext Mtext { get; set; }

        [XmlElement("text")]
        public List<XmlText> Texts { get; set; }

        [XmlElement("light")]
        public List<XmlLight> Lights { get; set; }

        [XmlElement("device")]
        public List<XmlDevice> Devices { get; set; }

        [XmlElement("hood")]
        public List<XmlHood> Hoods { get; set; }
    }

    /// <summary>
    /// Holds one entry for each &lt;block&gt; child of the root.
    /// </summary>
    [Serializable]
    [XmlType("project", Namespace = "")]
    public class XmlProject
    {
        [XmlElement("block")]
        public List<XmlBlock> Block { get; set; }
    }

    [Serializable]
    [XmlType("QPDClass", Namespace = "")]
    public class XmlQPDClass
    {
        [XmlElement("Name")]
        public string Name { get; set; }
    }

    [Serializable]
    [XmlType("QPD", Namespace = "")]
    public class XmlQPD
    {
        [XmlElement("Filename")]
        public string Filename { get; set; }
    }

    [Serializable]
    [XmlType("DDQ", Namespace = "")]
    public class XmlDDQ
    {
        [XmlElement("Filename")]
        public string Filename { get; set; }
    }

    /// <summary>
    /// QPDClass, QPD and DDQ are nested elements, each wrapping a single Name or Filename child,
    /// while the other values are plain child elements.
    /// </summary>
    [Serializable]
    [XmlType("CreateFamily", Namespace = "")]
    public class XmlCreateFamily
    {
        [XmlElement("QPDClass")]
        public XmlQPDClass QPDClass { get; set; }

        [XmlElement("ProductID")]
        public string ProductID { get; set; }

        [XmlElement("QPD")]
        public XmlQPD QPD { get; set; }

        [XmlElement("DDQ")]
        public XmlDDQ DDQ { get; set; }

        [XmlElement("TemplateFolder")]
        public string TemplateFolder { get; set; }

        [XmlElement("QModelParams")]
        public string QModelParams { get; set; }

    }

    /// <summary>
    /// Sort levels
    /// </summary>
    public class LevelComparer : IComparer<Level>
    {
        /// <summary>
        /// Sorts in ascending order of Elevation, and levels at the same elevation compare as 0.
        /// Elevations 3.0 and 0.0 give a positive result, so the 0.0 level comes first after
        /// List.Sort.
        /// </summary>
        public virtual int Compare(Level x, Level y)
        {
            int num = x.Elevation.CompareTo(y.Elevation);

            if (num != 0)
            {
                return num;
            }
            int result = x.Elevation.CompareTo(y.Elevation);

            GC.KeepAlive(this);
            return result;
        }

    }
}
