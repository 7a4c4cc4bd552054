-- MinovioMobile: what the devices send, and what was sent on to the AS400.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE TABLE IF NOT EXISTS dbo.SaveDockSql (TelNo text, CtrlNo text, DataType text, Data text, AddDate text, AddTime text);
CREATE TABLE IF NOT EXISTS dbo.SaveDockErr (TelNo text, CtrlNo text, DataType text, Data text, AddDate text, AddTime text);
CREATE TABLE IF NOT EXISTS dbo.SaveDockData (TelNo text, Batch text, DataType text, Data text, AddDate text, AddTime text);
CREATE TABLE IF NOT EXISTS dbo.SaveDockSqlPro (TelNo text, CtrlNo text, ProNo text, Method text, DataType text, Data text, AddDate text, AddTime text);
CREATE TABLE IF NOT EXISTS dbo.SaveDockMulti (Customer text, TelNo text, CtrlNo text, ProNo text, Method text, Data text, AddDate text, AddTime text);
CREATE TABLE IF NOT EXISTS dbo.DataDockMulti (Customer text, TelNo text, CtrlNo text, ProNo text, Method text, Data text, AddDate text, AddTime text);
CREATE TABLE IF NOT EXISTS dbo.SaveDockLocal (Customer text, TelNo text, Guid text, Trm text, "user" text, Unit text, Trip text, Type text, Method text, ProNo text, DestTrm text, Pcs text, Skid text, Wt text, Data text, AddDate text, AddTime text);
