/*
 * Routes PTZ control requests from COM clients to cameras and relays PTZ3 answers from servers
 * back as the PTZAnswerRecieved event. Most command methods resolve the camera through
 * MiscUtils.найтиКамеру on the server dispatcher reached through the main form. They return that
 * lookup's error code if it fails, reject inputs without PTZ with InvalidValue, and otherwise
 * issue the matching command and return Success. The constructor hooks server connect and
 * disconnect on the main form, so each connected server's PTZ3 answers reach
 * сервер_ПолучилиPTZ3Ответ, which invokes the subscriber list held in answerHandlers.
 */
using System;
using System.Runtime.InteropServices;
using packetParser;
using NLog;

namespace Domination
{
	/// <summary>
	/// Summary description for PTZCommandDispatcher.
	/// </summary>	
	[ComSourceInterfaces(typeof(IPTZCommandDispatcherEvents))]
	public class PTZCommandDispatcher : IPTZCommandDispatcher
	{
		#region private members

		/// <summary>
		/// Subscribers to PTZAnswerRecieved; null while there are none.
		/// </summary>
		private PTZAnswerRecievedHandler answerHandlers;
		private ВидеоКлиент.главнаяФорма главнаяФорма = null;
		/// <summary>
		/// Read through the main form on every access rather than cached.
		/// </summary>
		private ВидеоКлиент.Imp.ДиспетчерСерверов диспетчерСерверов {get {return главнаяФорма.ДиспетчерСерверов;}}

		#endregion private members

		#region events

		/// <summary>
		/// The payload is marshaled as a SAFEARRAY for COM sinks, and dataSize is passed
		/// separately, taken from the packet's length field rather than data.Length.
		/// </summary>
		public delegate void PTZAnswerRecievedHandler(HOST camHost, int camIndex, [MarshalAs(UnmanagedType.SafeArray)] byte[] data, int dataSize);

		public event	PTZAnswerRecievedHandler PTZAnswerRecieved
		{
			// Lock-free subscribe: build the combined delegate from a snapshot and publish it only
			// if answerHandlers still holds that snapshot, otherwise retry with the newer value. A concurrent
			// add or remove is never lost.
			add
			{
				PTZAnswerRecievedHandler snapshot = answerHandlers;
				for(;;)
				{
					PTZAnswerRecievedHandler updated = (PTZAnswerRecievedHandler)Delegate.Combine(snapshot,value);
					PTZAnswerRecievedHandler found = System.Threading.Interlocked.CompareExchange<PTZAnswerRecievedHandler>(ref answerHandlers, updated, snapshot);
					// CompareExchange returns the value it found there; equality with snapshot
					// means the swap took place.
					if(object.ReferenceEquals(snapshot,found))
						break;

					snapshot = found;
				}
			}
			remove
			{
				PTZAnswerRecievedHandler snapshot = answerHandlers;
				for(;;)
				{
					// Removing a handler that was never added leaves the list unchanged, and
					// removing the last one yields null, so dispatch then skips the call.
					PTZAnswerRecievedHandler updated = (PTZAnswerRecievedHandler)Delegate.Remove(snapshot,value);
					PTZAnswerRecievedHandler found = System.Threading.Interlocked.CompareExchange<PTZAnswerRecievedHandler>(ref answerHandlers,updated,snapshot);
					if(object.ReferenceEquals(snapshot,found))
						break;

					snapshot = found;
				}
			}
		}

		#endregion events

		protected static readonly Logger nlog = LogManager.GetCurrentClassLogger();

		#region public methods

		/// <summary>
		/// PTZ3 answers are wired per server from the form's connect event and unhooked on
		/// disconnect, so this dispatcher keeps no server list of its own.
		/// </summary>
		public PTZCommandDispatcher(ВидеоКлиент.главнаяФорма главнаяФорма)
		{
            this.главнаяФорма = главнаяФорма;
            главнаяФорма.OnСерверПодключён += главнаяФорма_OnСерверПодключён;
            главнаяФорма.OnСерверОтключён += главнаяФорма_OnСерверОтключён;
		}


        /// <summary>
        /// Attaches the answer relay to a server as it connects; paired with the removal in the
        /// disconnect handler, so a dropped server's answers are no longer relayed.
        /// </summary>
        void главнаяФорма_OnСерверПодключён(ВидеоКлиент.Imp.Сервер сервер)
        {
            сервер.ПолучилиPTZ3Ответ += сервер_ПолучилиPTZ3Ответ;        
        }

        void главнаяФорма_OnСерверОтключён(ВидеоКлиент.Imp.Сервер сервер)
        {
            сервер.ПолучилиPTZ3Ответ -= сервер_ПолучилиPTZ3Ответ;
        }
        
		/// <summary>
		/// Returns Success with an empty name when the input has no PTZ object or its protocol type
		/// is NONE; otherwise returns the name of the protocol type's enum member.
		/// </summary>
		ErrorCodes IPTZCommandDispatcher.GetProtocolName(HOST camHost, int camIndex, out string protocolName)
		{
            // Set first so the out parameter is defined on every return path, including lookup
            // failures.
            protocolName = string.Empty;

            ВидеоКлиент.Imp.Видеовход вход;
			ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
			if (errCode != ErrorCodes.Success)
				return errCode;

			// This is a direct cast, not as: a PTZ object that is not a PTZ.IPTZ throws instead of
			// reading as null.
			PTZ.IPTZ iPTZ = (PTZ.IPTZ)вход.PTZ;

			if(iPTZ == null)
				return ErrorCodes.Success;

			if(iPTZ.Type == PTZ.ProtocolType.NONE)
				return ErrorCodes.Success;
                
            protocolName = iPTZ.Type.ToString();
			return ErrorCodes.Success;
		}

		ErrorCodes IPTZCommandDispatcher.Pantilt(HOST camHost, int camIndex, PtzDirection direction, int speed)
		{
			ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            // The lookup succeeded but the input has no PTZ, so this is reported as InvalidValue
            // rather than as a lookup error.
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
			вход.command_pantilt((int)direction, speed, false);
            return ErrorCodes.Success;            
		}

		ErrorCodes IPTZCommandDispatcher.Zoom(HOST camHost, int camIndex, bool direction, int speed)
		{
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
            // The bool direction maps to 1 for true and 0 for false, the same encoding Focus uses.
            вход.command_zoom(direction ? 1 : 0, speed, false);
            return ErrorCodes.Success;
		}

		ErrorCodes IPTZCommandDispatcher.Focus(HOST camHost, int camIndex, bool direction, int speed)
		{
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
            вход.command_focus(direction ? 1 : 0, speed);
            return ErrorCodes.Success;
		}

		ErrorCodes IPTZCommandDispatcher.Autopan(HOST camHost, int camIndex, bool on)
		{
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
            вход.command_autopan(on);
            return ErrorCodes.Success;
		}

		ErrorCodes IPTZCommandDispatcher.Home(HOST camHost, int camIndex)
		{
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
            вход.command_home();
            return ErrorCodes.Success;
		}

		ErrorCodes IPTZCommandDispatcher.Preset(HOST camHost, int camIndex, int preset_no)
		{
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
            // Preset and StorePreset share command_preset, and its flag tells them apart: false
            // from Preset, true from StorePreset.
            вход.command_preset(preset_no, false);
            return ErrorCodes.Success;
		}

		ErrorCodes IPTZCommandDispatcher.StorePreset(HOST camHost, int camIndex, int preset_no)
		{
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
            вход.command_preset(preset_no, true);
            return ErrorCodes.Success;
		}

		ErrorCodes IPTZCommandDispatcher.Menu(HOST camHost, int camIndex, PTZProtocolMenuCommands menu_cmd)
		{
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;
            if (!вход.IsPTZ) return ErrorCodes.InvalidValue;
            вход.command_menu((int)menu_cmd);
            return ErrorCodes.Success;
		}

        /// <summary>
        /// Unlike the other commands, it skips the IsPTZ check and wraps the raw string in an
        /// EXECUTE PTZCommand with zero numeric arguments.
        /// </summary>
        ErrorCodes IPTZCommandDispatcher.UnsafePTZCommand(HOST camHost, int camIndex, string command)
        {
            ВидеоКлиент.Imp.Видеовход вход;
            ErrorCodes errCode = MiscUtils.найтиКамеру(диспетчерСерверов, camHost, camIndex, out вход);
            if (errCode != ErrorCodes.Success)
                return errCode;

            вход.послатьКоммандуPTZ(new PTZInterface.PTZCommand(PTZInterface.PTZCommands.EXECUTE, command, 0, 0));
            return ErrorCodes.Success;
        }

        /// <summary>
        /// Looks up a server, not a camera, so camIndex is not checked here. Only a connected
        /// server is used: a server that is still connecting yields ServerDisconnect, and no server
        /// in either state yields InvalidHost.
        /// </summary>
        ErrorCodes IPTZCommandDispatcher.SendPTZCommansPacket(HOST camHost, int camIndex, int delay, int priority, byte[] data)
        {
            ВидеоКлиент.Imp.Сервер сервер = (ВидеоКлиент.Imp.Сервер)диспетчерСерверов.найти(camHost.ToString(), ВидеоКлиент.Imp.СостоянияСерверов.Подключён);
            if (сервер == null)
            {
                ВидеоКлиент.Imp.Сервер connectingServer = (ВидеоКлиент.Imp.Сервер)диспетчерСерверов.найти(camHost.ToString(), ВидеоКлиент.Imp.СостоянияСерверов.Подключается);
                if (connectingServer == null) return ErrorCodes.InvalidHost;
                return ErrorCodes.ServerDisconnect;
            }
            // Servers whose version lacks PTZ3 support get InvalidServerVersion before any packet
            // is sent.
            if (!сервер.Версия.ПоддерживаемPTZ3) return ErrorCodes.InvalidServerVersion;
            сервер.послатьПакетPTZКоманд(camIndex, delay, priority, data);
            return ErrorCodes.Success;
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Forwards a server's PTZ3 answer to COM subscribers. answerHandlers is read once into a local, so an
        /// unsubscribe between the check and the call cannot make it null.
        /// </summary>
        void сервер_ПолучилиPTZ3Ответ(Clients.TControlClient sender, PTZ3CommandsPacket commandsPacket)
        {
            PTZAnswerRecievedHandler handler = answerHandlers;
            if (handler != null)
            {
                // The HOST is rebuilt from the client's host string, so subscribers receive the
                // same identifier type the command methods accept.
                HOST host = new HOST(sender.Host);
                handler(host, commandsPacket.CamNo, commandsPacket.data, commandsPacket.dataLegth);
            }
        }

        /// <summary>
        /// Calls to logDebug are compiled out unless the AX_PTZ symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("AX_PTZ")]
		private void logDebug(string msg)
		{
			nlog.Debug(msg);
		}
		#endregion private methods
	}
}
