/*
 * Numbers eight shapes, each in four variants kept in the same order, so every shape takes a block
 * of four consecutive values starting at 1.
 */
namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The shape of a product's static geometry and where its hollow core lies along the
    /// extrusion (see QMDCylinder.Cylinder); 0 is none.
    /// </summary>
    public enum ProductGeometryType
    {
        /// <summary>
        /// A value decodes as shape block (value-1)/4 and variant (value-1)%4, in the order
        /// DepthUp, HeightDown, HeightUp, DepthDown; ConeHeightUp is 15, so block 3, variant 2.
        /// </summary>
        CylinderDepthUp = 1,
        CylinderHeightDown = 2,
        CylinderHeightUp = 3,
        CylinderDepthDown = 4,
        SphereDepthUp = 5,
        SphereHeightDown = 6,
        SphereHeightUp = 7,
        SphereDepthDown = 8,
        BallDepthUp = 9,
        BallHeightDown = 10,
        BallHeightUp = 11,
        BallDepthDown = 12,
        ConeDepthUp = 13,
        ConeHeightDown = 14,
        ConeHeightUp = 15,
        ConeDepthDown = 16,
        PyramidDepthUp = 17,
        PyramidHeightDown = 18,
        PyramidHeightUp = 19,
        PyramidDepthDown = 20,
        /// <summary>
        /// The three hexagon shapes follow in turn as blocks 5 to 7, so HexagonFlatDepthUp is 29.
        /// </summary>
        HexagonDepthUp = 21,
        HexagonHeightDown = 22,
        HexagonHeightUp = 23,
        HexagonDepthDown = 24,
        HexagonAngledDepthUp = 25,
        HexagonAngledHeightDown = 26,
        HexagonAngledHeightUp = 27,
        HexagonAngledDepthDown = 28,
        HexagonFlatDepthUp = 29,
        HexagonFlatHeightDown = 30,
        HexagonFlatHeightUp = 31,
        HexagonFlatDepthDown = 32,
    }
}
