/*
 * Reads one legacy driver's configuration from a database connection and rebuilds it as three XML
 * trees: drivers with their device hierarchies, device groups, and a device-type action mapping.
 * ExportDriver is the only entry point. It runs nested queries in a fixed order: driver ports,
 * then controllers per port, then the four child lists of each controller, then controller groups
 * per port, and finally the members of every light group and controller group. A single running
 * tempId counter ties container devices to deviceGroup entries; devices read from the database are
 * tied by their oldSdn number instead. Nothing reaches Context.SaveEntity unless every query along
 * the way returns rows.
 */
using System;
using System.Text;
using System.Xml.Linq;
using VersionConverter.Common;
using FirebirdSql.Data.FirebirdClient;

namespace ZaryaConverter {
    /// <summary>
    /// Implements IDriverConverter so a host can call ExportDriver with a context that supplies the
    /// connection, logging, progress reporting and entity saving.
    /// </summary>
    public class Converter : IDriverConverter {
        /// <summary>
        /// Value stored in devices.driverno for the rows this converter reads; the code matches it
        /// exactly and never decodes it.
        /// </summary>
        const int OldDriverID = 687865856;
        /// <summary>
        /// Public so callers can identify this converter; ExportDriver itself never reads it.
        /// </summary>
        public const int DriverId = 258;
        
        /// <summary>
        /// devType written on every invisible container device (controllers, inputs, outputs,
        /// lights, light groups, controller groups); the settings device uses 26 instead.
        /// </summary>
        const byte ListDevType = 0x2b;

        /// <summary>
        /// Keeps only the low 16 bits of the stored number, e.g. 0x12340405 gives 0x0405 = 1029;
        /// GetAddr starts from this value for every type.
        /// </summary>
        private int GetDeviceNo(int ASDN) {
            return ASDN & 0xFFFF;
        }

        /// <summary>
        /// Derives a device address from its stored number and type; any type not listed falls
        /// through and returns 0.
        /// </summary>
        private int GetAddr(int ASDN, int ADevType) {
            int result = 0;
            switch (ADevType) {
                // Type 5 takes the bits above bit 8 of the device number, e.g. 1029 >> 9 = 2.
                case 5:
                    result = GetDeviceNo(ASDN) >> 9;
                    break;
                // Types 6, 10 and 13 take the low 9 bits and subtract a fixed offset, e.g. device
                // number 130 with type 6 gives (130 & 0x1FF) - 126 = 4; a smaller number yields a
                // negative address, which is returned unchanged.
                case 6:
                    result = (GetDeviceNo(ASDN) & 0x1FF) - 126;
                    break;
                case 10:
                    result = (GetDeviceNo(ASDN) & 0x1FF) - 138;
                    break;
                case 13:
                    result = (GetDeviceNo(ASDN) & 0x1FF) - 140;
                    break;
                // Type 27 keeps 15 bits, so 0x8005 gives 5; type 48 keeps 9 bits with no offset.
                case 27:
                    result = GetDeviceNo(ASDN) & 0x7FFF;
                    break;
                case 48:
                    result = GetDeviceNo(ASDN) & 0x1FF;
                    break;
            }
            return result;
        }


        #region IDriverConverter Members
        /// <summary>
        /// Returns true only after all three entities are saved. Every "no rows" check returns
        /// false before any SaveEntity call, so a partial tree is never handed to the context.
        /// </summary>
        public bool ExportDriver(IExportContext Context) {
            // progress is reported to the context; drvCount sets each driver's share of it; tempId
            // is the shared counter behind every container's tempId attribute.
            var progress = 0;
            var drvCount = 1;
            var tempId = 0;

            Context.LogEvent("Экспорт начат");
            using (var cmd = Context.Connection.CreateCommand()) {
                cmd.CommandType = System.Data.CommandType.Text;
                // The row count is used only to divide progress per driver; a count of zero stops
                // the export, which also keeps the later 12 / drvCount from dividing by zero.
                cmd.CommandText = "SELECT count(*) FROM devices WHERE driverno=" + OldDriverID;
                using (var rdr = cmd.ExecuteReader()) {
                    if (!rdr.Read()) {
                        return false;
                    }
                    drvCount = rdr.GetInt32(0);
                    if (drvCount == 0) {
                        return false;
                    }
                }
            }

            // driversElem collects one driver element per port row; devGroupsElem collects every
            // deviceGroup link created during the whole export, across all drivers.
            var driversElem = new XElement("driverList");
            var devGroupsElem = new XElement("deviceGroupList");
            using (var cmd = Context.Connection.CreateCommand()) {
                cmd.CommandType = System.Data.CommandType.Text;
                // Each device row with the driver number is joined to its option row by port and
                // socket to get the baud rate, so a device without a matching option row produces
                // no driver.
                cmd.CommandText = "SELECT d.socketport, d.devicename, d.deviceportno, o.baudrate FROM devices d, zarya_drvopt o WHERE d.driverno=" + OldDriverID + " AND d.deviceportno=o.portno AND d.socketport=o.socketno";
                using (var drvrdr = cmd.ExecuteReader()) {
                    // With no joined rows, the export stops here before any XML is built.
                    if (!drvrdr.HasRows) {
                        return false;
                    }
                    // Sequential driver id starting at 1; it is increased at the end of each loop
                    // pass, so it counts drivers that were fully built.
                    int i = 1;
                    while (drvrdr.Read()) {
                        var socketNo = drvrdr.GetInt32(0);
                        var drvName = drvrdr.GetString(1);
                        var comPort = drvrdr.GetInt32(2);
                        var baudRate = drvrdr.GetInt32(3);

                        Context.LogEvent("Добавление драйвера " + drvName);

                        // The driver's own tempId is taken with ++tempId, so the first driver gets
                        // 1. Later containers keep increasing the same counter across all drivers
                        // and never reuse a value.
                        var newDrv = new XElement("driver", 
                                           new XAttribute("name", drvName),
                                           new XAttribute("socketId", socketNo),
                                           new XAttribute("id", i),
                                           new XAttribute("tempId", ++tempId)
                                   );
                        // Copies the driver's tempId before later ++tempId calls move the counter,
                        // so the type 7, 0 and 5 groups can still point at this driver.
                        var driverTempId = tempId;
                        // The port name is formatted from the stored port number, e.g. 3 gives
                        // "COM3", and the number itself is also kept as the address.
                        newDrv.Add(new XElement("comPort", 
                                       new XAttribute("name", String.Format("COM{0}", comPort)),
                                       new XAttribute("address", comPort)
                                   ));

                        // A hidden settings device with address 0 and devType 26 carries the baud
                        // rate; its ++tempId runs before the group below is built, so the group's
                        // member refers to this device.
                        var settingsDevice = new XElement("device",
                                            new XAttribute("address", 0),
                                            new XAttribute("name", "Настройки"),
                                            new XAttribute("visible", false),
                                            new XAttribute("devType", 26),
                                            new XAttribute("tempId", ++tempId)
                                        );
                        // A type 7 group pairs the driver (owner tempId) with its settings device
                        // (member tempId); both values are read after the increments above.
                        devGroupsElem.Add(new XElement("deviceGroup", 
                                              new XAttribute("tempId", driverTempId),
                                              new XAttribute("typeId", 7),
                                              new XElement("member", new XAttribute("tempId", tempId))
                                          ));
                        // The baud rate sits two levels deep, inside an inner SpecificParams
                        // within an outer one, as an element typed Int32.
                        var spParamsElem = new XElement("SpecificParams");
                        var spParams2Elem = new XElement("SpecificParams");
                        spParams2Elem.Add(new XElement("baudrate",
                                              baudRate,
                                              new XAttribute("type", "Int32")
                                          ));
                        spParamsElem.Add(spParams2Elem);
                        settingsDevice.Add(spParamsElem);
                        newDrv.Add(settingsDevice);
                        // Integer share of progress for this driver step: 12 / drvCount, so the
                        // three steps of all drivers stay within 36. With drvCount = 2 it adds 6.
                        progress += 12 / drvCount;
                        Context.ReportProgress(progress);

                        Context.LogEvent("Добавление контроллеров драйвера " + drvName);
                        // Container for all controllers on this port; it gets its own tempId and
                        // is attached to the driver only after every controller has been added to
                        // it.
                        var devElem = new XElement("device",
                                          new XAttribute("address", 0),
                                          new XAttribute("name", "Контроллеры"),
                                          new XAttribute("visible", false),
                                          new XAttribute("devType", ListDevType),
                                          new XAttribute("tempId", ++tempId)
                                      );
                        // Type-0 group links the driver (by driverTempId) to its controller list
                        // container.
                        devGroupsElem.Add(new XElement("deviceGroup",
                                              new XAttribute("tempId", driverTempId),
                                              new XAttribute("typeId", 0),
                                              new XElement("member", new XAttribute("tempId", tempId))
                                          ));

                        using (var cmdctrl = Context.Connection.CreateCommand()) {
                            cmdctrl.CommandType = System.Data.CommandType.Text;
                            // Controllers are subdevid rows joined to zarya_panels on the same
                            // port and socket, ordered by number, so controllers appear in
                            // ascending number order.
                            cmdctrl.CommandText =
                                "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                "FROM subdevid s, zarya_panels p " +
                                "WHERE s.subdeviceno=p.panelno AND p.portno=" + comPort +
                                " AND p.socketno=" + socketNo + " ORDER BY s.subdeviceno";
                            using (var ctrlrdr = cmdctrl.ExecuteReader()) {
                                // A port with no controllers ends the whole export with false, not
                                // just this driver.
                                if (!ctrlrdr.HasRows) {
                                    return false;
                                }
                                while (ctrlrdr.Read()) {
                                    var devNo = ctrlrdr.GetInt32(0);
                                    // TrimEnd removes trailing padding from stored names, e.g.
                                    // "Panel 1   " becomes "Panel 1"; the same is done for every
                                    // child device below.
                                    var devName = ctrlrdr.GetString(1).TrimEnd();
                                    var visible = ctrlrdr.GetBoolean(2);
                                    var devType = ctrlrdr.GetInt32(3);
                                    // The address comes from GetAddr using the row's own type, so
                                    // two devices with the same number but different types can get
                                    // different addresses.
                                    var devAddr = GetAddr(devNo, devType);
                                    // Database-backed devices carry oldSdn (their stored number)
                                    // instead of a tempId; groups that refer to them use
                                    // ownerOldSdn or member oldSdn.
                                    var devElem2 = new XElement("device",
                                                       new XAttribute("oldSdn", devNo),
                                                       new XAttribute("address", devAddr),
                                                       new XAttribute("name", devName),
                                                       new XAttribute("visible", visible),
                                                       new XAttribute("devType", devType)
                                                   );


                                    Context.LogEvent("Добавление входов контроллера " + devName + " драйвера " + drvName);
                                    // Each controller gets four hidden containers in turn (inputs,
                                    // outputs, lights, light groups), each with a fresh tempId and
                                    // a group whose owner is the controller's number.
                                    var inputsElem = new XElement("device",
                                                         new XAttribute("address", 0),
                                                         new XAttribute("name", "Входы"),
                                                         new XAttribute("visible", false),
                                                         new XAttribute("devType", ListDevType),
                                                         new XAttribute("tempId", ++tempId)
                                                     );
                                    // Unlike the driver-level groups, this group names its owner
                                    // by ownerOldSdn = devNo, because controller elements have no
                                    // tempId.
                                    devGroupsElem.Add(new XElement("deviceGroup",
                                                          new XAttribute("ownerOldSdn", devNo),
                                                          new XAttribute("typeId", 2),
                                                          new XElement("member", new XAttribute("tempId", tempId))
                                                      ));
                                    // Inputs are read per controller via zarya_inputs.panelno; a
                                    // controller with no inputs makes the whole export return
                                    // false.
                                    using (var cmdinp = Context.Connection.CreateCommand()) {
                                        cmdinp.CommandType = System.Data.CommandType.Text;
                                        cmdinp.CommandText = string.Format(
                                            "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                            "FROM subdevid s, zarya_inputs i WHERE s.subdeviceno=i.inputno AND i.panelno={0} " +
                                            "ORDER BY s.subdeviceno", devNo
                                        );
                                        using (var inprdr = cmdinp.ExecuteReader()) {
                                            if (!inprdr.HasRows) {
                                                return false;
                                            }
                                            while (inprdr.Read()) {
                                                var devNo2 = inprdr.GetInt32(0);
                                                var devName2 = inprdr.GetString(1).TrimEnd();
                                                var visible2 = inprdr.GetBoolean(2);
                                                var devType2 = inprdr.GetInt32(3);
                                                var devAddr2 = GetAddr(devNo2, devType2);
                                                var devElem3 = new XElement("device",
                                                                   new XAttribute("oldSdn", devNo2),
                                                                   new XAttribute("address", devAddr2),
                                                                   new XAttribute("name", devName2),
                                                                   new XAttribute("visible", visible2),
                                                                   new XAttribute("devType", devType2)
                                                               );
                                                // Each input row becomes a child device of the
                                                // inputs container, built in the same shape as the
                                                // controller element.
                                                inputsElem.Add(devElem3);
                                            }
                                        }
                                    }

                                    // The inputs container is nested under its controller before
                                    // outputs are built, so child order inside a controller is
                                    // inputs, outputs, lights, light groups.
                                    devElem2.Add(inputsElem);

                                    Context.LogEvent("Добавление выходов контроллера " + devName + " драйвера " + drvName);
                                    // Outputs repeat the inputs pattern against zarya_outputs,
                                    // with group typeId 8; an empty result likewise ends the
                                    // export with false.
                                    var outputsElem = new XElement("device",
                                                          new XAttribute("address", 0),
                                                          new XAttribute("name", "Выходы"),
                                                          new XAttribute("visible", false),
                                                          new XAttribute("devType", ListDevType),
                                                          new XAttribute("tempId", ++tempId)
                                                      );
                                    devGroupsElem.Add(new XElement("deviceGroup",
                                                          new XAttribute("ownerOldSdn", devNo),
                                                          new XAttribute("typeId", 8),
                                                          new XElement("member", new XAttribute("tempId", tempId))
                                                      ));
                                    using (var cmdout = Context.Connection.CreateCommand()) {
                                        cmdout.CommandType = System.Data.CommandType.Text;
                                        cmdout.CommandText = string.Format(
                                            "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                            "FROM subdevid s, zarya_outputs o WHERE s.subdeviceno=o.outputno AND o.panelno={0} " +
                                            "ORDER BY s.subdeviceno", devNo
                                        );
                                        using (var outrdr = cmdout.ExecuteReader()) {
                                            if (!outrdr.HasRows) {
                                                return false;
                                            }
                                            while (outrdr.Read()) {
                                                var devNo2 = outrdr.GetInt32(0);
                                                var devName2 = outrdr.GetString(1).TrimEnd();
                                                var visible2 = outrdr.GetBoolean(2);
                                                var devType2 = outrdr.GetInt32(3);
                                                var devAddr2 = GetAddr(devNo2, devType2);
                                                var devElem3 = new XElement("device",
                                                                   new XAttribute("oldSdn", devNo2),
                                                                   new XAttribute("address", devAddr2),
                                                                   new XAttribute("name", devName2),
                                                                   new XAttribute("visible", visible2),
                                                                   new XAttribute("devType", devType2)
                                                               );
                                                outputsElem.Add(devElem3);
                                            }
                                        }
                                    }

                                    devElem2.Add(outputsElem);

                                    Context.LogEvent("Добавление светильников контроллера " + devName + " драйвера " + drvName);
                                    // Lights repeat the same pattern against zarya_lights, with
                                    // group typeId 1.
                                    var lightsElem = new XElement("device",
                                                         new XAttribute("address", 0),
                                                         new XAttribute("name", "Светильники"),
                                                         new XAttribute("visible", false),
                                                         new XAttribute("devType", ListDevType),
                                                         new XAttribute("tempId", ++tempId)
                                                     );
                                    devGroupsElem.Add(new XElement("deviceGroup",
                                                          new XAttribute("ownerOldSdn", devNo),
                                                          new XAttribute("typeId", 1),
                                                          new XElement("member", new XAttribute("tempId", tempId))
                                                      ));
                                    using (var cmdlt = Context.Connection.CreateCommand()) {
                                        cmdlt.CommandType = System.Data.CommandType.Text;
                                        cmdlt.CommandText = string.Format(
                                            "SELECT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                            "FROM subdevid s, zarya_lights l WHERE s.subdeviceno=l.lightno AND l.panelno={0} " +
                                            "ORDER BY s.subdeviceno", devNo
                                        );
                                        using (var ltrdr = cmdlt.ExecuteReader()) {
                                            if (!ltrdr.HasRows) {
                                                return false;
                                            }
                                            while (ltrdr.Read()) {
                                                var devNo2 = ltrdr.GetInt32(0);
                                                var devName2 = ltrdr.GetString(1).TrimEnd();
                                                var visible2 = ltrdr.GetBoolean(2);
                                                var devType2 = ltrdr.GetInt32(3);
                                                var devAddr2 = GetAddr(devNo2, devType2);
                                                var devElem3 = new XElement("device",
                                                                   new XAttribute("oldSdn", devNo2),
                                                                   new XAttribute("address", devAddr2),
                                                                   new XAttribute("name", devName2),
                                                                   new XAttribute("visible", visible2),
                                                                   new XAttribute("devType", devType2)
                                                               );
                                                lightsElem.Add(devElem3);
                                            }
                                        }
                                    }
                                    devElem2.Add(lightsElem);

                                    Context.LogEvent("Добавление групп светильников контроллера " + devName + " драйвера " + drvName);
                                    // The light-group container lists the groups this controller
                                    // owns, with group typeId 3; membership is filled in later,
                                    // after all drivers are built.
                                    var lgroupsElem = new XElement("device",
                                                          new XAttribute("address", 0),
                                                          new XAttribute("name", "Группы светильников"),
                                                          new XAttribute("visible", false),
                                                          new XAttribute("devType", ListDevType),
                                                          new XAttribute("tempId", ++tempId)
                                                      );
                                    devGroupsElem.Add(new XElement("deviceGroup",
                                                          new XAttribute("ownerOldSdn", devNo),
                                                          new XAttribute("typeId", 3),
                                                          new XElement("member", new XAttribute("tempId", tempId))
                                                      ));
                                    using (var cmdlgr = Context.Connection.CreateCommand()) {
                                        cmdlgr.CommandType = System.Data.CommandType.Text;
                                        // DISTINCT is needed because zarya_lightgroups holds one
                                        // row per group member, as the membership step at the end
                                        // reads it; without it a group with three lights would
                                        // appear three times.
                                        cmdlgr.CommandText = string.Format(
                                            "SELECT DISTINCT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                            "FROM subdevid s, zarya_lightgroups g WHERE s.subdeviceno=g.groupno AND g.panelno={0} " +
                                            "ORDER BY s.subdeviceno", devNo
                                        );
                                        using (var lgrdr = cmdlgr.ExecuteReader()) {
                                            if (!lgrdr.HasRows) {
                                                return false;
                                            }
                                            while (lgrdr.Read()) {
                                                var devNo2 = lgrdr.GetInt32(0);
                                                var devName2 = lgrdr.GetString(1).TrimEnd();
                                                var visible2 = lgrdr.GetBoolean(2);
                                                var devType2 = lgrdr.GetInt32(3);
                                                var devAddr2 = GetAddr(devNo2, devType2);
                                                var devElem3 = new XElement("device",
                                                                   new XAttribute("oldSdn", devNo2),
                                                                   new XAttribute("address", devAddr2),
                                                                   new XAttribute("name", devName2),
                                                                   new XAttribute("visible", visible2),
                                                                   new XAttribute("devType", devType2)
                                                               );
                                                lgroupsElem.Add(devElem3);
                                            }
                                        }
                                    }
                                    devElem2.Add(lgroupsElem);

                                    // The finished controller, now holding its four containers, is
                                    // added to the controllers container for this port.
                                    devElem.Add(devElem2);
                                }
                            }
                        }

                        // The controllers container is attached only here, after the loop, so it
                        // holds all controllers for the port.
                        newDrv.Add(devElem);
                        progress += 12 / drvCount;
                        Context.ReportProgress(progress);
                        Context.LogEvent("Добавление групп контроллеров драйвера " + drvName);
                        // Container for controller groups on this port; it is linked to the driver
                        // by driverTempId with typeId 5, like the settings and controllers links.
                        var pgroupsElem = new XElement("device",
                                              new XAttribute("address", 0),
                                              new XAttribute("name", "Группы контроллеров"),
                                              new XAttribute("visible", false),
                                              new XAttribute("devType", ListDevType),
                                              new XAttribute("tempId", ++tempId)
                                          );
                        devGroupsElem.Add(new XElement("deviceGroup",
                                              new XAttribute("tempId", driverTempId),
                                              new XAttribute("typeId", 5),
                                              new XElement("member", new XAttribute("tempId", tempId))
                                          ));
                        using (var cmdpgr = Context.Connection.CreateCommand()) {
                            cmdpgr.CommandType = System.Data.CommandType.Text;
                            // Controller groups are selected by the subdevid row's own socketport
                            // and deviceno, where deviceno is compared with the port number;
                            // DISTINCT collapses the per-member rows of zarya_panelgroups.
                            cmdpgr.CommandText = string.Format(
                                "SELECT DISTINCT s.subdeviceno, s.subdevicename, s.visible, s.subdevicetype " +
                                "FROM subdevid s, zarya_panelgroups g WHERE s.subdeviceno=g.groupno AND s.socketport={0} AND s.deviceno={1}",
                                socketNo, comPort
                            );
                            using (var pgrdr = cmdpgr.ExecuteReader()) {
                                if (!pgrdr.HasRows) {
                                    return false;
                                }
                                while (pgrdr.Read()) {
                                    var devNo2 = pgrdr.GetInt32(0);
                                    var devName2 = pgrdr.GetString(1).TrimEnd();
                                    var visible2 = pgrdr.GetBoolean(2);
                                    var devType2 = pgrdr.GetInt32(3);
                                    var devAddr2 = GetAddr(devNo2, devType2);
                                    var devElem3 = new XElement("device",
                                                       new XAttribute("oldSdn", devNo2),
                                                       new XAttribute("address", devAddr2),
                                                       new XAttribute("name", devName2),
                                                       new XAttribute("visible", visible2),
                                                       new XAttribute("devType", devType2)
                                                   );
                                    pgroupsElem.Add(devElem3);
                                }
                            }
                        }
                        // The driver's child order ends up as comPort, settings, controllers, then
                        // controller groups.
                        newDrv.Add(pgroupsElem);
                        driversElem.Add(newDrv);
                        i++;
                        // Third increment for the same driver.
                        progress += 12 / drvCount;
                        Context.ReportProgress(progress);
                    }
                }
            }
            // Progress is set to 80 whatever the per-driver steps added, and the two membership
            // phases then use fixed values of 80 and 90.
            progress = 80;
            Context.ReportProgress(progress);
            Context.LogEvent("Заполнение групп светильников");
            using (var cmd = Context.Connection.CreateCommand()) {
                cmd.CommandType = System.Data.CommandType.Text;
                // Light-group membership is gathered across the whole table, not per driver. Each
                // distinct group number becomes one typeId 4 group that references devices only by
                // oldSdn.
                cmd.CommandText = "SELECT DISTINCT g.groupno FROM zarya_lightgroups g ORDER BY g.groupno";
                using (var rdr = cmd.ExecuteReader()) {
                    if (!rdr.HasRows) {
                        return false;
                    }
                    while (rdr.Read()) {
                        int grpNo = rdr.GetInt32(0);
                        // The owner is the group's own number, which matches the oldSdn of the
                        // group device written earlier under a controller's light-group container.
                        var memElem = new XElement("deviceGroup",
                                          new XAttribute("ownerOldSdn", grpNo),
                                          new XAttribute("typeId", 4)
                                      );
                        using (var cmdlgr = Context.Connection.CreateCommand()) {
                            cmdlgr.CommandType = System.Data.CommandType.Text;
                            // Members are ordered by the number column, so the member order in the
                            // XML follows that column rather than the light number.
                            cmdlgr.CommandText = string.Format(
                                "SELECT g.lightno FROM zarya_lightgroups g WHERE g.groupno={0} " +
                                "ORDER BY g.number", grpNo
                            );
                            using (var lgrdr = cmdlgr.ExecuteReader()) {
                                if (!lgrdr.HasRows) {
                                    return false;
                                }
                                while (lgrdr.Read()) {
                                    var member = new XElement("member", new XAttribute("oldSdn", lgrdr.GetInt32(0)));
                                    memElem.Add(member);
                                }
                            }
                            // The group is added only after all its members are read; a group with
                            // no member rows ends the export before it is added.
                            devGroupsElem.Add(memElem);
                        }
                    }
                }
            }
            // Controller-group membership follows the same pattern as light groups but uses
            // zarya_panelgroups, panelno members and typeId 6.
            progress = 90;
            Context.ReportProgress(progress);
            Context.LogEvent("Заполнение групп контроллеров");
            using (var cmd = Context.Connection.CreateCommand()) {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = "SELECT DISTINCT g.groupno FROM zarya_panelgroups g ORDER BY g.groupno";
                using (var rdr = cmd.ExecuteReader()) {
                    if (!rdr.HasRows) {
                        return false;
                    }
                    while (rdr.Read()) {
                        int grpNo = rdr.GetInt32(0);
                        // The owner number matches the oldSdn of a controller-group device listed
                        // under some driver's controller-group container.
                        var memElem = new XElement("deviceGroup",
                                          new XAttribute("ownerOldSdn", grpNo),
                                          new XAttribute("typeId", 6)
                                      );
                        using (var cmdpgr = Context.Connection.CreateCommand()) {
                            cmdpgr.CommandType = System.Data.CommandType.Text;
                            cmdpgr.CommandText = string.Format(
                                "SELECT g.panelno FROM zarya_panelgroups g WHERE g.groupno={0} " +
                                "ORDER BY g.number", grpNo
                            );
                            using (var pgrdr = cmdpgr.ExecuteReader()) {
                                if (!pgrdr.HasRows) {
                                    return false;
                                }
                                while (pgrdr.Read()) {
                                    var member = new XElement("member", new XAttribute("oldSdn", pgrdr.GetInt32(0)));
                                    memElem.Add(member);
                                }
                            }
                            devGroupsElem.Add(memElem);
                        }
                    }
                }
            }
            // Builds a fixed device-type list with a single entry, id 10, which maps action code 1
            // to 5 and 0 to 6; it does not depend on any query.
            var devTypes = new XElement("devTypeList");
            var devTypeEx = new XElement("devType",
                                new XAttribute("id", 10)
                            );
            var actList = new XElement("actionList");
            actList.Add(new XElement("action", 
                            new XAttribute("oldCode", 1),
                            new XAttribute("newCode", 5)
                        ));
            actList.Add(new XElement("action",
                            new XAttribute("oldCode", 0),
                            new XAttribute("newCode", 6)
                        ));
            devTypeEx.Add(actList);
            devTypes.Add(devTypeEx);

            
            // The three entities are passed to the context in this order, and only after every
            // query above has returned rows.
            Context.SaveEntity(EntityType.DriverList, driversElem);
            Context.SaveEntity(EntityType.DeviceGroupList, devGroupsElem);
            Context.SaveEntity(EntityType.DevTypeList, devTypes);
            // Progress reaches 100 only after all saves have returned, so a failure inside
            // SaveEntity leaves the last report at 90.
            progress = 100;
            Context.ReportProgress(progress);
            Context.LogEvent("Экспорт окончен");
            return true;
        }
        #endregion
    }
}
