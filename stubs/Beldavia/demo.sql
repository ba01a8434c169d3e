-- Demo database for the Beldavia V3 stand-in: sqlite3 demo.db < stubs/Beldavia/demo.sql
-- The stand-in's own layout: users, family and field metadata, one table per family, keys,
-- system codes, unit conversions and the catalog's stored queries.
CREATE TABLE MI_USERS (USER_ID VARCHAR(50) PRIMARY KEY, USER_PASSWORD VARCHAR(50));
CREATE TABLE MI_FAMILIES (FMLY_KEY INTEGER PRIMARY KEY, FMLY_ID VARCHAR(50), FMLY_CAPTION VARCHAR(50), FMLY_IS_RELATIONSHIP BOOLEAN);
CREATE TABLE MI_FIELDS (FLD_KEY INTEGER PRIMARY KEY, FMLY_KEY INTEGER, FLD_ID VARCHAR(50), FLD_CAPTION VARCHAR(50),
  FLD_DATA_TYPE VARCHAR(20), FLD_LENGTH INTEGER, FLD_SEQ INTEGER, FLD_MAX_VALUES INTEGER, FLD_VALIDATION_TEXT VARCHAR(2000),
  FLD_HELP_TEXT VARCHAR(2000), FLD_IS_ID BOOLEAN, FLD_IS_HTML BOOLEAN, FLD_IS_SYSTEM BOOLEAN, FLD_IS_CALCULATED BOOLEAN,
  FLD_IS_DISABLED BOOLEAN, FLD_IS_REQUIRED BOOLEAN, FLD_PICKLIST TEXT, FLD_UOM VARCHAR(20));
CREATE TABLE MI_KEYS (KEY_VALUE INTEGER PRIMARY KEY AUTOINCREMENT, FMLY_KEY INTEGER);
CREATE TABLE MI_SYSTEM_CODES (SYCD_KEY INTEGER PRIMARY KEY, SYCD_TABLE_ID VARCHAR(50), SYCD_ID VARCHAR(50), SYCD_DISPLAY_ID VARCHAR(120),
  SYCD_DESCRIPTION VARCHAR(50), SYCD_DEFAULT_DESCRIPTION VARCHAR(50), SYCD_IS_DEFAULT BOOLEAN, SYCD_SEQUENCE_NUMBER INTEGER, SYCD_STATUS VARCHAR(50));
CREATE TABLE MI_SYSTEM_CODE_REFS (SYCD_KEY INTEGER, REF_SYCD_KEY INTEGER);
CREATE TABLE MI_UOM_CONVERSIONS (UOM_CONV_KEY INTEGER PRIMARY KEY, UOM_SET_ID VARCHAR(50), UOM_FROM_ID VARCHAR(20), UOM_TO_ID VARCHAR(20),
  UOM_BASE NUMERIC, UOM_NUMERATOR NUMERIC, UOM_DENOMINATOR NUMERIC, UOM_OFFSET NUMERIC);
CREATE TABLE MI_FOLDERS (FLDR_KEY INTEGER PRIMARY KEY, FLDR_PATH VARCHAR(255));
CREATE TABLE MI_CATALOG_ITEMS (CTIT_KEY INTEGER PRIMARY KEY, FLDR_KEY INTEGER, CTIT_ID VARCHAR(255));
CREATE TABLE MI_CTIT_QUERIES (CTIT_KEY INTEGER, CTIT_QUERY_SOURCE TEXT);

INSERT INTO MI_USERS VALUES ('demo', 'demo');

INSERT INTO MI_FAMILIES VALUES (1, 'Equipment', 'Equipment', 0), (2, 'Location', 'Functional Location', 0), (3, 'Located At', 'Equipment Located At', 1);
INSERT INTO MI_FIELDS VALUES
  (11, 1, 'EQUIP_ID', 'Equipment ID', 'String', 50, 1, 1, '', 'Tag of the equipment', 1, 0, 0, 0, 0, 1, NULL, NULL),
  (12, 1, 'DESCRIPTION', 'Description', 'Text', -1, 2, 1, '', '', 0, 1, 0, 0, 0, 0, NULL, NULL),
  (13, 1, 'WEIGHT', 'Weight', 'Numeric', -1, 3, 1, 'WEIGHT >= 0', '', 0, 0, 0, 0, 0, 0, NULL, 'kg'),
  (14, 1, 'INSTALL_DATE', 'Install Date', 'Time', -1, 4, 1, '', '', 0, 0, 0, 0, 0, 0, NULL, NULL),
  (15, 1, 'IS_CRITICAL', 'Critical', 'Logical', -1, 5, 1, '', '', 0, 0, 0, 0, 0, 0, NULL, NULL),
  (16, 1, 'STATUS', 'Status', 'String', 20, 6, 1, '', '', 0, 0, 0, 0, 0, 0, 'Active|Spare|Retired', NULL),
  (17, 1, 'LABEL', 'Label', 'String', 80, 7, 1, '', 'ID and status', 0, 0, 1, 1, 1, 0, NULL, NULL),
  (21, 2, 'LOC_ID', 'Location ID', 'String', 50, 1, 1, '', '', 1, 0, 0, 0, 0, 1, NULL, NULL),
  (22, 2, 'LOC_NAME', 'Name', 'String', 50, 2, 1, '', '', 0, 0, 0, 0, 0, 0, NULL, NULL),
  (23, 2, 'COUNTRY', 'Country', 'String', 20, 3, 1, '', '', 0, 0, 0, 0, 0, 0, NULL, NULL),
  (24, 2, 'STATE', 'State or Province', 'String', 20, 4, 1, '', '', 0, 0, 0, 0, 0, 0, NULL, NULL),
  (31, 3, 'POSITION', 'Position', 'String', 50, 1, 1, '', '', 0, 0, 0, 0, 0, 0, NULL, NULL),
  (32, 3, 'SINCE', 'Since', 'Time', -1, 2, 1, '', '', 0, 0, 0, 0, 0, 0, NULL, NULL);

CREATE TABLE [Equipment] (ENTY_KEY INTEGER PRIMARY KEY, [EQUIP_ID] VARCHAR(50), [DESCRIPTION] TEXT, [WEIGHT] NUMERIC,
  [INSTALL_DATE] DATETIME, [IS_CRITICAL] BOOLEAN, [STATUS] VARCHAR(20),
  [LABEL] VARCHAR(80) GENERATED ALWAYS AS ([EQUIP_ID] || ' (' || COALESCE([STATUS], '') || ')'));
CREATE TABLE [Location] (ENTY_KEY INTEGER PRIMARY KEY, [LOC_ID] VARCHAR(50), [LOC_NAME] VARCHAR(50), [COUNTRY] VARCHAR(20), [STATE] VARCHAR(20));
CREATE TABLE [Located At] (ENRL_KEY INTEGER PRIMARY KEY, PRED_ENTY_KEY INTEGER, SUCC_ENTY_KEY INTEGER, [POSITION] VARCHAR(50), [SINCE] DATETIME);

INSERT INTO MI_KEYS VALUES (1, 2), (2, 2), (3, 1), (4, 1), (5, 1), (6, 3), (7, 3);
INSERT INTO [Location] VALUES (1, 'HOU-1', 'Houston Plant', 'US', 'TX'), (2, 'MTL-1', 'Montreal Plant', 'CA', 'QC');
INSERT INTO [Equipment] (ENTY_KEY, [EQUIP_ID], [DESCRIPTION], [WEIGHT], [INSTALL_DATE], [IS_CRITICAL], [STATUS]) VALUES
  (3, 'P-100', 'Feed pump', 120.5, '2019-04-01 00:00:00', 1, 'Active'),
  (4, 'P-200', 'Spare feed pump', 118, '2020-06-15 00:00:00', 0, 'Spare'),
  (5, 'V-300', 'Relief valve', 14.2, '2015-09-30 00:00:00', 1, 'Retired');
INSERT INTO [Located At] VALUES (6, 1, 3, 'Bay 1', '2019-04-01 00:00:00'), (7, 2, 4, 'Store', '2020-06-15 00:00:00');

INSERT INTO MI_SYSTEM_CODES VALUES
  (101, 'COUNTRY', 'US', 'US', 'United States', 'United States', 1, 1, 'Active'),
  (102, 'COUNTRY', 'CA', 'CA', 'Canada', 'Canada', 0, 2, 'Active'),
  (201, 'STATE', 'TX', 'TX', 'Texas', 'Texas', 1, 1, 'Active'),
  (202, 'STATE', 'QC', 'QC', 'Quebec', 'Quebec', 0, 2, 'Active'),
  (203, 'STATE', 'ON', 'ON', 'Ontario', 'Ontario', 0, 3, 'Active');
INSERT INTO MI_SYSTEM_CODE_REFS VALUES (201, 101), (202, 102), (203, 102);

INSERT INTO MI_UOM_CONVERSIONS VALUES (1, 'WEIGHT', 'kg', 'lb', 1, 2.20462, 1, 0), (2, 'WEIGHT', 'lb', 'kg', 1, 1, 2.20462, 0);

INSERT INTO MI_FOLDERS VALUES (1, 'Public\Equipment'), (2, 'Personal\demo');
INSERT INTO MI_CATALOG_ITEMS VALUES (1, 1, 'Equipment By Status'), (2, 1, 'Locations By Province'), (3, 1, 'Equipment At Location'), (4, 2, 'My Equipment');
INSERT INTO MI_CTIT_QUERIES VALUES
  (1, 'SELECT [Equipment].ENTY_KEY, [Equipment].[EQUIP_ID], [Equipment].[STATUS] FROM [Equipment] WHERE [Equipment].[STATUS] IN (? :s :m :id=StatusList :caption="Statuses" :list="Active,Spare,Retired") ORDER BY [Equipment].[EQUIP_ID]'),
  (2, 'SELECT [Location].[LOC_ID], [Location].[STATE] FROM [Location] WHERE [Location].[COUNTRY] = (? :s :id=CountryCode :caption="Country" :codes=COUNTRY) AND [Location].[STATE] IN (? :s :m :id=Provinces :caption="Canadian provinces" :codes=STATE :reftable=COUNTRY :refcode=CA)'),
  (3, 'SELECT [Equipment].[EQUIP_ID], {Located At}.[POSITION] FROM [Location], {Located At}, [Equipment] WHERE [Location].ENTY_KEY = {Located At}.PRED_ENTY_KEY AND [Equipment].ENTY_KEY = {Located At}.SUCC_ENTY_KEY AND [Location].[LOC_ID] = (? :s :id=Site :caption="Location" :default="HOU-1" :query="SELECT [LOC_ID], [LOC_NAME] FROM [Location] ORDER BY [LOC_ID]")'),
  (4, 'SELECT [Equipment].[EQUIP_ID] FROM [Equipment]');
