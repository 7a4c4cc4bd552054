-- FRIMS (database Brims): devices, departments, customers and captured documents.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE TABLE IF NOT EXISTS dbo.Asset (Asset_ID text, Dept_ID text, Asset_AppName text, Asset_Phone text, Asset_Pin text, Asset_BBID text);
CREATE TABLE IF NOT EXISTS dbo.Department (Dept_ID text, Cust_ID text);
CREATE TABLE IF NOT EXISTS dbo.Customer (Cust_ID text, Cust_As_Cstr text, Cust_Cd_Mode text);
CREATE TABLE IF NOT EXISTS dbo.DocCapture (Asset_ID text, DC_Date text, DC_Type text, DC_Url text, DC_Note text, DC_Unit text);
