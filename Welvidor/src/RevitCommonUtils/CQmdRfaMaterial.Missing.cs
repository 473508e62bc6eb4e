using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CQmdRfaMaterial
    {
        /// <summary>
        /// The Revit side of the model's material qmdMaterial (which stays the model's): its id, name, AutoCAD
        /// colour number and its colour in the 255-colour palette (m_eightBitQmdColor*), true colour,
        /// transparency and shininess (initByValues), the material names (m_rfaMaterialName255Colors /
        /// m_rfaMaterialNameTrueColors) and the model it belongs to (modelName, isInSubModel).
        /// </summary>
        public unsafe CQmdRfaMaterial(CQmrMaterial* qmdMaterial, string modelName, bool isInSubModel)
        {
            m_qmdMaterial = qmdMaterial;
            m_modelName = modelName;
            m_isInSubModel = isInSubModel;
            initByValues(qmdMaterial->id, qmdMaterial->red, qmdMaterial->green, qmdMaterial->blue, qmdMaterial->transparency, qmdMaterial->shininess);
            m_qmdMaterialName = new string(qmdMaterial->name);
            m_qmdAcadColorNo = qmdMaterial->acadColorNo;
            int[] rgb = aciColor(m_qmdAcadColorNo);
            m_eightBitQmdColorRed = rgb[0];
            m_eightBitQmdColorGreen = rgb[1];
            m_eightBitQmdColorBlue = rgb[2];
            m_rfaMaterialName255Colors = "MC_ACI" + m_qmdAcadColorNo + "_" + m_fiveStepQmdTransparency + "_" + m_rfaQmdShininess;
        }

        /// <summary>
        /// The colour of an AutoCAD colour number: 1 to 9 the named colours, 10 to 249 24 hues in steps of 15
        /// degrees, each in five brightnesses (255, 165, 127, 76, 38), full (even) or half (odd) saturated, 250 to
        /// 255 greys. Black for other numbers.
        /// </summary>
        private static int[] aciColor(int aci)
        {
            int[][] named = { new[] { 0, 0, 0 }, new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 }, new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 } };
            if (aci >= 0 && aci < 10)
            {
                return named[aci];
            }
            if (aci >= 250 && aci <= 255)
            {
                int grey = new[] { 51, 80, 105, 130, 190, 255 }[aci - 250];
                return new[] { grey, grey, grey };
            }
            if (aci < 10 || aci > 255)
            {
                return named[0];
            }
            double hue = (aci / 10 - 1) * 15.0 / 60.0;
            double value = new[] { 255, 165, 127, 76, 38 }[(aci % 10) / 2];
            double saturation = aci % 2 == 1 ? 0.5 : 1.0;
            int sector = (int)hue % 6;
            double f = hue - Math.Floor(hue);
            double p = value * (1 - saturation), q = value * (1 - saturation * f), t = value * (1 - saturation * (1 - f));
            double[][] rgb = { new[] { value, t, p }, new[] { q, value, p }, new[] { p, value, t }, new[] { p, q, value }, new[] { t, p, value }, new[] { value, p, q } };
            return rgb[sector].Select(c => (int)Math.Floor(c)).ToArray();
        }

        /// <summary>
        /// Makes the Revit material of this model material in the document (or takes the one of the same colour,
        /// transparency and shininess made before, CQmdRfaMaterial.findMaterial), its appearance a copy of the
        /// "Generic" appearance asset when the document has one (colour, transparency, glossiness by
        /// setVisualAssetProperty), and its mapping parameter set to it (addMappingParamter). Needs an open
        /// transaction.
        /// </summary>
        internal bool createInDocument(Document document)
        {
            Material material = findMaterial(document, usedColorRedForRvtMaterial, usedColorGreenForRvtMaterial, usedColorBlueForRvtMaterial, m_fiveStepQmdTransparency, m_rfaQmdShininess, "MC_");
            if (material == null)
            {
                material = (Material)document.GetElement(Material.Create(document, usedMaterialNameForRvtMaterial));
                Color color = new Color((byte)usedColorRedForRvtMaterial, (byte)usedColorGreenForRvtMaterial, (byte)usedColorBlueForRvtMaterial);
                material.Color = color;
                material.Transparency = m_fiveStepQmdTransparency;
                material.Shininess = m_rfaQmdShininess;
                AppearanceAssetElement generic = AppearanceAssetElement.GetAppearanceAssetElementByName(document, "Generic");
                if (generic != null)
                {
                    material.AppearanceAssetId = generic.Duplicate(material.Name).Id;
                    setVisualAssetProperty(material, "generic_diffuse", color);
                    setVisualAssetProperty(material, "generic_transparency", m_fiveStepQmdTransparency / 100.0);
                    setVisualAssetProperty(material, "generic_glossiness", m_rfaGlossiness / 100.0);
                }
            }
            m_rfaMaterialId = material.Id;
            m_rfaMaterialUniqueId = material.UniqueId;
            addMappingParamter(document, m_isInSubModel);
            return true;
        }

        /// <summary>
        /// The value rounded to the nearest multiple of step (transparency 0 to 100 in steps of 20: 37 gives 40).
        /// </summary>
        private static int stepedValue(int value, int step)
        {
            return (int)Math.Round((double)value / step, MidpointRounding.AwayFromZero) * step;
        }

        private void releaseManaged()
        {
            m_rfaMaterialId = null;
        }

        /// <summary>
        /// The model's material stays the model's; only the pointer is dropped.
        /// </summary>
        private unsafe void releaseNative()
        {
            m_qmdMaterial = null;
        }
    }
}
