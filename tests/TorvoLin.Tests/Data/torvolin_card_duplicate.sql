/* Run after torvolin_sample.sql: card 5 of SRV2 has the same number as card 4 (1004, site code 1). */
insert into CARD values (5, 1004, 1, 0, null, 1, 'SRV2');
