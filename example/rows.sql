-- Sample rows for the example: a device of customer 3 (phone 4165550101, PIN 5501), a device
-- of customer 5 (4165550102), and in the AS400 a door, a load and an unload header, details
-- and an exception.
\connect brims
DELETE FROM dbo.Asset WHERE Asset_ID IN ('101', '102');
DELETE FROM dbo.Department WHERE Dept_ID IN ('7', '8');
DELETE FROM dbo.Customer WHERE Cust_ID IN ('3', '5');
INSERT INTO dbo.Asset VALUES ('101', '7', 'DockApp', '4165550101', '5501', 'BB101'), ('102', '8', 'DockApp', '4165550102', '5502', 'BB102');
INSERT INTO dbo.Department VALUES ('7', '3'), ('8', '5');
INSERT INTO dbo.Customer VALUES
    ('3', 'Driver={iSeries Access ODBC Driver};Server=as400.example;Database=AS400;UID=sa;PWD=<password>', '1'),
    ('5', 'Driver={iSeries Access ODBC Driver};Server=as400.example;Database=AS400;UID=sa;PWD=<password>', '1');
\connect as400
DELETE FROM prodctlibr.CROSSDOCKR WHERE CRCTRL IN ('00001234', '00001235');
DELETE FROM prodctlibr.CROSSDOCKH WHERE CRHCTRL IN ('00001234', '00001235');
DELETE FROM prodctlibr.CROSSDOCKD WHERE CRDCTRL IN ('00001234', '00001235');
DELETE FROM prodctlibr.CROSSDOCKE WHERE CDECRTL IN ('00001234', '00001235');
INSERT INTO prodctlibr.CROSSDOCKR VALUES ('00001234', 'TRL100', 'MTL', 'TOR', '12', '0', '0');
INSERT INTO prodctlibr.CROSSDOCKH VALUES
    ('00001234', 'TOR', 'TRL100', '1', '20261213', 'DRV1', '20261213', '0800', '2', '12', '10', '500', '2', 'L', 'N', '', '', '', ''),
    ('00001235', 'TOR', 'TRL200', '2', '20261213', 'DRV2', '20261213', '0900', '1', '14', '4', '120', '1', 'U', 'N', '', '', '', '');
INSERT INTO prodctlibr.CROSSDOCKD VALUES
    ('00001234', 'TOR', 'MTL', 'TRL100', '1', '20261213', '1001', 'ACME', '6', '300', 'D', '', '0', '0', ''),
    ('00001234', 'TOR', 'MTL', 'TRL100', '1', '20261213', '1002', 'BOLT', '4', '200', 'D', '', '0', '0', ''),
    ('00001235', 'TOR', 'TOR', 'TRL200', '2', '20261213', '2001', 'CORP', '4', '120', 'D', '', '0', '0', '');
INSERT INTO prodctlibr.CROSSDOCKE VALUES ('00001234', '1001', 'TRL100', 'L', 'DMG', '1', '1', '50', 'JOE', '20261213', '081500', 'DEV1');
