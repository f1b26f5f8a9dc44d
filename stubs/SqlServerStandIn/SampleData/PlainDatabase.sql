-- Stand-in for a SQL Server database that is neither an EDM nor a CEDE (SQLite, built by the SQL Server stand-in).
CREATE TABLE Customers (CustomerId INTEGER PRIMARY KEY, Name TEXT);
INSERT INTO Customers VALUES (1, 'Acme Ltd'), (2, 'Globex Inc');
