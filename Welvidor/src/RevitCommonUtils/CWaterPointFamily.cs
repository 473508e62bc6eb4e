/*
 * Water point family type holding a pipe size, a flag for using qmd connectors, and three settable
 * doubles for the symbol gap and 2D offsets. setQmdConnectorUseAsDefault sets isConnectorsByQmd to
 * true and does not call the base.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CWaterPointFamily : CProductFamily
    {
        /// <summary>
        /// Starts false as the bool default. Only the setter or setQmdConnectorUseAsDefault change
        /// it, and the override never sets it back to false.
        /// </summary>
        private bool m_isConnectorsByQmd;
        private double m_symbolGapInMMat1To50;
        private double m_dx2DinMMat1to50;
        private double m_dy2DinMMat1to50;
        protected double m_pipeSize;
        protected int m_qmdConnectorIdStart;
        protected int m_qmdConnectorIdEnd;

        public double pipeSize
        {
            get { return this.m_pipeSize; }
        }

        public bool isConnectorsByQmd
        {
            get { return this.m_isConnectorsByQmd; }
            set { this.m_isConnectorsByQmd = value; }
        }

        public double symbolGapInMMat1To50
        {
            get { return this.m_symbolGapInMMat1To50; }
            set { this.m_symbolGapInMMat1To50 = value; }
        }


        public double dx2DinMMat1to50
        {
            get { return this.m_dx2DinMMat1to50; }
            set { this.m_dx2DinMMat1to50 = value; }
        }


        public double dy2DinMMat1to50
        {
            get { return this.m_dy2DinMMat1to50; }
            set { this.m_dy2DinMMat1to50 = value; }
        }

        public override void setQmdConnectorUseAsDefault()
        {
            this.isConnectorsByQmd = true;
        }
    }
}
