/*
 * Carries one source material's identity, its true and eight-bit colors, its transparency and the
 * Revit material names derived from them. It links them to a family through a material mapping
 * parameter. Static helpers edit named appearance-asset properties of a material or asset, and
 * find an existing material matching color, transparency and shininess, optionally filtered by a
 * name prefix. initByValues fills the fields from plain values, and addMappingParamter expects
 * m_rfaMaterialId and m_modelName to be set first. Disposal splits managed from native release,
 * since the type holds a native material pointer.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.RevitAPI;        //Extended_Element
using Welvidor.RevitAPI.Element;//ElementIterGeneric
using Welvidor.RevitCommonUtils;
using System.Runtime.InteropServices;
using System.Drawing;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.Creation.Application;

namespace Welvidor.RevitCommonUtils
{
    //send Revit material content to revit material class
    public partial class CQmdRfaMaterial : IDisposable
    {
        public bool isQPDOverridingMaterial = false;

        public ElementId rfaMaterialId { get { return m_rfaMaterialId; } }
        public string rfaMaterialUniqueId { get { return m_rfaMaterialUniqueId; } }
        public string rfaMaterialName255Colors { get { return m_rfaMaterialName255Colors; } }
        public string rfaMaterialNameTrueColors { get { return m_rfaMaterialNameTrueColors; } }
        public string rfaMappingParameterName { get { return m_rfaMappingParameterName; } }
        public int qmdMaterialID { get { return m_qmdMaterialID; } }
        public string qmdMaterialName { get { return m_qmdMaterialName; } }
        public int qmdAcadColorNo { get { return m_qmdAcadColorNo; } }
        /// <summary>
        /// Switches every used* property below between the eight-bit color and name and the true
        /// color and name together, so a caller always reads one consistent set.
        /// </summary>
        public bool useColorApproximation { get; set; } = false;
        public int usedColorRedForRvtMaterial { get { return (useColorApproximation) ? m_eightBitQmdColorRed : m_qmdTrueColorRed; } }
        public int usedColorGreenForRvtMaterial { get { return (useColorApproximation) ? m_eightBitQmdColorGreen : m_qmdTrueColorGreen; } }
        public int usedColorBlueForRvtMaterial { get { return (useColorApproximation) ? m_eightBitQmdColorBlue : m_qmdTrueColorBlue; } }
        public string usedMaterialNameForRvtMaterial { get { return (useColorApproximation) ? m_rfaMaterialName255Colors : m_rfaMaterialNameTrueColors; } }

        /// <summary>
        /// Start of each mapping parameter name. addMappingParamter appends the material id and
        /// model name, e.g. id 7 in model "Base" gives "MC Material7 Base".
        /// </summary>
        public static string mappingParameterPreFix { get { return "MC Material"; } }

        private bool m_isInSubModel;
        /// <summary>
        /// Part of every mapping parameter name, so different model names give different
        /// parameters.
        /// </summary>
        private string m_modelName;


        private unsafe CQmrMaterial* m_qmdMaterial;
        private ElementId m_rfaMaterialId;
        private string m_rfaMaterialUniqueId;
        private string m_rfaMaterialName255Colors;
        private string m_rfaMaterialNameTrueColors;
        private string m_rfaMappingParameterName;


        private int m_qmdMaterialID;
        private string m_qmdMaterialName;
        private int m_qmdAcadColorNo;
        private int m_qmdTrueColorRed;
        private int m_qmdTrueColorGreen;
        private int m_qmdTrueColorBlue;
        /// <summary>
        /// Eight-bit approximation of the true color, read when useColorApproximation is set.
        /// </summary>
        private int m_eightBitQmdColorRed;
        private int m_eightBitQmdColorGreen;
        private int m_eightBitQmdColorBlue;
        /// <summary>
        /// Transparency stepped by stepedValue with a step of 20; this value goes into the
        /// true-color material name.
        /// </summary>
        private short m_fiveStepQmdTransparency;
        private short m_rfaQmdShininess;
        private short m_rfaGlossiness;

        /// <summary>
        /// Opens an AppearanceAssetEditScope on the material's appearance asset and sets the named
        /// color property when it exists and is editable. A material without an appearance asset,
        /// or a missing or read-only property, leaves things unchanged, yet the result is always
        /// true.
        /// </summary>
        public static bool setVisualAssetProperty(Material material, String propertyName, Autodesk.Revit.DB.Color propertyValue)
        {
            ElementId materialAssetId = null;
            materialAssetId = material.AppearanceAssetId;
            Element element = material.Document.GetElement(materialAssetId);
            AppearanceAssetElement appearanceAsset = element as AppearanceAssetElement;
            AppearanceAssetEditScope assetEditScope = null;
            Asset materialAsset = null;
            AssetPropertyDoubleArray4d property4d = null;
            if (appearanceAsset != null)
            {
                assetEditScope = new AppearanceAssetEditScope(appearanceAsset.Document);
                materialAsset = assetEditScope.Start(appearanceAsset.Id);
                property4d = null;
                if (materialAsset != null)
                {
                    property4d = materialAsset.FindByName(propertyName) as AssetPropertyDoubleArray4d;
                }
                if (property4d != null && property4d.IsEditable())
                {
                    property4d.SetValueAsColor(propertyValue);
                }
                // The scope is committed even when nothing was set, so the scope started above
                // never stays open.
                assetEditScope.Commit(false);
            }
            return true;
        }
        /// <summary>
        /// Same flow as the color overload, for a scalar double property.
        /// </summary>
        public static bool setVisualAssetProperty(Material material, String propertyName, double propertyValue)
        {
            ElementId materialAssetId = null;
            materialAssetId = material.AppearanceAssetId;
            Element element = material.Document.GetElement(materialAssetId);
            AppearanceAssetElement appearanceAsset = element as AppearanceAssetElement;
            AppearanceAssetEditScope assetEditScope = null;
            Asset materialAsset = null;
            AssetPropertyDouble propertyDouble = null;
            if (appearanceAsset != null)
            {
                assetEditScope = new AppearanceAssetEditScope(appearanceAsset.Document);
                materialAsset = assetEditScope.Start(appearanceAsset.Id);
                propertyDouble = null;
                if (materialAsset != null)
                {
                    propertyDouble = materialAsset.FindByName(propertyName) as AssetPropertyDouble;
                }
                if (propertyDouble != null && propertyDouble.IsEditable())
                {
                    propertyDouble.Value = propertyValue;
                }
                assetEditScope.Commit(false);
            }
            return true;
        }
        /// <summary>
        /// Edits the given Asset directly without an edit scope, so the caller owns any scope and
        /// its commit. The property kind follows the value's runtime type: a double sets an
        /// AssetPropertyDouble and a Revit Color sets an AssetPropertyDoubleArray4d. Any other
        /// type, such as a boxed int 5, changes nothing, and neither does a missing or read-only
        /// property. Only a null asset gives false.
        /// </summary>
        public static bool setVisualAssetProperty(Asset asset, String propertyName, object propertyValue)
        {
            AssetPropertyDouble propertyDouble = null;
            AssetPropertyDoubleArray4d property4d = null;

            if (asset == null)
            {
                return false;
            }
            else
            {
                if (propertyValue is double)
                {
                    propertyDouble = null;
                    if (asset != null)
                    {
                        propertyDouble = asset.FindByName(propertyName) as AssetPropertyDouble;
                    }
                    if (propertyDouble != null && propertyDouble.IsEditable())
                    {
                        propertyDouble.Value = (double)propertyValue;
                    }
                }
                else if (propertyValue is Autodesk.Revit.DB.Color)
                {
                    property4d = null;
                    if (asset != null)
                    {
                        property4d = asset.FindByName(propertyName) as AssetPropertyDoubleArray4d;
                    }
                    if (property4d != null && property4d.IsEditable())
                    {
                        property4d.SetValueAsColor((Autodesk.Revit.DB.Color)propertyValue);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the first material in iteration order that passes the optional name prefix
        /// filter and iSPropertyMatched, or null if none does. The prefix test is ordinal and
        /// case-sensitive, and a null or empty prefix checks every material.
        /// </summary>
        public static Material findMaterial(Document document, int rgbRed, int rgbGreen, int rgbBlue, int transparency, int shininess, string prefixNameKey)
        {

            Material material = null;
            List<Material> materials = ElementIterGeneric.Elements<Material>(document);
            foreach (Material eachMaterial in materials)
            {
                if (String.IsNullOrEmpty(prefixNameKey) == false)
                {
                    if (!eachMaterial.Name.StartsWith(prefixNameKey, StringComparison.Ordinal))
                    {
                        continue;
                    }
                }
                if (iSPropertyMatched(eachMaterial, rgbRed, rgbGreen, rgbBlue, transparency, shininess))
                {
                    return (eachMaterial);
                }
            }
            return (null);
        }
        public static bool iSPropertyMatched(Material material, int rgbRed, int rgbGreen, int rgbBlue, int transparency, int shininess)
        {
            // Colors and transparency must match exactly, while shininess may differ by one: in
            // integers, a difference under 2 lets 49 to 51 match 50, but not 52.
            bool isMatched = (material.Color.Red == rgbRed) &&
                             (material.Color.Green == rgbGreen) &&
                             (material.Color.Blue == rgbBlue) &&
                             (material.Transparency == transparency) &&
                             (Math.Abs(material.Shininess - shininess) < 2);
            return (isMatched);
        }
        private bool initByValues
           (int materialId, int rgbRed, int rgbGreen, int rgbBlue, int transparency, int shininess)
        {
            m_qmdMaterialID = materialId;
            // A fresh GUID on each call, so two materials built from the same values still get
            // distinct names.
            m_qmdMaterialName = System.Guid.NewGuid().ToString(); ;
            m_qmdTrueColorRed = rgbRed;
            m_qmdTrueColorGreen = rgbGreen;
            m_qmdTrueColorBlue = rgbBlue;
            m_fiveStepQmdTransparency = (short)stepedValue(transparency, 20);
            // Shininess is fixed at 50 whatever is passed; the input only decides whether
            // glossiness is 0 or 50.
            m_rfaQmdShininess = 50;
            m_rfaGlossiness = (short)((shininess == 0) ? 0 : 50);
            // The name encodes color, stepped transparency and shininess. RGB 255,128,0 with a
            // stepped transparency of 40 gives "MC_255_128_0_40_50", so equal values give equal
            // names.
            m_rfaMaterialNameTrueColors =
                    "MC_" + m_qmdTrueColorRed + "_" +
                           m_qmdTrueColorGreen + "_" +
                           m_qmdTrueColorBlue + "_" +
                           m_fiveStepQmdTransparency + "_" +
                           m_rfaQmdShininess;
            GC.KeepAlive(this);
            return (true);
        }
        /// <summary>
        /// Gets or adds a Material-type family parameter in PG_MATERIALS, named from the prefix,
        /// material id and model name. It records the parameter's name and sets its value to
        /// m_rfaMaterialId, so that id must already refer to the Revit material.
        /// </summary>
        private FamilyParameter addMappingParamter(Document documentIn, bool isSubModel)
        {
            FamilyParameter materialParameter = null;
            String materialParameterName = null;
            materialParameter = null;
            int iidSrc = m_qmdMaterialID;
            materialParameterName = (mappingParameterPreFix + iidSrc + " " +
                                     m_modelName);
            materialParameter = documentIn.FamilyManager.get_Parameter(materialParameterName);
            if (materialParameter == null)
            {
                materialParameter = ForgeCalls.FamilyManager_AddParameter(documentIn.FamilyManager,
                                                            materialParameterName,
                                                            FBuiltInParameterGroup.GetId("PG_MATERIALS"),
                                                            FParameterType.GetId("Material"),
                                                            isSubModel);
            }
            m_rfaMappingParameterName = materialParameter.Definition.Name;
            documentIn.FamilyManager.Set(materialParameter, m_rfaMaterialId);
            GC.KeepAlive(this);
            return (materialParameter);
        }
        /// <summary>
        /// An explicit Dispose releases managed and native state; the finalizer path releases only
        /// native state.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                releaseManaged();
                releaseNative();
            }
            else
            {
                releaseNative();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // After the explicit release, this stops the runtime from also running a finalizer on
            // this object.
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
}
