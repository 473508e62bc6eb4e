/*
 * Names a function for tracing, either from a given string or from a reflection MethodBase turned
 * into "Type.Method", and calls Init on construction and Cleanup on Dispose. Names built from
 * methods are cached per thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Welvidor.RevitCommonUtils.Trace
{
    public partial class MTraceFunc : IDisposable
    {
        private string m_funcName;

        /// <summary>
        /// ThreadStatic gives each thread its own cache, so no locking is needed, but the field
        /// starts null on every thread, hence the lazy creation in GetMethodName.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<MethodBase, string> sm_funcNames;

        public MTraceFunc(MethodBase method)
        {
            m_funcName = GetMethodName(method);
            Init();
        }

        public MTraceFunc(string funcName)
        {
            m_funcName = funcName;
            Init();
        }

        private void DisposeManaged()
        {
            Cleanup();
        }

        private string GetMethodName(MethodBase method)
        {
            // A null method gives an empty name, which is not cached.
            if (method == null)
            {
                return string.Empty;
            }
            if (sm_funcNames == null)
            {
                sm_funcNames = new Dictionary<MethodBase, string>();
            }
            string name = null;
            if (sm_funcNames.TryGetValue(method, out name) && !string.IsNullOrEmpty(name))
            {
                return name;
            }
            string typeName = null;
            // ReflectedType is the type the method was obtained through; a missing type or method
            // name becomes "Unknown", for example a method Run with no type gives "Unknown.Run".
            Type type = method.ReflectedType;
            if (type != null)
            {
                typeName = type.Name;
            }
            string methodName = method.Name;
            StringBuilder builder = new StringBuilder();
            builder.Append(!string.IsNullOrEmpty(typeName) ? typeName : "Unknown");
            builder.Append(".");
            builder.Append(!string.IsNullOrEmpty(methodName) ? methodName : "Unknown");
            name = builder.ToString();
            if (!string.IsNullOrEmpty(name))
            {
                sm_funcNames[method] = name;
            }
            return name;
        }

        /// <summary>
        /// With no finalizer, Cleanup only runs when Dispose is called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
