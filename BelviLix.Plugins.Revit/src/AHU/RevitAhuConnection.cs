/*
 * Extends AhuConnection with a handle and WPF 3D position, direction and normal. Every constructor
 * and deserialization reset these to an empty handle, the origin, +X and +Z. Only Handle is a
 * DataMember, so after deserialization the geometry properties hold those defaults.
 */
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Revit.AHU
{
    [DataContract]
    public class RevitAhuConnection : AhuConnection
    {
        public RevitAhuConnection()
        {
            InitializeProperties();
        }
        public RevitAhuConnection(string id)
             : base(id)
        {
            InitializeProperties();

        }

        /// <summary>
        /// posMp, dirMp and norMp go only to the base constructor. The properties declared here are
        /// then reset by InitializeProperties.
        /// </summary>
        public RevitAhuConnection(string id, string systemType, double dim1, double dim2, Point3D posMp,
                                   Vector3D dirMp, Vector3D norMp, string connectionType)
            : base(id, systemType, string.Empty, dim1, dim2, posMp, dirMp, norMp, connectionType)
        {
            InitializeProperties();
        }

        [DataMember]
        public string Handle { get; set; }
        public Point3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D Normal { get; set; }

        #region De-Serialization

        [OnDeserializing]
        void OnDeserializingMethod(StreamingContext context)
        {
            InitializeProperties();
        }

        private void InitializeProperties()
        {
            Handle = string.Empty;
            Position = new Point3D(0, 0, 0);
            Direction = new Vector3D(1, 0, 0);
            Normal = new Vector3D(0, 0, 1);
        }
        #endregion
    }
}
