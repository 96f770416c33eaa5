/*
 * Declares the managed interop view of a COM server: a creatable class whose methods ask the
 * server to connect, report connection state, disconnect and send messages, plus an outgoing
 * interface through which the server reports messages back. Outgoing calls run from
 * DvrDrarerexWrpClass through the IDvrDrarerexWrp vtable. Incoming OnMsg calls arrive on an
 * _IDvrDrarerexWrp_SinkHelper, which forwards the text and IidkId to the delegate it holds. A sink
 * forwards nothing until its delegate field is set.
 */
namespace DvrDrarerexWrpLib {
    /// <summary>
    /// Implements the outgoing interface so the server can call back into managed code. With no
    /// class interface generated, COM callers reach this object only through _IDvrDrarerexWrp. The
    /// internal constructor means only this assembly can create one.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _IDvrDrarerexWrp_SinkHelper : _IDvrDrarerexWrp {
        
        /// <summary>
        /// Target of every incoming OnMsg. It may be a multicast delegate, in which case all
        /// handlers run in order on the calling thread.
        /// </summary>
        public _IDvrDrarerexWrp_OnMsgEventHandler m_OnMsgDelegate;

        /// <summary>
        /// Starts at 0, and nothing in this class reads or changes it afterwards, so any other
        /// value comes from outside code.
        /// </summary>
        public int m_dwCookie;

        public void OnMsg(string Msg, long IidkId) {
            // With no delegate attached, the message is dropped without error and the call returns
            // normally to the server.
            if ((this.m_OnMsgDelegate != null)) {
                // An exception thrown by a handler is not caught here, so it propagates out of
                // OnMsg back toward the calling server.
                this.m_OnMsgDelegate(Msg, IidkId);
                return;
            }
        }
        
        internal _IDvrDrarerexWrp_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_OnMsgDelegate = null;
        }
    }

    /// <summary>
    /// Creatable COM class; the runtime binds every extern method here to the server object, so
    /// none has a managed body. Events come through _IDvrDrarerexWrp, named in ComSourceInterfaces
    /// with the double-null terminator that list format requires.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("C9733CBF-70E1-4B11-9B05-33ACC601C8B4")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("DvrDrarerexWrpLib._IDvrDrarerexWrp\0\0")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public class DvrDrarerexWrpClass : IDvrDrarerexWrp, DvrDrarerexWrp, _IDvrDrarerexWrp_Event {
        
        
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from the server surfaces as an exception. The
        /// bool is the retval, marshaled by default for COM as VARIANT_BOOL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool Connect([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string HostName, [System.Runtime.InteropServices.InAttribute()] int Port, [System.Runtime.InteropServices.InAttribute()] long IidkId);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Disconnect([System.Runtime.InteropServices.InAttribute()] long IidkId);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool IsConnected([System.Runtime.InteropServices.InAttribute()] long IidkId);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool SendMsg([System.Runtime.InteropServices.InAttribute()] long IidkId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Msg);

        /// <summary>
        /// Same argument order and marshaling as SendMsg: the identifier first, then the message as
        /// an in-only BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool SendReactToCore([System.Runtime.InteropServices.InAttribute()] long IidkId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Msg);
        /// <summary>
        /// Handlers added here receive the same two values that the server passes to
        /// _IDvrDrarerexWrp.OnMsg.
        /// </summary>
        public virtual extern event _IDvrDrarerexWrp_OnMsgEventHandler OnMsg;
    }

    /// <summary>
    /// Calls go through the vtable and not IDispatch, because the interface derives from IUnknown.
    /// Method order must therefore match the server's slot order, and reordering, inserting or
    /// removing a member would call the wrong slot.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("C29A14D7-3081-4B32-832E-11449DBF64A8")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute((System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FOleAutomation))]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public interface IDvrDrarerexWrp {
        
        /// <summary>
        /// HostName is copied into a BSTR for the call only. Port is a 32-bit int, while IidkId is
        /// a 64-bit long on both sides.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool Connect([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string HostName, [System.Runtime.InteropServices.InAttribute()] int Port, [System.Runtime.InteropServices.InAttribute()] long IidkId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Disconnect([System.Runtime.InteropServices.InAttribute()] long IidkId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool IsConnected([System.Runtime.InteropServices.InAttribute()] long IidkId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool SendMsg([System.Runtime.InteropServices.InAttribute()] long IidkId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Msg);

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool SendReactToCore([System.Runtime.InteropServices.InAttribute()] long IidkId, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Msg);
    }

    /// <summary>
    /// Outgoing interface that the server calls on its sinks, and the one the sink helper
    /// implements. Its GUID and single vtable slot must match what the server expects.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute((System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FOleAutomation))]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("D49A511D-F63B-409F-B778-202B9E04C9F0")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface _IDvrDrarerexWrp {
        
        /// <summary>
        /// Msg arrives as a BSTR and is marshaled into a managed string before the sink forwards
        /// it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnMsg([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Msg, [System.Runtime.InteropServices.InAttribute()] long IidkId);
    }

    /// <summary>
    /// Handler signature must keep the same parameter order as _IDvrDrarerexWrp.OnMsg, because the
    /// sink passes both values straight through.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IDvrDrarerexWrp_OnMsgEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Msg, [System.Runtime.InteropServices.InAttribute()] long IidkId);
}
