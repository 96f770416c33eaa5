/*
 * Defines the COM contracts for a recorder connection and for a camera on that recorder, along
 * with the grid sizes a live view can use. Both interfaces derive from IUnknown, so clients call
 * them through early-bound vtables, and both expose the HOST their recorder belongs to.
 */
using System;
using System.Runtime.InteropServices;
using BDvrLib;
using BObjLib;
using Domination;


namespace DvrDomination
{
    #region Layout types
    /// <summary>
    /// Defines layout of live view in window
    /// </summary>
    public enum DvrDominationGuiLayout
    {
        /// <summary>
        /// Values run from 0 to 4 in this order, so the grid side is the value plus one; for
        /// example, Layout3x3 is 2 and gives a 3 by 3 grid.
        /// </summary>
        Layout1x1,               // 1x1
        Layout2x2,               // 2x2
        Layout3x3,               // 3x3
        Layout4x4,               // 4x4
        Layout5x5                // 5x5
    }
    #endregion

    #region IDvrDomination interface
    /// <summary>
    /// DvrDomination component interface.
    /// </summary>
    [Guid("21DB4A16-96DE-47b9-B231-D4704480EE66")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvrDomination
    {
        /// <summary>
        /// COM vtable slots follow declaration order, so inserting or reordering members breaks COM
        /// clients compiled against this GUID.
        /// </summary>
        HOST Host
        {
            get;
        }

        bool Connect();

        void Disconnect(bool FireEvent);

        void Reconnect();

        void FireOnState(BDvrState state);

        int Port
        {
            get;
            set;
        }

        bool PlayerConnected
        {
            get;
            set;
        }
    }
    #endregion

    #region IDvrDominationCamera interface
    /// <summary>
    /// DvrDomination Camera interface.
    /// </summary>
    [Guid("BC8DB59A-37F6-4ab0-B7DD-6C5F9ECEDD02")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvrDominationCamera
    {
        HOST Host
        {
            get;
        }

        ICamera DominationCamera
        {
            get;
            set;
        }

        int TimeOpenLive
        {
            get;
        }

        int TimeOpenArchive
        {
            get;
        }
    }
    #endregion
}
