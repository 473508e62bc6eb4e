/*
 * Builds the connection ports of a Q-model by passing its text and parameters to native code,
 * walking each connector list of the returned model, and freeing the native model afterwards. The
 * filter methods then pick ports by the connection type derived from each port's ID.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Media3D;
using Welvidor.RevitCommonUtils;

namespace BelviLix.Plugins.QPD
{
    /// <summary>A connection point of a product's Q-model: place (mm), outward direction, a normal to it, diameter (mm).</summary>
    public class ConnectionPort
    {
        public short ID { get; set; }
        public Point3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D Normal { get; set; }
        public double Diameter { get; set; }
    }

    /// <summary>Reads the connection points of a product's Q-model (its QMD text) evaluated with the product's parameters.</summary>
    public class QmodelService
    {
        /// <summary>
        /// Filled only in the constructor. GetConnectionPorts hands out this same list, so changes
        /// a caller makes to it show up in the filtered results.
        /// </summary>
        private readonly List<ConnectionPort> ports = new List<ConnectionPort>();

        public unsafe QmodelService(MemoryStream modelStream, string modelParameters)
        {
            // The stream's bytes are decoded as UTF-8. A null model leaves the list empty.
            CQmodel* model = NativeMethods.createQmodel(Encoding.UTF8.GetString(modelStream.ToArray()), 0, modelParameters);
            if (model == null)
                return;
            try
            {
                for (int i = 0; i < model->rfaCount; i++)
                {
                    // Each rfa entry holds a singly linked list of connectors that ends at null.
                    for (CQmrConnectionPoint* point = model->rfa[i].connectors; point != null; point = point->nextConnectionPoint)
                    {
                        var direction = new Vector3D(point->dx, point->dy, point->dz);
                        // The cross product with the Z axis gives a horizontal normal. For
                        // direction (1,0,0) the normal is (0,-1,0).
                        Vector3D normal = Vector3D.CrossProduct(direction, new Vector3D(0, 0, 1));
                        // A vertical or zero direction gives a zero cross product, so the X axis
                        // is used instead.
                        if (normal.Length < 1e-9)
                            normal = new Vector3D(1, 0, 0);
                        // Only the normal is scaled to unit length. Direction is stored as read.
                        normal.Normalize();
                        ports.Add(new ConnectionPort
                        {
                            ID = point->id,
                            Position = new Point3D(point->x, point->y, point->z),
                            Direction = direction,
                            Normal = normal,
                            Diameter = point->diameter,
                        });
                    }
                }
            }
            finally
            {
                // Runs even if building a port throws, so the native model is always released.
                NativeMethods.destroyQmodel(model);
            }
        }

        public List<ConnectionPort> GetConnectionPorts()
        {
            return ports;
        }

        public List<ConnectionPort> GetConnectionPortsDomesticColdWater()
        {
            return ports.FindAll(p => CGmModelBuilder.connectionPointIdToType(p.ID) == connectionPointType.waterCold);
        }

        public List<ConnectionPort> GetConnectionPortsSewer()
        {
            return ports.FindAll(p => CGmModelBuilder.connectionPointIdToType(p.ID) == connectionPointType.sewer);
        }
    }
}
