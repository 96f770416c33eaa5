/*
 * Relays client log, server log and alarm notifications to COM subscribers through the events
 * declared in ILogEvents. Assigning Log attaches the two log handlers; each turns the event's
 * source marker into a HOST and calls the subscriber, swallowing COMException so that a failure on
 * the COM side does not reach the log. OnТревога raises one of three alarm events, chosen by the
 * notifier's interface type. KeepInvisible and show/hide go through the owning control,
 * marshalling onto its thread when needed.
 */
using System.Runtime.InteropServices;
using Clients;
using Clients.Properties;
using ВидеоКлиент.Imp;
using vi;
using ВидеоКлиент;
using ВидеоКлиент.Imp.Hardware;
using vi.Debug;
using внутреннийЛог = ВидеоКлиент.utils.Log;

namespace Domination
{
    /// <summary>
    /// Declares ILogEvents as the COM source interface, so COM clients bind to the public events
    /// below by name.
    /// </summary>
    [ComSourceInterfaces(typeof(ILogEvents))]
    internal class LogWrapper : ILogControl 
    {
        DominationControlInternal dominationControl;
        внутреннийЛог log;
        public event ClientLogEventHandler ClientLogEvent;
        public event ServerLogEventHandler ServerLogEvent;
        public event AdamEventHandler AdamEvent;
        public event VersEventHandler VersEvent;
        public event ContactsEventHandler ContactsEvent;

        internal внутреннийЛог Log
        {
            set
            {
                // There is no getter; the stored log is read only by the KeepInvisible helpers,
                // which give false or do nothing while it is null.
                this.log = value;
                log.OnClientLog += new внутреннийЛог.добавитьСобытиеInvoke(log_OnClientLog);
                log.OnServerLog += new внутреннийЛог.добавитьСобытиеLogInvoke(log_OnServerLog);
            }
        }

        public LogWrapper(DominationControlInternal dominationControl)
        {
            this.dominationControl = dominationControl;
        }

        void ILogControl.show()
        {
            dominationControl.LogShow(true);
        }

        void ILogControl.hide()
        {
            dominationControl.LogShow(false);
        }

        private delegate bool getKeepInvisibleInvoke();
        private delegate void setKeepInvisibleInvoke(bool value);
       
        bool ILogControl.KeepInvisible
        {
            get
            {
                return getKeepInvisible();

            }
            set
            {
                setKeepInvisible(value);
            }
        }

        private bool getKeepInvisible()
        {
            // Off the control's thread the getter calls itself through Invoke, so the second pass
            // runs on the UI thread where InvokeRequired is false; Invoke returns object, hence
            // the unboxing cast.
            if (dominationControl.InvokeRequired)
                return (bool)dominationControl.Invoke(new getKeepInvisibleInvoke(getKeepInvisible));

            return log != null && log.ОставатьсяНевидимым; 
        }

        private void setKeepInvisible(bool value)
        {
            // Invoke blocks until the setter has run on the UI thread; with no log assigned, the
            // value is dropped.
            if (dominationControl.InvokeRequired)
                dominationControl.Invoke(new setKeepInvisibleInvoke(setKeepInvisible), value);
            else
            {
                if (log != null)
                    log.ОставатьсяНевидимым = value;
            }
        }
     
        /// <summary>
        /// Добавляет в лог событие, источником которого является клиент
        /// </summary>
        private void log_OnClientLog(vi.Событие событие, внутреннийЛог.КонтекстДобавленияСобытия контекст)
        {
            if (ClientLogEvent != null)
            {
                // A default HOST (null ip, port 0), number -1 and type Unkown are what subscribers
                // receive when the event has no МаркерИсточника.
                HOST host = new HOST();
                int номер = -1;
                ObjectType тип = ObjectType.Unkown;
                if (событие.МаркерИсточника != null)
                {
                    ДиспетчерСерверов.parseHost(событие.МаркерИсточника.Host, out host.ip, out host.port);
                    номер = событие.МаркерИсточника.Номер;
                    тип = (ObjectType)событие.МаркерИсточника.Тип;
                }
                try
                {
                    // The date goes out as DateTime.Ticks (100-ns units from DateTime.MinValue),
                    // and ТипСобытия is cast by number, so its values must line up with EventType.
                    ClientLogEvent(host, номер, тип, событие.Дата.Ticks, (EventType)событие.ТипСобытия, событие.Описание);
                }
                catch (System.Runtime.InteropServices.COMException) { }
            }
        }
        /// <summary>
        /// Only the host comes from the source marker here; login and IP come from the event
        /// itself, and no number or type is sent.
        /// </summary>
        private void log_OnServerLog(СобытиеЖурнала событие, внутреннийЛог.КонтекстДобавленияСобытия контекстДобавленияСобытия)
        {
            if (ServerLogEvent != null)
            {
                HOST host = new HOST();
                if (событие.МаркерИсточника != null)
                {
                    ДиспетчерСерверов.parseHost(событие.МаркерИсточника.Host, out host.ip, out host.port);
                }
                try
                {
                    // событие.IP is turned into text with ToString, so a null IP throws
                    // NullReferenceException, which the COMException catch does not handle.
                    ServerLogEvent(host,
                           событие.Login,
                           событие.IP.ToString(), 
                           событие.Дата.Ticks,
                           (EventType)событие.ТипСобытия,
                           событие.Описание);
                }
                catch (System.Runtime.InteropServices.COMException) { }
            }
        }

        /// <summary>
        /// Событие о переходе адама в тревожное или нормальное состояние
        /// </summary>
        public void OnТревога(ВидеоКлиент.Imp.IОбъектСОповещением оповещатель, ВидеоКлиент.Imp.ТревогаEventArgs args)
        {
            HOST host = new HOST();
            // The host is parsed once, before the type checks, for whichever of the three events
            // is raised.
            ДиспетчерСерверов.parseHost(оповещатель.Маркер.Host, out host.ip, out host.port);
            // Pins are tested first, so a notifier that is also a contact or loop is reported only
            // as a pin; with no AdamEvent subscriber it falls through to the next checks.
            if (оповещатель is IPin && AdamEvent != null)
            {
                //Вход OUT адама
                IPin pin = (IPin)оповещатель;
                try
                {
                    // The last argument tells subscribers whether the pin is an output (IOutPin).
                    AdamEvent(host,
                        pin.ПорядковыйНомер,
                        pin.Адрес,
                        args.Time.Ticks,
                        pin.Состояние,
                        pin is IOutPin);

                }
                catch (System.Runtime.InteropServices.COMException) { }
            }
            else if (оповещатель is IКонтакт && ContactsEvent != null)
            {
                IКонтакт контакт = (IКонтакт)оповещатель;
                try
                {
                    ContactsEvent(host,
                       контакт.ПорядковыйНомер,
                       args.Time.Ticks,
                       контакт.Состояние);
                }
                catch (System.Runtime.InteropServices.COMException) { }
            }
            else if (оповещатель is IШлейф && VersEvent != null)
            {
                IШлейф шлейф = (IШлейф)оповещатель;
                try
                {
                    // The loop state goes out split into a numeric state code plus the isDuty and
                    // isFire flags.
                    VersEvent(host,
                        шлейф.ПорядковыйНомер,
                        шлейф.Адрес,
                        args.Time.Ticks,
                        (int)шлейф.Состояние.state,
                        шлейф.Состояние.isDuty,
                        шлейф.Состояние.isFire);
                }
                catch (System.Runtime.InteropServices.COMException) { }
            }
        }


    }


}
