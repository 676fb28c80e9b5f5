-- The example's data: the items of invoice 17. example/run.sh loads it into Shop.db for the SQL Server
-- stand-in, which serves it as the database Shop.
CREATE TABLE Items (InvoiceId INTEGER, Name TEXT, Quantity INTEGER, Price REAL);
INSERT INTO Items VALUES
  (17, 'Tea 500 g', 2, 6500),
  (17, 'Sugar 1 kg', 3, 4000),
  (17, 'Coffee 250 g', 1, 2500),
  (18, 'Rice 5 kg', 1, 30000);
