/*
 * Copies managed strings into native ANSI or UTF-16 memory whose lifetime is bound to an owner.
 * Each node allocates in its constructor with Marshal.StringToHGlobalAnsi or StringToHGlobalUni
 * and writes the pointer into the caller's variable. It frees that memory on Dispose or in its
 * finalizer. marshal_context keeps the ANSI nodes it creates in a list and disposes them all with
 * itself, so a pointer from marshal_as is only valid until the context is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public static bool _Needs_Context = true;

        public context_node_base()
        {
        }
    }

    internal class context_node_ansi : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        /// <summary>
        /// Holds an ANSI copy of the string, freed with the node.
        /// </summary>
        public unsafe context_node_ansi(sbyte** _to_object, string _from_object)
        {
            // For a null string the marshaller returns a zero pointer, which is what the caller
            // receives.
            _ptr = (sbyte*)Marshal.StringToHGlobalAnsi(_from_object);
            *_to_object = _ptr;
        }

        private void DestroyNode()
        {
            FreeNode();
        }

        private unsafe void FreeNode()
        {
            NativeMethods.DeleteArray(_ptr);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DestroyNode();
            }
            else
            {
                FreeNode();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the copy when the node was never disposed; Dispose suppresses this, so the memory
        /// is not freed twice.
        /// </summary>
        ~context_node_ansi()
        {
            Dispose(false);
        }
    }

    internal partial class context_node_wide : context_node_base, IDisposable
    {
        private nint _ip;

        public unsafe context_node_wide(char** _to_object, string _from_object)
        {
            nint ip = Marshal.StringToHGlobalUni(_from_object);
            _ip = ip;
            *_to_object = (char*)_ip;
        }

        private void DestroyNode()
        {
            FreeNode();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DestroyNode();
            }
            else
            {
                FreeNode();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~context_node_wide()
        {
            Dispose(false);
        }
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void DestroyContext()
        {
            // Disposes the nodes in the order they were created; entries that are not IDisposable
            // are skipped.
            foreach (object node in _clean_up_list)
            {
                IDisposable disposable = node as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DestroyContext();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An ANSI copy of the string that lives as long as the context.
        /// </summary>
        public unsafe sbyte* marshal_as(string _from_object)
        {
            // The node's constructor writes the pointer into result through its address before it
            // is returned.
            sbyte* result = null;
            _clean_up_list.AddLast(new context_node_ansi(&result, _from_object));
            return result;
        }

        public class internal_marker
        {
            public internal_marker()
            {
            }
        }
    }
}
