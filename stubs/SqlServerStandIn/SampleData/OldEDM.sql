-- Stand-in for an EDM database of a schema version no entry of the EDM version config matches (SQLite, built by the SQL Server stand-in).
CREATE TABLE DBAttribute (Attribute TEXT, Value TEXT);
INSERT INTO DBAttribute VALUES ('DBSCHEMA', '9.9');

CREATE TABLE portinfo (PORTINFOID INTEGER PRIMARY KEY, PORTNAME TEXT);
INSERT INTO portinfo VALUES (1, 'Legacy Portfolio');
