/*
 * Holds nine text attributes, a list of connection records and a raw pointer to a native model
 * object, each exposed through a property. Both disposal routes end in dispose(), which frees the
 * native object: Dispose() goes through Dispose(true) and finalize(), while the finalizer calls
 * Dispose(false) and reaches dispose() directly. Dispose() then suppresses finalization, so on the
 * normal path the native release runs once per object.
 */
#region NameSpaces

using System;
// Revit
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
// Belvilix
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Unit;

using static NativeMethods;

#endregion

namespace Welvidor.RevitCommonUtils
{
    public partial class CAHUData : IDisposable
    {
        protected string m_appName;
        protected string m_blockId;
        protected string m_qpdClass;
        protected string m_productId;
        protected string m_productCode;
        protected string m_description;
        protected string m_unitSize;
        protected string m_soundSurrounding;
        protected string m_hexType;
        /// <summary>
        /// Native pointer owned by this object; dispose() destroys it and sets it to null, so it
        /// reads as null after disposal.
        /// </summary>
        protected unsafe CGmModel* m_gmModel;
        protected System.Collections.Generic.List<CAHUConnectionData> m_ductConnections;

        /// <summary>
        /// Every string starts empty rather than null and the connection list starts empty, so
        /// readers can use them without null checks until a setter assigns null.
        /// </summary>
        public unsafe CAHUData()
        {
            m_appName = "";
            m_blockId = "";
            m_qpdClass = "";
            m_productId = "";
            m_productCode = "";
            m_description = "";
            m_unitSize = "";
            m_soundSurrounding = "";
            m_hexType = "";
            m_gmModel = null;
            m_ductConnections = new System.Collections.Generic.List<CAHUConnectionData>();
        }

        /// <summary>
        /// Runs only when Dispose() was never called, since Dispose() suppresses finalization; it
        /// still frees the native model.
        /// </summary>
        ~CAHUData()
        {
            Dispose(false);
        }

        private void finalize()
        {
            dispose();
        }

        /// <summary>
        /// Safe to call more than once, since the pointer is cleared afterwards.
        /// </summary>
        private unsafe void dispose()
        {
            if (m_gmModel != null)
            {
                MTGM_destroy(m_gmModel);
                m_gmModel = null;
            }
        }

        /// <summary>
        /// Hands out the raw pointer without giving up ownership; it becomes null once this object
        /// is disposed, so a copy taken earlier must not be used or destroyed afterwards.
        /// </summary>
        unsafe public CGmModel* gmModel
        {
            get { return m_gmModel; }
        }

        #region Properties

        public String appName
        {
            set { m_appName = value; }
            get { return m_appName; }
        }

        public String blockId
        {
            set { m_blockId = value; }
            get { return m_blockId; }
        }

        public String qpdClass
        {
            set { m_qpdClass = value; }
            get { return m_qpdClass; }
        }

        public String productId
        {
            set { m_productId = value; }
            get { return m_productId; }
        }

        public String productCode
        {
            set { m_productCode = value; }
            get { return m_productCode; }
        }

        public String description
        {
            set { m_description = value; }
            get { return m_description; }
        }

        public String unitSize
        {
            set { m_unitSize = value; }
            get { return m_unitSize; }
        }

        public String soundSurrounding
        {
            set { m_soundSurrounding = value; }
            get { return m_soundSurrounding; }
        }

        public String hexType
        {
            set { m_hexType = value; }
            get { return m_hexType; }
        }

        /// <summary>
        /// The setter replaces the list reference itself, so a caller can swap in its own list or
        /// null.
        /// </summary>
        public System.Collections.Generic.List<CAHUConnectionData> ductConnections
        {
            set { m_ductConnections = value; }
            get { return m_ductConnections; }
        }
        #endregion

        #region IDisposable implementation

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                finalize();
            else
                dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
