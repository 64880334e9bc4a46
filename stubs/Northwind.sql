-- Stand-in for SQL Server's Northwind catalog: its Orders table, holding Northwind's 830 orders
-- numbered 10248 to 11077, with customer ids cycling through those of its first five orders.
CREATE TABLE Orders
(
    OrderID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    CustomerID NCHAR(5) NULL
);

WITH RECURSIVE Numbers(OrderID) AS
(
    SELECT 10248
    UNION ALL
    SELECT OrderID + 1 FROM Numbers WHERE OrderID < 11077
)
INSERT INTO Orders (OrderID, CustomerID)
SELECT OrderID, substr('VINETTOMSPHANARVICTESUPRD', (OrderID - 10248) % 5 * 5 + 1, 5)
FROM Numbers;
