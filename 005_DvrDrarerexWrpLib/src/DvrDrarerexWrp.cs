namespace DvrDrarerexWrpLib {
    /// <summary>
    /// Coclass interface of DvrDrarerexWrpClass: `new DvrDrarerexWrp()` creates the server object,
    /// which offers the methods of IDvrDrarerexWrp and the OnMsg event.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("C29A14D7-3081-4B32-832E-11449DBF64A8")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(DvrDrarerexWrpClass))]
    public interface DvrDrarerexWrp : IDvrDrarerexWrp, _IDvrDrarerexWrp_Event {
    }

    /// <summary>
    /// Managed view of the outgoing interface _IDvrDrarerexWrp: subscribing to OnMsg advises a sink
    /// through _IDvrDrarerexWrp_EventProvider.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(_IDvrDrarerexWrp), typeof(_IDvrDrarerexWrp_EventProvider))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface _IDvrDrarerexWrp_Event {
        event _IDvrDrarerexWrp_OnMsgEventHandler OnMsg;
    }
}
