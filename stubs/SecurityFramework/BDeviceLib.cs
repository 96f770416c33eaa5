// Stand-in for BDeviceLib and BDeviceCnfg, the device libraries of the security system's object framework
// (host program, can't be had here).
using System;
using System.Runtime.InteropServices;
using BObjLib;

namespace BDeviceLib
{
    public enum BDeviceType { BDevice = 0, IndigoVisionServer = 1 }
    public enum BDeviceState { Normal = 0, Online = 1, MajorXxx = 2, FatalError = 3 }
    public enum BDeviceMessageType { Information = 0, DeviceFallout = 1 }
    public enum BDevicePriority { DevicePriority01 = 1, DevicePriority02, DevicePriority03, DevicePriority04, DevicePriority05, DevicePriority06 }

    [Guid("5A1F0004-0000-4000-8000-000000000001")]
    public interface IBDeviceMessageInfo
    {
        int MessageCode { get; }
        string Text { get; }
    }

    [Guid("5A1F0004-0000-4000-8000-000000000002")]
    public interface IBDeviceUserAction
    {
        void Execute(int Index);
    }

    [Guid("5A1F0004-0000-4000-8000-000000000003")]
    public interface IBDevice
    {
        object Sdn { get; set; }
        BDeviceType DeviceType { get; }
        BDeviceState State { get; }
    }

    /// <summary>The framework's device object (aggregated by devices): keeps the device number; the device answers its state.</summary>
    [Guid("5A1F0004-0000-4000-8000-000000000004")]
    public class BDeviceClass : IBDevice, IBObjPersistStorage
    {
        private readonly object outer;

        public BDeviceClass(object Outer) { outer = Outer ?? this; }

        public object Sdn { get; set; }
        public BDeviceType DeviceType { get { return BDeviceType.BDevice; } }
        public BDeviceState State { get { return outer != this && outer is IBDevice ? (outer as IBDevice).State : BDeviceState.Normal; } }

        public void Load(BObjStorage pStorage, bool Init, bool Recursive)
        {
            Sdn = pStorage.ReadInt("Sdn", Sdn is int ? (int)Sdn : 0);
        }

        public void Save(BObjStorage pStorage, bool Recursive)
        {
            pStorage.WriteInt("Sdn", Sdn is int ? (int)Sdn : 0);
        }
    }
}

namespace BDeviceCnfg
{
    using BDeviceLib;

    /// <summary>One message a device can log: code, kind, text, device state and priority.</summary>
    public class ClassBObjCnfgMessageInfo : IBObjCnfgMessageInfo, IBDeviceMessageInfo
    {
        public ClassBObjCnfgMessageInfo(BDeviceType DeviceType, int MessageCode, BDeviceMessageType MessageType, string Text,
            BDeviceState State, BDevicePriority Priority)
        {
            this.DeviceType = DeviceType;
            this.MessageCode = MessageCode;
            this.MessageType = MessageType;
            this.Text = Text;
            this.State = State;
            this.Priority = Priority;
        }

        public BDeviceType DeviceType { get; private set; }
        public int MessageCode { get; private set; }
        public BDeviceMessageType MessageType { get; private set; }
        public string Text { get; private set; }
        public BDeviceState State { get; private set; }
        public BDevicePriority Priority { get; private set; }
    }
}

namespace BObjUtils
{
    /// <summary>The framework's utility library (BObjUtils); the plug-ins only import its namespace.</summary>
    public static class BObjUtilsLibrary
    {
    }
}
