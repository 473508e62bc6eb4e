/*
 * A duct connection of an air handling unit. It exposes its id, diameter, width and height through
 * an explicit IBelviLixConnectionStub implementation, plus ShapeID, which is 0 for circular
 * connections and 1 otherwise. Its known-types list holds only this type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using BelviLix.Plugins.Models.AHU;
using Newtonsoft.Json;


namespace BelviLix.Plugins.Revit.AHU
{
    [DataContract]
    [KnownType("GetKnownTypes")]

    public class BelviLixAhuConnection : RevitAhuConnection, IBelviLixConnectionStub
    {
        public BelviLixAhuConnection()
        {
        }
        public BelviLixAhuConnection(string id, string system_type, double dim1, double dim2, Point3D pos_mp,
                               Vector3D dir_mp, Vector3D nor_mp, string connection_type)
            : base(id, system_type, dim1, dim2, pos_mp, dir_mp, nor_mp, connection_type)
        {
        }
        public int ShapeID
        {
            get
            {
                return this.IsCircular() ? 0 : 1;
            }
        }

        public static new List<Type> GetKnownTypes()
        {
            var known_types = new List<Type>();
            known_types.Add(typeof(BelviLixAhuConnection));
            return known_types;
        }
        #region IBelviLixConnectionStub implementation
        /// <summary>
        /// These explicit members are reachable only through the interface, and each one forwards
        /// to the inherited value.
        /// </summary>
        short IBelviLixConnectionStub.Id => base.Id;
        double IBelviLixConnectionStub.Diameter => base.Diameter;

        double IBelviLixConnectionStub.Width => base.Width;

        double IBelviLixConnectionStub.Height => base.Height;
        #endregion
    }
}
