using System;

namespace Welvidor.RevitCommonUtils
{
    public partial class CQmdRfaMaterial
    {
        /// <summary>
        /// Phase B: the Revit side of the model's material qmdMaterial (which stays the model's): its id,
        /// name, AutoCAD colour number and 255-colour approximation (m_eightBitQmdColor*), true colour,
        /// transparency and shininess (initByValues), the material names (m_rfaMaterialName255Colors /
        /// m_rfaMaterialNameTrueColors) and the model it belongs to (modelName, isInSubModel).
        /// </summary>
        public unsafe CQmdRfaMaterial(CQmrMaterial* qmdMaterial, string modelName, bool isInSubModel)
        {
            throw new NotImplementedException("phase B: the Revit side of a model material");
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
            releaseNative();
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
