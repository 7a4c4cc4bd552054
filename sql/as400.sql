-- AS400, library PRODCTLIBR: cross-dock headers, details, exceptions and doors.
CREATE SCHEMA IF NOT EXISTS prodctlibr;
CREATE TABLE IF NOT EXISTS prodctlibr.CROSSDOCKH (CRHCTRL text, PUHTRM text, PUHPUU text, PUHTRP text, PUHDAT text, PUHDRV text, PUDATE text, OPTIME text, TOTSHP text, OPDOOR text, TOTPCS text, TOTWHT text, TOTSKD text, LOADFLAG text, CHKCOMP text, HDOCKIN text, HDOCKTM text, HDOCKOUT text, HDOCKOUTT text);
CREATE TABLE IF NOT EXISTS prodctlibr.CROSSDOCKD (CRDCTRL text, PUHTRM text, CDDTRM text, PUHPUU text, PUHTRP text, PUHDAT text, "phpro#" text, OPTNDR text, PHTPCS text, PHTWGT text, CRDTYPE text, CRDUSER text, CRDDATE text, CRDTIME text, CRDEVICE text);
CREATE TABLE IF NOT EXISTS prodctlibr.CROSSDOCKE (CDECRTL text, CDEPRO text, CDEUNIT text, CDELOD text, CDEXCOD text, CDESKID text, CDEPCS text, CDEWGT text, CDEUSER text, CDEDATE text, CDETIME text, CDEVICE text);
CREATE TABLE IF NOT EXISTS prodctlibr.CROSSDOCKR (CRCTRL text, CRUNIT text, CRDES text, CRORG text, CRDOOR text, CRDOCKOUT text, CRDOCKOUTT text);
