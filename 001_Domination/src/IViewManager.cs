/*
 * Declares the COM-visible view-manager contract in three versions, plus two event interfaces.
 * IViewManager2 and IViewManager3 both extend IViewManager. IViewManager3 restates its base's
 * members and adds a view-changed event and calls to suspend and resume video output. Each
 * interface carries a fixed Guid, and COM clients bind to it by that identifier.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("48836DA7-DEB0-4296-892C-7AF3E9D95276")]
    public interface IViewManager
    {
        string[] Views { get; }
        void changeView(string view);
        IView CurrentView { get;}
        void openVirtualView(ViewType view);
        event CamAddedHandler CamAdded;
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("4226773F-98E8-4086-9C38-7B45953794BB")]
    public interface IViewManager2 : IViewManager
    {
        ViewType[] ViewsDescription {get;}
    }

     
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("ED7FCF0C-E42F-4c08-A052-23A21E5F3B04")]
    public interface IViewManager3 : IViewManager
    {
        string[] Views{ get; }
        void changeView(string view);
        IView CurrentView { get; }
        void openVirtualView(ViewType view);
        event CamAddedHandler CamAdded;
        ViewType[] ViewsDescription { get; }
        event ViewChangedHandler CurrentViewChanged;
        void SuspendVideoOutput();
        void ResumeVideoOutput();
    }

    /// <summary>
    /// There is no InterfaceType attribute here, so the interface takes the default dual form.
    /// </summary>
    [Guid("22420DFA-7A41-427c-B157-FCD4E2613FAC")]
    [ComVisible(true)]
    public interface IViewManagerEvents
    {
        void CamAdded(IView view, ICell cell);
    }

    [Guid("0305E478-256C-47e8-828C-17142A197D85")]
    [ComVisible(true)]
    public interface IViewManagerEvents2:IViewManagerEvents
    {
        void CamAdded(IView view, ICell cell);
        void CurrentViewChanged();
    }

    
}
