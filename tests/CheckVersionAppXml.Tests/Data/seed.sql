INSERT INTO driver.device_types (device_type_id, name, plural_name) VALUES
    (10, 'Door', 'Doors'), (11, 'Reader', 'Readers'), (20, 'Sensor', 'Sensors');
INSERT INTO staff.pass_set (setid, visible, passtype, passkindid) VALUES (1, 1, 1, 0), (2, 1, 2, 0);
INSERT INTO staff.pass (passid, passtype, passkindid, cardstatus) VALUES
    (1, 1, 1, 0), (2, 1, 2, 1), (3, 1, 1, 5), (4, 2, 1, 0);
