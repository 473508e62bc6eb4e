/*
 * Holds one connector's description as independent plain properties. These are its spherical
 * location and direction, type id and code, three sizes, and Cartesian origin, direction and
 * normal. No property converts or updates another, so the spherical values and the vectors stay
 * consistent only if whoever fills the object sets both.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CMagiConnector
    {
        /// <summary>
        /// The short type id, separate from the int type code below.
        /// </summary>
        private short m_conTypeID;
        private double m_concLocR;
        private double m_concLocTheta;
        private double m_concLocPhi;
        private double m_concDirTheta;
        private double m_concDirPhi;
        /// <summary>
        /// The three vectors stay null until set. Changing ConLocR, ConcLocTheta or ConcLocPhi does
        /// not move Origin.
        /// </summary>
        private XYZ m_origin;
        private XYZ m_direction;
        private XYZ m_normal;
        private int m_concTypeCode;
        /// <summary>
        /// Dim1 to Dim3 are stored without any unit conversion.
        /// </summary>
        private double m_dim1;
        private double m_dim2;
        private double m_dim3;
        
        public short ConTypeID
        {
            get { return m_conTypeID; }
            set { m_conTypeID = value; }
        }

        public double ConLocR
        {
            get { return m_concLocR; }
            set { m_concLocR = value; }
        }
        
        public double ConcLocTheta
        {
            get { return m_concLocTheta; }
            set { m_concLocTheta = value; }
        }
        
        public double ConcLocPhi
        {
            get { return m_concLocPhi; }
            set { m_concLocPhi = value; }
        }
        
        public double ConcDirTheta
        {
            get { return m_concDirTheta; }
            set { m_concDirTheta = value; }
        }
        
        public double ConcDirPhi
        {
            get { return m_concDirPhi; }
            set { m_concDirPhi = value; }
        }
        
        public XYZ Origin
        {
            get { return m_origin; }
            set { m_origin = value; }
        }
        
        public XYZ Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }
        
        public XYZ Normal
        {
            get { return m_normal; }
            set { m_normal = value; }
        }
        
        public int ConcTypeCode
        {
            get { return m_concTypeCode; }
            set { m_concTypeCode = value; }
        }
        
        public double Dim1
        {
            get { return m_dim1; }
            set { m_dim1 = value; }
        }
        
        public double Dim2
        {
            get { return m_dim2; }
            set { m_dim2 = value; }
        }
        
        public double Dim3
        {
            get { return m_dim3; }
            set { m_dim3 = value; }
        }
    }
}
