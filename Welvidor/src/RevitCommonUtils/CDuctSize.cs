namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Sets the duct connection size of a product (mm).
    /// </summary>
    public static class CDuctSize
    {
        /// <summary>
        /// A rectangular size: width by height.
        /// </summary>
        public static unsafe void setSize(CQpdDuctSize* ductSize, short width, short height)
        {
            ductSize->width = width;
            ductSize->height = height;
            ductSize->diameter = 0;
        }

        /// <summary>
        /// A round size: the diameter.
        /// </summary>
        public static unsafe void setRoundDiameter(CQpdDuctSize* ductSize, short diameter)
        {
            ductSize->diameter = diameter;
            ductSize->width = 0;
            ductSize->height = 0;
        }
    }
}
