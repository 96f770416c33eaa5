/*
 * Exposes one Сервер through the IServer, IServer2 and IServer3 interfaces. The constructor
 * subscribes to the shared control's connect and disconnect events. Those events arrive for every
 * server, so each handler filters by sender and then raises the matching event of all three
 * interface versions. Properties read the wrapped server on every access, and Cameras copies the
 * video inputs into CameraWrapper objects while holding a read lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ВидеоКлиент.Imp;
using vi;
using ВидеоКлиент;
using Clients;

namespace Domination.Imp
{
    /// <summary>
    /// Представляет сервер видеонаблюдения
    /// </summary>
    internal class ServerWrapper : IServer3, IServer2, IServer
    {
        private Сервер сервер;
        internal ServerWrapper(Сервер сервер, DominationControlInternal dominationControl)
        {
            this.сервер = сервер;
            // Handlers hang on the control, not on the server, so they see every server's
            // notifications; hence the sender check in each handler.
            dominationControl.OnСерверПодключён += new СерверHandler(сервер_СерверПодключён);
            dominationControl.OnСерверОтключён += new СерверHandler(сервер_СерверОтключён);
        }

        public HOST Host
        {
            get
            {
                // The port is narrowed by cast, so a value above 65535 wraps, for example 65536
                // becomes 0.
                return new HOST(сервер.IPfromHost, (ushort)сервер.Порт);
            }
        }

        public long time
        {
            get
            {
                return MiscUtils.toFileTimeUtc(сервер.Now);
            }
            set
            {
                // The value is read as a Windows file time (100-ns intervals since 1601 UTC) and
                // yields a UTC DateTime; a negative value makes FromFileTimeUtc throw.
                сервер.Now = DateTime.FromFileTimeUtc(value);
            }
        }

        public string Name
        {
            get
            { return сервер.Название; }
        }

        public ConnectionState State
        {
            get
            {
                // Not connected gives Disconnected; connected and Готов_ДляActiveX gives
                // Connected; connected but not yet ready gives Connecting.
                if (!сервер.Подключён)
                    return ConnectionState.Disconnected;
                if (сервер.Готов_ДляActiveX)
                    return ConnectionState.Connected;
                else
                    return ConnectionState.Connecting;
            }
        }

        public IEnumerator Cameras
        {
            get
            {
                ArrayList res = new ArrayList();
                Видеовход камера;
                // The lock is held for the whole copy, and the returned enumerator walks the
                // copied list, so callers iterate after the lock is released.
                using (vi.ReadLock l = vi.ReadLock.Lock(сервер.Видеоустройства.SyncRoot))
                    foreach (IВидеовход камера_ in сервер.Видеоустройства)
                    {
                        камера = (Видеовход)камера_;
                        res.Add(new CameraWrapper(камера));
                    }
                return res.GetEnumerator();
            }
        }

        /// <summary>
        /// Each interface version has its own backing event, so a handler added through IServer is
        /// called only when the IServer event is raised.
        /// </summary>
        private event IServer3Handler Connected3;
        private event IServer3Handler Disconnected3;
        private event IServer2Handler Connected2;
        private event IServer2Handler Disconnected2;
        private event IServerHandler Connected;
        private event IServerHandler Disconnected;

        event IServer3Handler IServer3.Connected
        {
            add
            {
                Connected3 += value;
            }

            remove
            {
                Connected3 -= value;
            }
        }

        event IServer3Handler IServer3.Disconnected
        {
            add
            {
                Disconnected3 += value;
            }

            remove
            {
                Disconnected3 -= value;
            }
        }

        event IServer2Handler IServer2.Connected
        {
            add
            {
                Connected2 += value;
            }

            remove
            {
                Connected2 -= value;
            }
        }

        event IServer2Handler IServer2.Disconnected
        {
            add
            {
                Disconnected2 += value;
            }

            remove
            {
                Disconnected2 -= value;
            }
        }

        event IServerHandler IServer.Connected
        {
            add
            {
                Connected += value;
            }

            remove
            {
                Connected -= value;
            }
        }

        event IServerHandler IServer.Disconnected
        {
            add
            {
                Disconnected += value;
            }

            remove
            {
                Disconnected -= value;
            }
        }

        private void сервер_СерверПодключён(Сервер sender)
        {
            // Reference comparison lets only the wrapped server through; versions fire in order
            // IServer, IServer2, IServer3, and an exception from one subscriber stops the later
            // ones.
            if (sender != сервер)
                return;
            if (Connected != null)
                Connected(this);
            if (Connected2 != null)
                Connected2(this);
            if (Connected3 != null)
                Connected3(this);
        }

        private void сервер_СерверОтключён(Сервер sender)
        {
            if (sender != сервер)
                return;
            if (Disconnected != null)
                Disconnected(this);
            if (Disconnected2 != null)
                Disconnected2(this);
            if (Disconnected3 != null)
                Disconnected3(this);
        }
        /// <summary>
        /// Сбросить буфер воспроизведения
        /// </summary>
        ErrorCodes IServer3.Flush()
        {
            // Checks run in this order, so a server that is not ready reports ServerDisconnect
            // even when its version lacks flush support; both playback and control rights are
            // required.
            if (!сервер.Готов)
                return ErrorCodes.ServerDisconnect;

            if (!сервер.Версия.ПоддерживаемFlush)
                return ErrorCodes.InvalidServerVersion;

            if (!сервер.МожемВоспроизводить || !сервер.МожемУправлять)
                return ErrorCodes.SecurityError;

            // Command code 26 is sent with an empty payload, and Success is returned as soon as
            // послатьКомманду returns, with no reply awaited here.
            сервер.послатьКомманду(26, string.Empty);
            return ErrorCodes.Success;
        }
    }
}
